/*
 * Runs the firmware service from the console for one device type, the first argument or iPhone8,1
 * when none is given. The printer is subscribed to NewFirmwareVersionEvent before the service
 * starts. Once Enter is pressed, the program prints the check's result and then the latest stored
 * version.
 */
using System;
using RepairSystem.Firmware;

namespace FirmwareExample
{
    /// <summary>
    /// Starts the firmware service, then checks one device type (the first argument) for a newer version.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string deviceType = args.Length > 0 ? args[0] : "iPhone8,1";
            var service = new FirmwareService();
            service.NewFirmwareVersionEvent += (sender, version) =>
                Console.WriteLine("New firmware for " + version.DeviceType + ": " + version.Info.ProductVersion + " (" + version.Info.BuildVersion + ")");
            service.StartFirmwareService();
            Console.WriteLine("Firmware service started; press Enter to check " + deviceType + ".");
            Console.ReadLine();
            Console.WriteLine("CheckNewFirmwareVersion: " + service.CheckNewFirmwareVersion("result", deviceType));
            var latest = service.GetLatestVersion(deviceType);
            // The ?. operators print blanks instead of throwing when the returned entry has no
            // Info, as for a device type the list lacks.
            Console.WriteLine("GetLatestVersion: " + latest.DeviceType + " " + latest.Info?.ProductVersion + " (" + latest.Info?.BuildVersion + ") " + latest.Info?.FirmwareURL);
        }
    }
}

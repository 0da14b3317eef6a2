/*
 * Data shapes for the firmware list: FirmwareInfo holds one build's fields,
 * MobileDeviceSoftwareVersion pairs it with a device type, and
 * MobileDeviceSoftwareVersionsByVersion wraps the list that the service reduces, caches and writes
 * to its tables.
 */
using System.Collections.Generic;

namespace RepairSystem.Firmware
{
    /// <summary>
    /// 固件信息
    /// </summary>
    public class FirmwareInfo
    {
        public string BuildVersion { get; set; }
        public string FirmwareSHA1 { get; set; }
        public string FirmwareURL { get; set; }
        public string ProductVersion { get; set; }
    }

    /// <summary>
    /// 设备类型及其固件
    /// </summary>
    public class MobileDeviceSoftwareVersion
    {
        public string DeviceType { get; set; }
        public FirmwareInfo Info { get; set; }
    }

    /// <summary>
    /// 固件版本列表，每个设备类型一项
    /// </summary>
    public class MobileDeviceSoftwareVersionsByVersion
    {
        public List<MobileDeviceSoftwareVersion> DeviceSoftwareVersion { get; set; }
    }
}

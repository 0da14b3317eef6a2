/*
 * Runs FirmwareService end to end against fixed database and cache paths, which the constructor
 * deletes so that each test starts without either. A test builds a plist version list, hands it to
 * a LocalServer and points the service at the server's URL through FIRMWARE_VERSION_URL. It then
 * waits on the private initTask through reflection before asserting. A URL on port 1 of the local
 * host serves as the offline case. The tests cover the newest build per device, the cached list, a
 * newer or older listed version against Standard, and the separate iOS11Beta5 table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RepairSystem.Firmware;
using SQLiteLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The firmware database and its cache lie in the working directory, so these tests share one class.
    /// </summary>
    public class FirmwareServiceTests
    {
        const string Db = "E:\\DataBase\\Firmware.db";
        const string Cache = "E:\\DataBase\\Firmware.xml";

        public FirmwareServiceTests()
        {
            // File.Delete does not throw for a missing file, but the folder itself must exist.
            File.Delete(Db);
            File.Delete(Cache);
        }

        /// <summary>A version list in the published layout; each entry is device type, build, version.</summary>
        static string VersionList(params string[][] builds)
        {
            // Builds are grouped under their device type. Each build key holds a Restore
            // dictionary with BuildVersion, FirmwareSHA1 "sha-" plus the build, FirmwareURL and
            // ProductVersion. For example, two iPhone8,1 entries give one iPhone8,1 dictionary
            // with keys 14G60 and 13G36.
            var devices = builds.GroupBy(b => b[0]).Select(d => "<key>" + d.Key + "</key><dict>" + string.Concat(d.Select(b =>
                "<key>" + b[1] + "</key><dict><key>Restore</key><dict><key>BuildVersion</key><string>" + b[1] +
                "</string><key>FirmwareSHA1</key><string>sha-" + b[1] + "</string><key>FirmwareURL</key><string>http://127.0.0.1/" + b[1] +
                ".ipsw</string><key>ProductVersion</key><string>" + b[2] + "</string></dict></dict>")) + "</dict>");
            // Every device sits in a single build group keyed "1", under
            // MobileDeviceSoftwareVersions.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>MobileDeviceSoftwareVersionsByVersion</key><dict><key>1</key><dict>" +
                "<key>MobileDeviceSoftwareVersions</key><dict>" + string.Concat(devices) + "</dict></dict></dict></dict></plist>";
        }

        /// <summary>Starts a service that reads the list at url and waits for its initialization.</summary>
        static FirmwareService Start(string url)
        {
            // The variable is process-wide and stays set afterwards, so every start sets its own
            // URL first.
            Environment.SetEnvironmentVariable("FIRMWARE_VERSION_URL", url);
            var service = new FirmwareService();
            // The wait below holds the test until the private initTask field's task ends; renaming
            // that field breaks every test here.
            service.StartFirmwareService();
            ((Task)typeof(FirmwareService).GetField("initTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).Wait();
            return service;
        }

        static FirmwareService StartServed(string list)
        {
            // The server is disposed once Start returns, which is after initialization has been
            // waited for.
            using (var server = new LocalServer(list, "version"))
            {
                return Start(server.Url);
            }
        }

        [Fact]
        public void StartKeepsTheNewestBuildOfEachDeviceAndCachesTheList()
        {
            // iPhone8,1 is listed with 10.3.3 and 9.3.5, so the first should win; iPad6,3 stays a
            // separate entry.
            var service = StartServed(VersionList(new[] { "iPhone8,1", "14G60", "10.3.3" }, new[] { "iPhone8,1", "13G36", "9.3.5" }, new[] { "iPad6,3", "14G60", "10.3.2" }));

            var latest = service.GetLatestVersion("iPhone8,1");
            Assert.Equal("10.3.3", latest.Info.ProductVersion);
            Assert.Equal("14G60", latest.Info.BuildVersion);
            Assert.Equal("sha-14G60", latest.Info.FirmwareSHA1);
            Assert.Equal("10.3.2", service.GetLatestVersion("iPad6,3").Info.ProductVersion);
            // An unknown device type is expected to give an entry whose Info is null, not a null
            // entry.
            Assert.Null(service.GetLatestVersion("iPad9,9").Info);
        }

        [Fact]
        public void OfflineStartUsesTheCachedList()
        {
            // With no cache and no reachable list, this first start has nothing to know iPhone9,1
            // by.
            var first = Start("http://127.0.0.1:1/version");
            Assert.False(first.CheckNewFirmwareVersion("result", "iPhone9,1"));
            Assert.Null(first.GetLatestVersion("iPhone9,1").Info);

            StartServed(VersionList(new[] { "iPhone9,1", "14G60", "10.3.3" }));
            // The cache written by the served start stays, but the database goes, so the next
            // start must build Standard again.
            File.Delete(Db);

            // Offline again: the list can only come from the cache file written at the served
            // start.
            var service = Start("http://127.0.0.1:1/version");

            Assert.Equal("10.3.3", service.GetLatestVersion("iPhone9,1").Info.ProductVersion);
        }

        [Fact]
        public void NewerVersionUpdatesStandardAndRaisesTheEvent()
        {
            // This start creates Standard with 9.3.5; the next one finds the table and leaves it
            // alone while its own list holds 10.3.3.
            StartServed(VersionList(new[] { "iPhone8,1", "13G36", "9.3.5" }));
            var service = StartServed(VersionList(new[] { "iPhone8,1", "14G60", "10.3.3" }));
            MobileDeviceSoftwareVersion raised = null;
            // Subscribed after start-up, so only an event raised by the check below is caught.
            service.NewFirmwareVersionEvent += (sender, version) => raised = version;

            Assert.True(service.CheckNewFirmwareVersion("result", "iPhone8,1"));
            Assert.Equal("10.3.3", raised.Info.ProductVersion);
            // After the check, the stored entry is expected to carry the newer build too.
            var latest = service.GetLatestVersion("iPhone8,1");
            Assert.Equal("10.3.3", latest.Info.ProductVersion);
            Assert.Equal("14G60", latest.Info.BuildVersion);
        }

        [Fact]
        public void OlderListedVersionIsNotNewer()
        {
            // Standard holds 10.3.3; the second list offers only 9.3.5, which must not count as
            // newer.
            StartServed(VersionList(new[] { "iPhone8,1", "14G60", "10.3.3" }));
            var service = StartServed(VersionList(new[] { "iPhone8,1", "13G36", "9.3.5" }));
            service.NewFirmwareVersionEvent += (sender, version) => Assert.Fail("no event expected");

            Assert.False(service.CheckNewFirmwareVersion("result", "iPhone8,1"));
            Assert.Equal("10.3.3", service.GetLatestVersion("iPhone8,1").Info.ProductVersion);
            // A device type missing from both the table and the list gives false.
            Assert.False(service.CheckNewFirmwareVersion("result", "iPad9,9"));
        }

        [Fact]
        public void WriteIOS11FillsItsOwnTable()
        {
            // Called without StartFirmwareService, so only WriteIOS11 touches the database.
            new FirmwareService().WriteIOS11();

            using (var connection = new SQLiteConnection("data source=" + Db))
            using (var cmd = new SQLiteCommand() { Connection = connection })
            {
                connection.Open();
                var help = new SQLiteHelper(cmd);
                // Passing null for column and value counts every row, which should match the
                // in-code list.
                Assert.Equal(iOS11.iOS11Firmwares.Count, help.GetRowsByCount("iOS11Beta5", null, null));
                Assert.Equal(2, help.GetRowsByCount("iOS11Beta5", "DeviceType", "iPad6,3"));
                // The query should return no iPad6,3 or iPad6,4 row whose URL lacks iPadPro_9.7.
                Assert.Empty(help.Select("select * from iOS11Beta5 where DeviceType in ('iPad6,3', 'iPad6,4') and FirmwareURL not like '%iPadPro_9.7%'").Rows.Cast<object>());
                // WriteIOS11 must not create Standard as a side effect.
                Assert.False(help.Exists("Standard"));
            }
        }
    }
}

/*
 * Builds the service's firmware list at start-up. If the node field holds a plist after the
 * download, it is reduced to one newest entry per device type and written to the cache file; if
 * node is null, the list is read back from that file. With neither there is no list and nothing
 * more is done. Otherwise the list seeds the SQLite Standard table, but only when that table does
 * not exist yet. ConvertNodeToFirmwareVersions reaches every Restore dictionary through
 * FindRestoreNodes, and CompareVersion decides which ProductVersion wins.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using PList.Nodes;

namespace RepairSystem.Firmware
{
    public partial class FirmwareService
    {
        /// <summary>
        /// 固件版本列表的本地缓存文件，与数据库在同一目录
        /// </summary>
        string firmwareFile = "E:\\DataBase\\Firmware.xml";

        /// <summary>
        /// 初始化固件信息：下载固件版本列表并缓存到文件，离线时从缓存文件读取；
        /// 标准表不存在时用该列表创建
        /// </summary>
        private void InitFirmwareFile()
        {
            // node is read right after this call, so the download has to come first; a null node
            // takes the offline branch.
            DownloadFirmwareVersionInfo();
            if (node != null)
            {
                netVersion = ConvertNodeToFirmwareVersions(node);
                // The cache gets the reduced list, not the raw plist, so an offline start reads
                // back the same shape this branch produced.
                SerializeFirmwares(netVersion, firmwareFile);
            }
            else
            {
                netVersion = DeSerializeFirmwares<MobileDeviceSoftwareVersionsByVersion>(firmwareFile);
            }
            if (netVersion == null)
            {
                // With neither a download nor a cache, the Standard table is neither checked nor
                // created.
                return;
            }

            bool exists;
            string conn = "data source=E:\\DataBase\\Firmware.db";
            using (var connection = new SQLiteConnection(conn))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = connection;
                    connection.Open();
                    // The helper works through a command bound to this connection, so Open comes
                    // first; the connection is closed before WriteToDataTable, which gets only the
                    // table name and the list.
                    exists = new SQLiteLib.SQLiteHelper(cmd).Exists("Standard");
                    connection.Close();
                }
            }
            // An existing Standard table is left untouched here, whatever the new list holds.
            if (!exists)
            {
                WriteToDataTable("Standard", netVersion);
            }
        }

        /// <summary>
        /// 将固件版本列表转换为每个设备类型一项，取ProductVersion最高的固件
        /// </summary>
        private MobileDeviceSoftwareVersionsByVersion ConvertNodeToFirmwareVersions(DictionaryNode root)
        {
            // Keyed by device type; an entry is replaced only by a strictly higher ProductVersion,
            // so on equal versions the first one seen stays.
            var newest = new Dictionary<string, MobileDeviceSoftwareVersion>();
            // OfType skips any value of the top dictionary that is not itself a dictionary.
            foreach (var group in ((DictionaryNode)root["MobileDeviceSoftwareVersionsByVersion"]).Values.OfType<DictionaryNode>())
            {
                object devices;
                if (!group.TryGetValue("MobileDeviceSoftwareVersions", out devices))
                {
                    continue;
                }
                foreach (var device in (DictionaryNode)devices)
                {
                    // A device value that is not a dictionary becomes null, and FindRestoreNodes
                    // yields nothing for it.
                    foreach (var restore in FindRestoreNodes(device.Value as DictionaryNode))
                    {
                        var version = new MobileDeviceSoftwareVersion()
                        {
                            DeviceType = device.Key,
                            Info = new FirmwareInfo()
                            {
                                BuildVersion = restore["BuildVersion"] as string,
                                FirmwareSHA1 = restore["FirmwareSHA1"] as string,
                                FirmwareURL = restore["FirmwareURL"] as string,
                                ProductVersion = restore["ProductVersion"] as string
                            }
                        };
                        MobileDeviceSoftwareVersion kept;
                        // Example: "9.3.5" is kept first for iPhone8,1; then "10.3.3" compares 10
                        // with 9, gives 1 and replaces it.
                        if (!newest.TryGetValue(device.Key, out kept) || CompareVersion(version.Info.ProductVersion, kept.Info.ProductVersion) > 0)
                        {
                            newest[device.Key] = version;
                        }
                    }
                }
            }
            // One entry for each device type that had at least one Restore dictionary.
            return new MobileDeviceSoftwareVersionsByVersion() { DeviceSoftwareVersion = newest.Values.ToList() };
        }

        /// <summary>
        /// 设备类型下的Restore字典：在各build下，有的设备还要再深一层
        /// </summary>
        private IEnumerable<DictionaryNode> FindRestoreNodes(DictionaryNode parent)
        {
            if (parent == null)
            {
                yield break;
            }
            foreach (var child in parent)
            {
                var dictionary = child.Value as DictionaryNode;
                if (dictionary == null)
                {
                    continue;
                }
                // A Restore dictionary is yielded without searching inside it; any other
                // dictionary is searched recursively, whatever its depth.
                if (child.Key == "Restore")
                {
                    yield return dictionary;
                }
                else
                {
                    foreach (var restore in FindRestoreNodes(dictionary))
                    {
                        yield return restore;
                    }
                }
            }
        }

        /// <summary>
        /// 按版本号逐段比较，如 "10.3.3" 比 "9.3.5" 新
        /// </summary>
        private static int CompareVersion(string left, string right)
        {
            // A null version becomes "", which splits into one empty segment that parses as 0.
            string[] l = (left ?? "").Split('.');
            string[] r = (right ?? "").Split('.');
            for (int i = 0; i < Math.Max(l.Length, r.Length); i++)
            {
                int a, b;
                // A missing segment counts as "0" and a non-numeric one also ends as 0, since
                // TryParse sets 0 on failure, so "10.3" equals "10.3.0".
                int.TryParse(i < l.Length ? l[i] : "0", out a);
                int.TryParse(i < r.Length ? r[i] : "0", out b);
                if (a != b)
                {
                    // Only the first differing segment decides: "10.3.3" against "9.3.5" stops at
                    // 10 against 9 and returns 1.
                    return a.CompareTo(b);
                }
            }
            return 0;
        }
    }
}

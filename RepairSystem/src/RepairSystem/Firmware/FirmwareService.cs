/*
 * Fetches a device firmware version list over HTTP as a plist, keeps firmware records in a SQLite
 * file, and tells listeners when a device model has a newer version than the one stored for it.
 * StartFirmwareService starts background initialization in initTask. CheckNewFirmwareVersion does
 * nothing until that task has completed successfully. It then reads the model's row from the
 * Standard table, compares its ProductVersion with the model's entry in netVersion, writes the
 * newer entry back and raises NewFirmwareVersionEvent, after which GetLatestVersion reads the
 * updated row. Every database method opens its own connection to the same fixed file path and
 * drives it through SQLiteHelper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PList;
using PList.Nodes;
using System.Data.SQLite;
using System.Xml.Serialization;
using System.IO;

namespace RepairSystem.Firmware
{
    /// <summary>
    /// Handler type for NewFirmwareVersionEvent; args is the newer entry taken from netVersion,
    /// already written to the Standard table when the event fires.
    /// </summary>
    public delegate void NewFirmwareVersionEventHandle(object sender, MobileDeviceSoftwareVersion args);

    /// <summary>
    /// 固件升级服务
    /// </summary>
    public partial class FirmwareService:IFirmwareService
    {
       
        /// <summary>
        /// Root dictionary of the last version list parsed by DownloadFirmwareVersionInfo; it stays
        /// null until a download succeeds.
        /// </summary>
        DictionaryNode node =null;
        /// <summary>
        /// Version list that CheckNewFirmwareVersion compares against; while it is null every check
        /// returns false.
        /// </summary>
        MobileDeviceSoftwareVersionsByVersion netVersion = null;
        /// <summary>
        /// Background initialization started by StartFirmwareService; CheckNewFirmwareVersion reads
        /// it without a null check, so StartFirmwareService must be called first.
        /// </summary>
        Task initTask = null;
        public event NewFirmwareVersionEventHandle NewFirmwareVersionEvent;

        /// <summary>
        /// 启动固件服务，在后台线程中初始化固件信息
        /// </summary>
        public void StartFirmwareService()
        {
               // StartNew returns at once and runs InitFirmwareFile on a pool thread; an exception
               // there faults the task instead of reaching the caller, and CheckNewFirmwareVersion
               // then returns false.
               initTask=  Task.Factory.StartNew(()=> {
                InitFirmwareFile();
            });
        }
      
        /// <summary>
        /// 从网络中获取固件版本信息
        /// </summary>
        /// <returns></returns>
        private int DownloadFirmwareVersionInfo()
        {
            // Exceptions from creating the request, connecting or reading are swallowed here and
            // the method falls through to return -1.
            try
            {
                // FIRMWARE_VERSION_URL, when set, points the list at another server.
                string url = Environment.GetEnvironmentVariable("FIRMWARE_VERSION_URL") ?? "https://itunes.apple.com/WebObjects/MZStore.woa/wa/com.apple.jingle.appserver.client.MZITunesClientCheck/version";
                // WebRequest.Create picks the request type from the URL scheme, so the cast holds
                // only for http or https addresses; any other scheme throws and ends in -1.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                // Timeout is in milliseconds: 10 seconds for GetResponse, while ReadTimeout below
                // allows 5 seconds for each read of the body.
                webRequest.Timeout = 10000;
                webRequest.AllowWriteStreamBuffering = false;
                // A non-success HTTP status makes GetResponse throw a WebException, which the
                // outer handler catches.
                var response = webRequest.GetResponse();
                using (var stream = response.GetResponseStream())
                {
                    try
                    {
                        stream.ReadTimeout = 5000;
                        using (var memory = new MemoryStream())
                        {
                            try
                            {
                                // The whole body is buffered in memory before parsing, so the
                                // plist loader never reads from the network stream.
                                stream.CopyTo(memory);
                            }catch(Exception)
                            {
                                memory.Flush();
                                memory.Close();
                                response.Close();
                                // Any failure returns -1 and leaves node as it was.
                                return -1;
                            }
                            // The body is parsed as a plist dictionary and kept in node; memory is
                            // rewound after the copy so the loader reads it from the start.
                            memory.Position = 0;
                            // The cast throws when the plist root is not a dictionary, and the
                            // inner handler turns that into -1.
                            node = (DictionaryNode)PList.PList.Load(memory);
                            return 0;
                        }
                    }catch(Exception) { }
                }
            }catch(Exception) { }
            return -1;
        }

       /// <summary>
       /// Copies every entry of iOS11.iOS11Firmwares into the serializable list shape and stores it
       /// in the iOS11Beta5 table. The table is created only when missing and rows are inserted
       /// without checking for existing ones, so each call adds the whole list again.
       /// </summary>
       public void WriteIOS11()
        {
            MobileDeviceSoftwareVersionsByVersion xmlroot = new MobileDeviceSoftwareVersionsByVersion();
            xmlroot.DeviceSoftwareVersion = new List<MobileDeviceSoftwareVersion>();
            iOS11.iOS11Firmwares.ForEach(p =>
            {
                xmlroot.DeviceSoftwareVersion.Add(new MobileDeviceSoftwareVersion()
                {
                    DeviceType = p.DeviceType,
                    Info = new FirmwareInfo()
                    {
                        BuildVersion = p.BuildVersion,
                        FirmwareSHA1 = p.FirmwareSHA1,
                        FirmwareURL = p.FirmwareURL,
                        ProductVersion=p.ProductVersion
                    }
                });
            });
            WriteToDataTable("iOS11Beta5", xmlroot);
        }

        #region 数据库相关操作
        /// <summary>
        /// 将固件信息写入数据库
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="versions"></param>
        private void WriteToDataTable(string tableName,MobileDeviceSoftwareVersionsByVersion versions)
        {
            // Same fixed file as the other database methods in this class, so they all read and
            // write one database.
            string conn = "data source=E:\\DataBase\\Firmware.db";
            using (var connection = new SQLiteConnection(conn))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = connection;
                    connection.Open();
                    SQLiteLib.SQLiteHelper help = new SQLiteLib.SQLiteHelper(cmd);
                    // All five columns are TEXT and none is a key, so duplicate rows are accepted;
                    // an existing table keeps its own layout.
                    help.CreateTable(tableName,
                        new List<string>() { "DeviceType", "BuildVersion", "ProductVersion", "FirmwareSHA1", "FirmwareURL" },
                        new List<SQLiteLib.ColType>() { SQLiteLib.ColType.Text, SQLiteLib.ColType.Text, SQLiteLib.ColType.Text, SQLiteLib.ColType.Text, SQLiteLib.ColType.Text });
                    // Each entry becomes one row written on its own; an entry whose Info is null
                    // throws here, and the rows inserted before it stay in the table.
                    foreach (var version in versions.DeviceSoftwareVersion)
                    {
                        Dictionary<string, object> vals = new Dictionary<string, object>();
                        vals.Add("DeviceType", version.DeviceType);
                        vals.Add("BuildVersion", version.Info.BuildVersion);
                        vals.Add("ProductVersion", version.Info.ProductVersion);
                        vals.Add("FirmwareSHA1", version.Info.FirmwareSHA1);
                        vals.Add("FirmwareURL", version.Info.FirmwareURL);

                        help.Insert(tableName, vals);
                    }

                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 将对象o序列化到文件filePath中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o"></param>
        /// <param name="filePath"></param>
        private void SerializeFirmwares<T>(T o, string filePath)
        {
           // Any failure, such as a missing folder or a type XmlSerializer rejects, is swallowed,
           // so the caller gets no sign that the file was not written.
           try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // append is false, so an existing file is overwritten rather than extended.
                using (StreamWriter writer = new StreamWriter(filePath, false))
                {
                    serializer.Serialize(writer, o);
                    writer.Flush();
                }
            }catch(Exception) { }
        }

        /// <summary>
        /// 从文件filePath中反序列化出对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private T DeSerializeFirmwares<T>(string filePath)
        {
            // A missing or malformed file, or one whose root does not match T, is swallowed and
            // yields default(T), which is null for class types.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StreamReader reader = new StreamReader(filePath))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception) { }
            return default(T);
        }
        
        /// <summary>
        /// 将数据行信息转换为MobileDeviceSoftwareVersion数据结构
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private MobileDeviceSoftwareVersion ConvertDataRowToMobileDeviceSoftwareVersion(DataRow row)
        {
            // Field<string> returns null for a database NULL and throws ArgumentException when the
            // row has no column of that name, so the row must come from a table with all five
            // columns.
            MobileDeviceSoftwareVersion version = new MobileDeviceSoftwareVersion();
            version.DeviceType = row.Field<string>("DeviceType");
            version.Info = new FirmwareInfo();
            version.Info.BuildVersion = row.Field<string>("BuildVersion");
            version.Info.FirmwareSHA1 = row.Field<string>("FirmwareSHA1");
            version.Info.FirmwareURL = row.Field<string>("FirmwareURL");
            version.Info.ProductVersion = row.Field<string>("ProductVersion");
            return version;
        }

        /// <summary>
        /// 更新标准表的最新固件版本信息
        /// </summary>
        /// <param name="version"></param>
        private void UpdateStandardNewVersion(MobileDeviceSoftwareVersion version)
        {
            try
            {
                string conn = "data source=E:\\DataBase\\Firmware.db";
                using (var connection = new SQLiteConnection(conn))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = connection;
                        connection.Open();
                        SQLiteLib.SQLiteHelper help = new SQLiteLib.SQLiteHelper(cmd);
                        Dictionary<string, object> vals = new Dictionary<string, object>();
                        // DeviceType is left out of vals, so the matched row keeps its key and
                        // only the four version fields change.
                        vals.Add("BuildVersion", version.Info.BuildVersion);
                        vals.Add("ProductVersion", version.Info.ProductVersion);
                        vals.Add("FirmwareSHA1", version.Info.FirmwareSHA1);
                        vals.Add("FirmwareURL", version.Info.FirmwareURL);
                        // The device's row is found by DeviceType and gets the new version fields.
                        help.Update("Standard", vals, "DeviceType", version.DeviceType);
                        // Update's result is not checked, so a DeviceType with no row in Standard
                        // changes nothing and raises no error.
                        connection.Close();
                    }
                }
            }catch(Exception ex)
            {
                // Database exceptions reach the caller, CheckNewFirmwareVersion, which passes them
                // on in turn.
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// 检查最新固件版本
        /// </summary>
        /// <param name="source">0表示从iOS固件库查询,result表示从网络XML文件中查询</param>
        /// <param name="deviceType">固件名称</param>
        /// <returns></returns>
        public bool CheckNewFirmwareVersion(string source,string deviceType)
        {
            try
            {
                // The check runs only after initialization has finished without fault or
                // cancellation; while it is still running, or after it failed, the method returns
                // false.
                if (initTask.IsCompleted && !initTask.IsCanceled && !initTask.IsFaulted)
                {
                    string conn = "data source=E:\\DataBase\\Firmware.db";
                    using (var connection = new SQLiteConnection(conn))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            cmd.Connection = connection;
                            connection.Open();
                            SQLiteLib.SQLiteHelper help = new SQLiteLib.SQLiteHelper(cmd);
                            // Before the first version list there is no Standard table, and nothing to compare.
                            if (!help.Exists("Standard"))
                            {
                                return false;
                            }

                            // Exists cleared the shared parameter list, so @deviceType is added
                            // only after it; Select then runs with that parameter still bound.
                            cmd.Parameters.AddWithValue("@deviceType", deviceType);
                            DataTable dt = help.Select("select * from Standard where DeviceType=@deviceType");
                            // A model with no row in Standard has nothing to compare, so it is not newer.
                            if (dt.Rows.Count == 0)
                            {
                                return false;
                            }
                            // If Standard holds several rows for the same model, only the first is
                            // used.
                            var v = ConvertDataRowToMobileDeviceSoftwareVersion(dt.Rows[0]);
                            if (netVersion != null)
                            {
                                // Find returns the first entry whose DeviceType is exactly the
                                // same string, compared case-sensitively.
                                var nv = netVersion.DeviceSoftwareVersion.Find(p => p.DeviceType == deviceType);
                                if (nv != null)
                                {
                                    // Versions are compared part by part as numbers, so "10.3.3"
                                    // counts as newer than "9.3.5".
                                    if (CompareVersion(nv.Info.ProductVersion, v.Info.ProductVersion) > 0)
                                    {
                                        // Standard is updated before listeners run, so a handler
                                        // that calls GetLatestVersion already sees the new
                                        // version.
                                        UpdateStandardNewVersion(nv);
                                        // With no subscriber the row is still updated but the
                                        // method returns false, and a later call with the same
                                        // netVersion finds nothing newer.
                                        if (NewFirmwareVersionEvent != null)
                                        {
                                            NewFirmwareVersionEvent(this, nv);
                                            return true;
                                        }
                                    }
                                }
                            }

                            connection.Close();
                        }
                    }
                }
            }catch(Exception ex)
            {
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// 获取指定名称的最新固件版本信息
        /// 该函数在CheckNewFirmwareVersion后调用
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public MobileDeviceSoftwareVersion GetLatestVersion(string deviceType)
        {
            // The method never returns null; a caller has to look at the fields of the result to
            // tell a missing row from a found one.
            MobileDeviceSoftwareVersion o=new MobileDeviceSoftwareVersion();
            string conn = "data source=E:\\DataBase\\Firmware.db";
            using (var connection = new SQLiteConnection(conn))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = connection;
                    connection.Open();
                    SQLiteLib.SQLiteHelper help = new SQLiteLib.SQLiteHelper(cmd);
                    // Before the first version list there is no Standard table, and no row to return.
                    if (!help.Exists("Standard"))
                    {
                        return o;
                    }

                    cmd.Parameters.AddWithValue("@deviceType", deviceType);
                    DataTable dt = help.Select("select * from Standard where DeviceType=@deviceType");

                    // A model with no row in Standard gets the empty object made above.
                    if (dt.Rows.Count > 0)
                    {
                        o= ConvertDataRowToMobileDeviceSoftwareVersion(dt.Rows[0]);
                    }
                    connection.Close();
                }
            }
            return o;
        }
    }
}

// Stand-in for the maker's web-log client, whose service can't be had: the tool lists come
// from JSON files, and the visits go to a log file, in the folder named by WEBLOG_DATA (the
// working folder when unset).
using System;
using System.IO;

namespace WebLogWrapper
{
    /// <summary>
    /// One visit of a product, as the web-log service records it.
    /// </summary>
    public class WebLogInfo
    {
        public int Activity_ID;
        public int Language_ID;
        public int OP_ID;
        public int Product_ID;
        public string Reg_Email;
        public int Site_ID;
        public string Version;
        public int Version_ID;
    }

    public class CWebLogWrapper
    {
        private static readonly CWebLogWrapper instance = new CWebLogWrapper();

        public static CWebLogWrapper getInstance()
        {
            return instance;
        }

        private static string DataFolder
        {
            get { return Environment.GetEnvironmentVariable("WEBLOG_DATA") ?? Directory.GetCurrentDirectory(); }
        }

        /// <summary>
        /// Appends the visit to weblog.log; returns 0.
        /// </summary>
        public int AddUserLog(WebLogInfo info)
        {
            File.AppendAllText(Path.Combine(DataFolder, "weblog.log"), string.Join("\t", DateTime.Now.ToString("s"), info.Product_ID, info.Language_ID,
                info.Version, info.Version_ID, info.Site_ID, info.OP_ID, info.Activity_ID, info.Reg_Email) + Environment.NewLine);
            return 0;
        }

        /// <summary>
        /// Reads the tool list of a product in a language from toolbox_{product}_{language}.json:
        /// 0 when found, 1 when there is none.
        /// </summary>
        public int GetToolboxInfo(ref string json, int productId, int languageId)
        {
            string file = Path.Combine(DataFolder, "toolbox_" + productId + "_" + languageId + ".json");
            if (!File.Exists(file))
            {
                return 1;
            }
            json = File.ReadAllText(file);
            return 0;
        }
    }
}

/*
 * Process-wide holder for the tool list text fetched through the web log wrapper. GetInstance
 * lazily creates one shared object. GetTools logs the user, requests the tool data and, on
 * success, caches it and passes it to the callback, while SetTools overwrites the cache directly.
 */
using System;
using WebLogWrapper;

namespace ToolBox.Core
{
    public class ToolsData
    {
        private static ToolsData instance = null;
        static readonly object _lock = new object();

        string dataString;
        public string DataString { get { return dataString; } }

        private ToolsData()
        {
        }

        public static ToolsData GetInstance()
        {
            // Uses double-checked locking: the outer test skips the lock once the object exists,
            // and the inner test stops two threads that both saw null from creating two objects.
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new ToolsData();
                    }
                }
            }
            return instance;
        }

        public void GetTools(WebLogInfo logInfo, Action<string> callback)
        {
            string toolString = string.Empty;
            int nlog = -1;
            nlog = CWebLogWrapper.getInstance().AddUserLog(logInfo);

            // The result of the log call is overwritten here, so only GetToolboxInfo's return
            // decides success.
            nlog = CWebLogWrapper.getInstance().GetToolboxInfo(ref toolString, logInfo.Product_ID, logInfo.Language_ID);
            // A nonzero result or a null callback leaves the cached DataString unchanged.
            if (nlog == 0 && callback != null)
            {
                dataString = toolString;
                callback(toolString);
            }
        }

        public void SetTools(string toolString)
        {
            dataString = toolString;
        }
    }
}

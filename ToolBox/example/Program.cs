using System;
using System.IO;
using System.Windows;
using ToolBox;
using ToolBox.Core;
using WebLogWrapper;

namespace ToolBoxExample
{
    /// <summary>
    /// Fetches the tool list, then shows the tool box; the first argument, when given, is an accent file.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var application = new Application();
            // The product and language of ToolBoxViewModel.GetTools.
            var info = new WebLogInfo() { Activity_ID = 0, Language_ID = 1033, OP_ID = 10201, Product_ID = 4, Reg_Email = "", Site_ID = 101, Version = "6.4.0.0", Version_ID = 25 };
            ToolsData.GetInstance().GetTools(info, tools => Console.WriteLine("Tool list: " + tools.Length + " characters"));

            string accentFile = args.Length > 0 ? Path.GetFullPath(args[0]) : string.Empty;
            new Main().ShowToolBox(accentFile, "en", null);
        }
    }
}

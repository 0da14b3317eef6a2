/*
 * Loads a list of tool entries, either from a web log service (GetTools) or from a JSON string
 * (SetTools), and marks each entry as installed or installable by reading the Uninstall registry
 * key. The DownloadTool command prepares file paths and runs DownloadTools on a background task,
 * which builds a resumable multi-part download. The download events then update the entry's
 * display flags, and on completion the downloaded file is started and the registry is checked
 * again when that process exits. Network availability events open or close a modal notice and
 * restart the tools queued in interruptedTools.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using WebLogWrapper;
using Toqe.Downloader.Business.Download;
using Toqe.Downloader.Business.DownloadBuilder;
using Toqe.Downloader.Business.Observer;
using Toqe.Downloader.Business.Utils;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading.Tasks;
using ToolBox.Core;
using Downloader.Business.Observer;
using Newtonsoft.Json;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;

namespace ToolBox
{
    public class ToolBoxViewModel : INotifyPropertyChanged, IDisposable
    {

        #region 属性

        private string localFilePath = string.Empty;
        /// <summary>
        /// Downloads and their ".download.cfg" progress files are kept in the user's temp
        /// directory, so DownloadTool and DownloadTools agree on where a resumable pair lives.
        /// </summary>
        private readonly string localSavedPath = Path.GetTempPath();

        /// <summary>
        /// The offline notice window, or null when none is open. It is created and closed only
        /// inside UI-thread callbacks, and its Closed handler resets it to null, so the null check
        /// can prevent a second notice from being stacked on the first.
        /// </summary>
        Window MessageDialog_NetworkBroken = null;

        /// <summary>
        /// 下载失败或离线时请求的工具，网络恢复时重新下载
        /// </summary>
        private readonly HashSet<ReiBootToolBoxInfo> interruptedTools = new HashSet<ReiBootToolBoxInfo>();

        /// <summary>
        /// Set to LoadComplete or LoadFailed by GetTools and SetTools. The setter raises
        /// PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        private State viewState;
        public State ViewState
        {
            get { return viewState; }
            set
            {
                viewState = value;
                RaisePropertyChanged("ViewState");
            }
        }

        private List<ReiBootToolBoxInfo> tools = new List<ReiBootToolBoxInfo>();
        /// <summary>
        /// Replaced as a whole by deserialization. Because this is a plain List, bindings are
        /// notified only when the property itself is assigned, not when items are added or removed.
        /// </summary>
        public List<ReiBootToolBoxInfo> Tools
        {
            get { return tools; }
            set
            {
                tools = value;
                RaisePropertyChanged("Tools");
            }
        }

        /// <summary>
        /// Builds one download pipeline per tool. It attaches a speed monitor, a progress monitor,
        /// a persisted-progress file and a file saver to a MultiPartDownload, wires the event
        /// handlers, and starts a one-second timer that copies progress into the entry. This runs
        /// on a Task thread started by DownloadTool.
        /// </summary>
        public void DownloadTools(ReiBootToolBoxInfo info, string localPath)
        {
            var url = new Uri(info.Software_downloadurl);
            var wrf = new SimpleWebRequestBuilder();
            var dc = new DownloadChecker();
            var ddb = new SimpleDownloadBuilder(wrf, dc);
            var rdb = new ResumingDownloadBuilder(15000, 5000, 100, ddb);
            var ranges = new List<Toqe.Downloader.Business.Contract.DownloadRange>();
            // The download starts with an empty range list.
            var download = new MultiPartDownload(url, 4096, 5, rdb, wrf, dc, ranges);
            // Every event handler and DisposeDownloader recover the tool entry from Tag, so the
            // entry must be stored here before the download starts.
            download.Tag = info;
            var dsm = new DownloadSpeedMonitor(32);
            dsm.Attach(download);
            var dpm = new DownloadProgressMonitor();
            dpm.Attach(download);

            // The progress file sits beside the target file and uses its base name; for example,
            // C:\Temp\setup.exe gives C:\Temp\setup.download.cfg. This is the same name that
            // DownloadTool checks and Download_DownloadCompleted deletes.
            var dp = new DownloadPersisted(Path.Combine(Path.GetDirectoryName(localPath), Path.GetFileNameWithoutExtension(localPath) + ".download.cfg"));
            dp.SaveListIntervalInSeconds = 3;
            dp.Attach(download);

            var dfs = new DownloadToFileSaver(localPath);
            dfs.Attach(download);


            // The handlers are attached before Start so that the Started event is not missed.
            // NetworkStatus gains one subscription per call, and DisposeDownloader removes one.
            download.DownloadCompleted += Download_DownloadCompleted;
            download.DownloadStarted += Download_DownloadStarted;
            download.DownloadStopped += Download_DownloadStopped;
            download.DownloadCancelled += Download_DownloadCancelled;

            //订阅网络可用性事件
            NetworkStatus.AvailabilityChanged += NetworkStatus_AvailabilityChanged;

            // System.Timers.Timer raises Elapsed on thread-pool threads. The callback logs
            // progress and turns itself off once the state reaches Finished, Cancelled or Stopped.
            var t = new System.Timers.Timer(1000);
            t.Enabled = true;
            t.Elapsed += (p, q) =>
            {
                Console.WriteLine("Progress: " + dpm.GetCurrentProgressPercentage(download)*100 + "% (" + dpm.GetCurrentProgressInBytes(download)/1024 + " of " + dpm.GetTotalFilesizeInBytes(download)/1024 + " KiB)" + "   Speed: " + dsm.GetCurrentBytesPerSecond()/1024 + " KiB/sec." + "   State: " + download.State);
                if (download.State == Toqe.Downloader.Business.Contract.Enums.DownloadState.Finished || download.State == Toqe.Downloader.Business.Contract.Enums.DownloadState.Cancelled || download.State == Toqe.Downloader.Business.Contract.Enums.DownloadState.Stopped)
                {
                    t.Enabled = false;
                    t.Stop();
                }

                // This still runs on the tick that stops the timer, so the final percentage is
                // recorded. A fraction of 0.25 becomes a ProgressValue of 25.
                info.ProgressValue = dpm.GetCurrentProgressPercentage(download) * 100;
            };

            // Stored so that CancelDownload and CancelAllDownload can call Stop on it.
            // DisposeDownloader sets it back to null when the download ends.
            info.Downloader = download;
            t.Start();
            download.Start();
        }

        /// <summary>
        /// 释放下载器
        /// </summary>
        /// <param name="downloader"></param>
        public void DisposeDownloader(Toqe.Downloader.Business.Contract.IDownload downloader)
        {
            ((downloader as MultiPartDownload).Tag as ReiBootToolBoxInfo).Downloader = null;
            // Removes one of the handler instances added by DownloadTools. One instance is added
            // per started download and one is removed per finished download, so the number of
            // subscriptions follows the number of live downloads.
            NetworkStatus.AvailabilityChanged -= NetworkStatus_AvailabilityChanged;
        }

        /// <summary>
        /// Returns the entry to the installable, dimmed state. It also queues the entry so that the
        /// next network-available pass of NetworkStatus_AvailabilityChanged restarts it.
        /// </summary>
        void Download_DownloadCancelled(Toqe.Downloader.Business.Contract.Events.DownloadCancelledEventArgs args)
        {
            if (args.Download != null && args.Download is MultiPartDownload)
            {
                ReiBootToolBoxInfo info = (args.Download as MultiPartDownload).Tag as ReiBootToolBoxInfo;
                info.ImageOpacity = 0.5;
                info.ShowInstall = true;
                info.CanInstall = true;
                info.ShowCancel = false;
                info.ShowOpen = false;
                info.ShowProgressBar = false;
                info.IsDownloading = false;
                // The set is also read by the network handler and written by the DownloadTool
                // command on other threads, so every access goes through this lock.
                lock (interruptedTools) interruptedTools.Add(info);

                DisposeDownloader(args.Download);
                Console.WriteLine("Download_DownloadCancelled!");
            }
        }

        /// <summary>
        /// 网络可用性发生改变时触发
        /// </summary>
        void NetworkStatus_AvailabilityChanged(object sender, NetworkStatusChangedArgs e)
        {
            // When the network is available, this closes any offline notice and restarts the
            // queued tools. Otherwise it shows the notice. The method is also called directly with
            // null arguments from the DownloadTool command.
            if (NetworkStatus.IsAvailable)
            {
                // The window belongs to the UI thread, so closing it and clearing the field are
                // marshalled there.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (MessageDialog_NetworkBroken != null)
                    {
                        MessageDialog_NetworkBroken.Close();
                        MessageDialog_NetworkBroken = null;
                    }
                });

                // Each subscribed download calls this, so the failed or waiting tools are taken only once.
                List<ReiBootToolBoxInfo> resumed;
                lock (interruptedTools)
                {
                    resumed = new List<ReiBootToolBoxInfo>(interruptedTools);
                    interruptedTools.Clear();
                }
                // Entries that are already downloading are skipped. Entries whose platform is not
                // "WIN" are skipped too, because the command only opens their URL. Execute goes
                // back through the DownloadTool command, so the network check and the file cleanup
                // run again.
                resumed.ForEach(p =>
                {
                    if (!p.IsDownloading && p.Software_platform == "WIN")
                    {
                        DownloadTool.Execute(p);
                    }
                });
            }
            else
            {
                // ShowDialog blocks this UI callback until the window closes. The null check keeps
                // the handler, which fires once per subscribed download, from opening more than
                // one notice.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (MessageDialog_NetworkBroken == null)
                    {
                        ResourceDictionary resourceDictionary = new ResourceDictionary();
                        // The style is taken from a resource dictionary loaded from a pack URI
                        // each time a notice is built.
                        resourceDictionary.Source = new Uri(@"pack://application:,,,/ToolBox;component/ToolBoxStyle/ReiBoot.xaml", UriKind.RelativeOrAbsolute);

                        MessageDialog_NetworkBroken = new Window();
                        MessageDialog_NetworkBroken.Resources = Main.Resource;
                        MessageDialog_NetworkBroken.Style = (Style)resourceDictionary["MessageBox_NetWorkBroken"];
                        MessageDialog_NetworkBroken.Closed += (p, q) =>
                        {
                            MessageDialog_NetworkBroken = null;
                        };
                        MessageDialog_NetworkBroken.Owner = Main.MainWindow;
                        MessageDialog_NetworkBroken.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        MessageDialog_NetworkBroken.ShowDialog();
                    }
                });
            }
        }

        /// <summary>
        /// Applies the same state reset as a cancel, but the entry is not queued in
        /// interruptedTools, so a stopped download is not retried when the network returns.
        /// </summary>
        void Download_DownloadStopped(Toqe.Downloader.Business.Contract.Events.DownloadEventArgs args)
        {
            ReiBootToolBoxInfo info = (args.Download as MultiPartDownload).Tag as ReiBootToolBoxInfo;
            info.ImageOpacity = 0.5;
            info.ShowInstall = true;
            info.CanInstall = true;
            info.ShowCancel = false;
            info.ShowOpen = false;
            info.ShowProgressBar = false;
            info.IsDownloading = false;
            DisposeDownloader(args.Download);
            Console.WriteLine("Download_DownloadStopped!");
        }

        /// <summary>
        /// Shows the cancel button and marks the entry as downloading. The network handler relies
        /// on IsDownloading to avoid restarting an active download.
        /// </summary>
        void Download_DownloadStarted(Toqe.Downloader.Business.Contract.Events.DownloadStartedEventArgs args)
        {
            ReiBootToolBoxInfo info = (args.Download as MultiPartDownload).Tag as ReiBootToolBoxInfo;
            info.ShowInstall = false;
            info.CanInstall = true;
            info.ShowCancel = true;
            info.ShowOpen = false;
            info.IsDownloading = true;
            Console.WriteLine("Start download!");
        }

        /// <summary>
        /// Being static, this lock is shared by all instances, so completions of downloads that
        /// finish at the same time are handled one after another.
        /// </summary>
        private static readonly object _lock = new object();

        void Download_DownloadCompleted(Toqe.Downloader.Business.Contract.Events.DownloadEventArgs args)
        {
            lock (_lock)
            {
                ReiBootToolBoxInfo info = (args.Download as MultiPartDownload).Tag as ReiBootToolBoxInfo;
                info.ShowProgressBar = false;
                info.IsDownloading = false;

                //从文件删除下载信息
                string cfgPath = Path.GetDirectoryName(info.LocalFilePath) + "\\" + Path.GetFileNameWithoutExtension(info.LocalFilePath) + ".download.cfg";
                // This path matches the one DownloadTools persisted. Once it is deleted, the next
                // DownloadTool call finds a file without a progress file and deletes the file, so
                // the tool is downloaded fresh.
                if (File.Exists(cfgPath))
                {
                    File.Delete(cfgPath);
                }

                // Detaches the entry from its downloader before the installer runs, so the cancel
                // commands no longer reach it.
                DisposeDownloader(args.Download);

                try
                {
                    if (File.Exists(info.LocalFilePath))
                    {
                        // Starts the downloaded file through the shell. Exited is raised only
                        // because EnableRaisingEvents is set, and it runs on a thread-pool thread.
                        var p = System.Diagnostics.Process.Start(info.LocalFilePath);
                        p.EnableRaisingEvents = true;
                        p.Exited += (q, r) =>
                        {
                            // After the installer exits there are three cases. If the Uninstall
                            // entry exists and its DisplayIcon file exists, the entry switches to
                            // Open. If the Uninstall entry is absent, the entry returns to
                            // Install. If the entry exists but the icon file does not, the flags
                            // are left unchanged.
                            if (RegistryHelper.IsRegistryExist(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall", info.Software_installname))
                            {
                                string installPath = RegistryHelper.GetRegistryData(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall" + @"\" + info.Software_installname, "DisplayIcon");
                                if (File.Exists(installPath))
                                {
                                    info.InstalledPath = installPath;
                                    info.ImageOpacity = 1;
                                    info.ShowInstall = false;
                                    info.ShowCancel = false;
                                    info.ShowOpen = true;
                                    Console.WriteLine("安装完成!");
                                }
                            }
                            else
                            {
                                info.ImageOpacity = 0.5;
                                info.ShowInstall = true;
                                info.ShowCancel = false;
                                info.ShowOpen = false;
                                info.CanInstall = true;
                            }
                        };
                    }
                    Console.WriteLine("Download complete!");
                }
                catch (Exception)
                {
                    info.ImageOpacity = 0.5;
                    info.ShowInstall = true;
                    info.ShowCancel = false;
                    info.ShowOpen = false;
                    info.CanInstall = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// 从WebLog获取Tools列表
        /// </summary>
        public void GetTools()
        {
            string jsonString = string.Empty;

            // The result of AddUserLog is overwritten, so only the result of GetToolboxInfo
            // decides between LoadComplete and LoadFailed.
            int ret = -1;
            WebLogInfo info = new WebLogInfo();
            info.Activity_ID = 0;
            info.Language_ID = 1033;
            info.OP_ID = 10201;
            info.Product_ID = 4;
            info.Reg_Email = "";
            info.Site_ID = 101;
            info.Version = "6.4.0.0";
            info.Version_ID = 25;
            ret = CWebLogWrapper.getInstance().AddUserLog(info);

            ret = CWebLogWrapper.getInstance().GetToolboxInfo(ref jsonString, info.Product_ID, info.Language_ID);
            // A return value of 0 is treated as success. Any other value sets LoadFailed on the
            // calling thread.
            if (ret == 0)
            {
                // Deserialization, the assignment to Tools and the registry checks all run on the
                // UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.Tools = JsonConvert.DeserializeObject<List<ReiBootToolBoxInfo>>(jsonString);
                    // JSON that deserializes to null returns early without setting ViewState, so
                    // the view keeps its previous state.
                    if (this.Tools == null)
                    {
                        return;
                    }

                    Tools.ForEach(p =>
                        {
                            // The same check as IsToolInstalled, written inline. An entry whose
                            // registry key exists but whose icon file is missing keeps the flags
                            // that came from the JSON.
                            if (RegistryHelper.IsRegistryExist(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall", p.Software_installname))
                            {
                                string installPath = RegistryHelper.GetRegistryData(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall" + @"\" + p.Software_installname, "DisplayIcon");
                                if (File.Exists(installPath))
                                {
                                    p.InstalledPath = installPath;
                                    p.ImageOpacity = 1;
                                    p.ShowInstall = false;
                                    p.ShowCancel = false;
                                    p.ShowOpen = true;
                                    Console.WriteLine("已安装!");
                                }
                            }
                            else
                            {
                                p.ImageOpacity = 0.5;
                                p.ShowOpen = false;
                                p.ShowCancel = false;
                                p.ShowInstall = true;
                                p.CanInstall = true;
                            }
                        });

                    ViewState = State.LoadComplete;
                });


            }
            else
            {
                ViewState = State.LoadFailed;
            }

        }

        /// <summary>
        /// 设置Tools列表
        /// </summary>
        /// <param name="dataString"></param>
        public void SetTools(string dataString)
        {
            // Runs on the caller's thread. Unlike GetTools, it uses IsToolInstalled, so every
            // entry ends up either Open or Install.
            Tools = JsonConvert.DeserializeObject<List<ReiBootToolBoxInfo>>(dataString);
            if (Tools == null)
            {
                return;
            }
            Tools.ForEach(p =>
            {
                string installPath = string.Empty;

                if (IsToolInstalled(p, out installPath))
                {
                    p.InstalledPath = installPath;
                    p.ImageOpacity = 1;
                    p.ShowInstall = false;
                    p.ShowCancel = false;
                    p.ShowOpen = true;
                }
                else
                {
                    p.ImageOpacity = 0.5;
                    p.ShowOpen = false;
                    p.ShowCancel = false;
                    p.ShowInstall = true;
                    p.CanInstall = true;
                }
            });
            ViewState = State.LoadComplete;
        }

        /// <summary>
        /// 检查工具是否已安装
        /// </summary>
        /// <param name="tool"></param>
        private bool IsToolInstalled(ReiBootToolBoxInfo tool, out string path)
        {
            // Returns true only when the Uninstall subkey named by Software_installname exists and
            // its DisplayIcon value names an existing file. The path is still returned when that
            // file is missing, and it is empty when the key is absent.
            bool result = false;
            string installPath = string.Empty;
            if (RegistryHelper.IsRegistryExist(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall", tool.Software_installname))
            {
                installPath = RegistryHelper.GetRegistryData(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall" + @"\" + tool.Software_installname, "DisplayIcon");
                if (File.Exists(installPath))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            path = installPath;
            return result;
        }

        #region 交互

        /// <summary>
        /// 跳转到Learn more网页
        /// </summary>
        public RelayCommand GotoLearnMoreCommand
        {
            get
            {
                // Each get creates a new command. The parameter's ToString is passed to
                // Process.Start, so a URL opens in the default handler.
                return new RelayCommand(
                    p =>
                    {
                        System.Diagnostics.Process.Start(p.ToString());
                    },
                    null);
            }
        }

        /// <summary>
        /// 下载免费工具
        /// </summary>
        public RelayCommand DownloadTool
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        // The command parameter must be a ReiBootToolBoxInfo; any other type makes
                        // the cast throw.
                        ReiBootToolBoxInfo info = (ReiBootToolBoxInfo)p;
                        if (NetworkStatus.IsAvailable)
                        {
                            if (info.Software_platform.Equals("WIN"))
                            {
                                // The local names come from the last segment of the URL. A URL
                                // ending in /setup.exe gives setup.exe and setup.download.cfg.
                                string filename = Path.GetFileName(info.Software_downloadurl);

                                string downloadCfg = Path.GetFileNameWithoutExtension(info.Software_downloadurl) + ".download.cfg";

                                // These flags show the progress bar and block a second install
                                // click before the background task starts.
                                info.ShowProgressBar = true;
                                info.ImageOpacity = 0.1;
                                info.ProgressValue = 0;
                                info.LocalFilePath = Path.Combine(localSavedPath, filename);
                                info.CanInstall = false;

                                // A file with no progress file cannot be resumed, so it is
                                // deleted. A progress file with no data file is deleted for the
                                // same reason. When both exist they are kept.
                                if (!File.Exists(Path.Combine(localSavedPath, downloadCfg)) && File.Exists(Path.Combine(localSavedPath, filename)))
                                {
                                    File.Delete(Path.Combine(localSavedPath, filename));
                                }
                                if (File.Exists(Path.Combine(localSavedPath, downloadCfg)) && !File.Exists(Path.Combine(localSavedPath, filename)))
                                {
                                    File.Delete(Path.Combine(localSavedPath, downloadCfg));
                                }

                                //下载文件
                                Task.Factory.StartNew(() =>
                                {
                                    DownloadTools(info, Path.Combine(localSavedPath, filename));
                                });
                            }
                            else
                            {
                                // Tools for platforms other than WIN are not downloaded; their URL
                                // is opened instead.
                                System.Diagnostics.Process.Start(info.Software_downloadurl);
                            }
                        }
                        else
                        {
                            // While offline, the tool is queued and the handler is called
                            // directly. With the network unavailable, that call shows the offline
                            // notice, and the queued tool is taken on the handler's next available
                            // pass.
                            lock (interruptedTools) interruptedTools.Add(info);
                            NetworkStatus_AvailabilityChanged(null, null);
                        }
                    },
                    null);
            }
        }

        /// <summary>
        /// 取消全部下载
        /// </summary>
        public RelayCommand CancelAllDownload
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (Tools != null)
                        {
                            // Calls Stop on every entry that still holds a downloader. Entries
                            // whose downloader was already disposed are null and are skipped.
                            Tools.ForEach(item =>
                            {
                                if (item.Downloader != null)
                                {
                                    item.Downloader.Stop();
                                }
                            });
                        }
                    },
                    null);
            }
        }

        /// <summary>
        /// 取消当前下载
        /// </summary>
        public RelayCommand CancelDownload
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        // Does nothing once the download has ended, because DisposeDownloader has
                        // cleared Downloader by then.
                        if (((ReiBootToolBoxInfo)p).Downloader != null)
                        {
                            ((ReiBootToolBoxInfo)p).Downloader.Stop();
                        }
                    },
                    null);
            }
        }


        /// <summary>
        /// 启动工具
        /// </summary>
        public RelayCommand OpenCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        // The installed path can disappear after the registry check, so the file
                        // is checked again before it is launched.
                        if (File.Exists((p as ReiBootToolBoxInfo).InstalledPath))
                        {
                            System.Diagnostics.Process.Start((p as ReiBootToolBoxInfo).InstalledPath);
                        }
                    },
                    null);
            }
        }

        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Raising the event with no subscribers would throw, so it is raised only when at
            // least one handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public void Dispose()
        {
            // Tools is null after a null deserialization, which the null-conditional call
            // tolerates.
            Tools?.Clear();
        }
    }
}

/*
 * Downloads a remote file to a local path while printing progress to the console, picks a data
 * template from a loading state, and shows a borderless, modal tool window. Main's constructor
 * must run before ShowToolBox: it initializes the dispatcher helper, loads the window style into
 * the shared static Resource and gives the tool data to the view model. ShowToolBox then merges
 * the accent and language dictionaries, wires closing and dragging, and blocks in ShowDialog. The
 * close button cancels downloads, closes the window and disposes Main, which clears the static
 * MainWindow.
 */
namespace ToolBox
{
    using System;
    using System.IO;
    using System.Timers;
    using Newtonsoft.Json;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using ToolBox.Core;
    using GalaSoft.MvvmLight.Threading;

    public class ToolDownloader
    {
        public ToolDownloader()
        {

        }

        /// <summary>
        /// The remote argument must be an absolute URI, or the Uri constructor throws
        /// UriFormatException.
        /// </summary>
        public void DownloadTool(string remote,string local)
        {
            Uri url = new Uri(remote);
            var webRequestBuilder = new Toqe.Downloader.Business.Utils.SimpleWebRequestBuilder();
            var downloadChecker = new Toqe.Downloader.Business.Utils.DownloadChecker();
            var simpleDownloadBuilder = new Toqe.Downloader.Business.DownloadBuilder.SimpleDownloadBuilder(webRequestBuilder, downloadChecker);

            // The resuming builder wraps the simple one, so a broken part is restarted with these
            // timeout and pause settings, up to 100 times.
            int timeout = 10000, pause = 5000, maxNumberOfRetries = 100;
            var resumingDownloadBuilder = new Toqe.Downloader.Business.DownloadBuilder.ResumingDownloadBuilder(timeout, pause, maxNumberOfRetries: maxNumberOfRetries, innerDownloadBuilder: simpleDownloadBuilder);

            // The file is fetched as 20 parallel parts, each read through a 4096-byte buffer.
            int bufferSize = 4096, numberOfDownloadThreads = 20;
            var download = new Toqe.Downloader.Business.Download.MultiPartDownload(url, bufferSize, numberOfDownloadThreads, resumingDownloadBuilder, webRequestBuilder, downloadChecker);

            var speedMonitor = new Toqe.Downloader.Business.Observer.DownloadSpeedMonitor(32);

            // The monitors and the file saver are attached before Start, so they observe the
            // download from its first data.
            speedMonitor.Attach(download);

            var progressMonitor = new Toqe.Downloader.Business.Observer.DownloadProgressMonitor();
            progressMonitor.Attach(download);

            var downloadToWriter = new Toqe.Downloader.Business.Observer.DownloadToFileSaver(local);
            downloadToWriter.Attach(download);

            download.DownloadCancelled += Download_DownloadCancelled;
            download.DownloadCompleted += Download_DownloadCompleted;
            download.DownloadStarted += Download_DownloadStarted;
            download.DownloadStopped += Download_DownloadStopped;


            // The timer runs on a thread-pool thread and is disposed once the download has ended,
            // after printing its last progress line.
            var updateTimer = new Timer(1000);
            updateTimer.Enabled = true;
            updateTimer.Elapsed += (p,q) =>
            {
                // The percentage is a fraction scaled by 100, so 0.25 prints as 25; the byte
                // counts are divided by 1024 to show KiB.
                Console.WriteLine(
                    "Progress: " + progressMonitor.GetCurrentProgressPercentage(download) * 100 + "% " +
                    "(" + progressMonitor.GetCurrentProgressInBytes(download) / 1024 + " of " + progressMonitor.GetTotalFilesizeInBytes(download) / 1024 + " KiB)   " +
                    "Speed: " + speedMonitor.GetCurrentBytesPerSecond() / 1024 + " KiB/sec.   " +
                    "State: " + download.State
                );
                // Finished, Cancelled and Stopped all end the download, so any of them stops the
                // timer after this last line is printed.
                if (download.State == Toqe.Downloader.Business.Contract.Enums.DownloadState.Finished || download.State == Toqe.Downloader.Business.Contract.Enums.DownloadState.Cancelled || download.State == Toqe.Downloader.Business.Contract.Enums.DownloadState.Stopped)
                {
                    updateTimer.Dispose();
                }
            };
            updateTimer.Start();

            download.Start();
        }

        private void Download_DownloadStopped(Toqe.Downloader.Business.Contract.Events.DownloadEventArgs args)
        {
        }
        private void Download_DownloadStarted(Toqe.Downloader.Business.Contract.Events.DownloadStartedEventArgs args)
        {
        }
        private void Download_DownloadCompleted(Toqe.Downloader.Business.Contract.Events.DownloadEventArgs args)
        {
        }
        private void Download_DownloadCancelled(Toqe.Downloader.Business.Contract.Events.DownloadCancelledEventArgs args)
        {
        }
    }
    public class DTSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Both templates are looked up by key from the presenter's resources upward.
            var downloadingTemplate = (container as ContentPresenter).TryFindResource("LoadingTemplate") as DataTemplate;
            var enablingTemplate = (container as ContentPresenter).TryFindResource("ToolDetailsTemplate") as DataTemplate;

            // Items that are not a State, and states other than Loading and LoadComplete, fall
            // back to the base selector.
            if (item != null && item is State)
            {
                switch (((State)item))
                {
                    case State.Loading:
                        return downloadingTemplate;
                    case State.LoadComplete:
                        return enablingTemplate;
                    default:
                        break;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
    public class Main:IDisposable
    {
        /// <summary>
        /// show tool box window
        /// </summary>
        public void ShowToolBox(string res,string language,System.Windows.Window owner)
        {
            // The accent file is optional; when it does not exist, the accent dictionary keeps no
            // Source.
            if (System.IO.File.Exists(res))
            {
                rd_toolBoxAccent.Source = new Uri(Path.GetFullPath(res));
            }

            // A language given as an existing file path is loaded from disk.
            if (File.Exists(language))
            {
                rd_toolBoxLanguage.Source = new Uri(Path.GetFullPath(language));
            }
            else
            {
                // A language that is not a file is the name of a dictionary under Languages.
                string resUri = string.Format("pack://application:,,,/ToolBox;component/Languages/{0}.xaml", language);
                rd_toolBoxLanguage.Source = new Uri(resUri, UriKind.RelativeOrAbsolute);
            }
            MainWindow = new Window
            {
                Title = "Tools",
                ShowActivated = false,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = true,
                Background = Brushes.Transparent,
                UseLayoutRounding = true,
                ResizeMode = ResizeMode.NoResize
            };

            // The close button is part of the window's style, so it can only be found once the
            // window has loaded.
            MainWindow.Loaded += (p, q) =>
           {
               var button = VisualTreeHelperEx.GetChildObject<Button>(MainWindow, "PART_Close");
               if (button != null)
               {
                   // Downloads are cancelled before closing, and Dispose runs last because it sets
                   // MainWindow to null.
                   button.Click += (o, e) =>
                   {
                       vm.CancelAllDownload.Execute(null);
                      MainWindow.Close();
                       Dispose();
                   };
               }
           };

            // The window has no system border, so dragging is done by hand; DragMove throws unless
            // the left button is held down.
            MainWindow.MouseLeftButtonDown += (o, e) =>
            {
                if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                {
                    MainWindow.DragMove();
                }
            };
            if (owner != null)
            {
                MainWindow.Owner = owner;
                MainWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                MainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Dictionaries merged later win on equal keys, so language entries override accent
            // entries.
            Resource.MergedDictionaries.Add(rd_toolBoxAccent);
            Resource.MergedDictionaries.Add(rd_toolBoxLanguage);
            MainWindow.Resources = Resource;
            MainWindow.DataContext = vm;
            // The style is looked up by key in the dictionary that the constructor loaded.
            MainWindow.Style = rd_reiboot["ReiBoot"] as Style;
            // ShowDialog blocks the caller until the window closes.
            MainWindow.ShowDialog();
        }

        private ResourceDictionary rd_toolBoxAccent = new ResourceDictionary();
        private ResourceDictionary rd_toolBoxLanguage = new ResourceDictionary();
        private ResourceDictionary rd_reiboot = new ResourceDictionary();
        private ToolBoxViewModel vm = new ToolBoxViewModel();

        public Main()
        {
            //Init Dispatcher
            DispatcherHelper.Initialize();

            // This dictionary is added to the static Resource here and is also where ShowToolBox
            // looks up the window style.
            string resUri = "pack://application:,,,/ToolBox;component/ToolBoxStyle/ReiBoot.xaml";
            rd_reiboot.Source = new Uri(resUri, UriKind.RelativeOrAbsolute);
            Main.Resource.MergedDictionaries.Add(rd_reiboot);
            // The view model gets its tool list from the shared ToolsData instance.
            vm.SetTools(ToolsData.GetInstance().DataString);
        }

        public void Dispose()
        {
            // Disposes the view model and drops the static window reference so a later ShowToolBox
            // creates a new one.
            vm.Dispose();
            MainWindow = null;
        }
        /// <summary>
        /// Static, so every Main instance merges its dictionaries into this same dictionary.
        /// </summary>
        public static ResourceDictionary Resource = new ResourceDictionary();
        public static Window MainWindow = null;
    }
}

/*
 * Extends a tool record with the download and install state that a bound view shows for it. Most
 * setters store the value and raise PropertyChanged with the property's own name, even when the
 * value has not changed. LocalFilePath, InstalledPath and Downloader change silently, so bound
 * views do not refresh when they are set.
 */
using System.ComponentModel;
using Toqe.Downloader.Business.Contract;

namespace ToolBox.Core
{
    public class ReiBootToolBoxInfo : ToolInfo, INotifyPropertyChanged
    {
        private double progressValue;


        public double ProgressValue
        {
            get { return progressValue; }
            set 
            {
                this.progressValue = value;
                RaisePropertyChanged("ProgressValue");
            }
        }

        private bool showProgressBar;


        public bool ShowProgressBar
        {
            get { return showProgressBar; }
            set 
            {
                this.showProgressBar = value;
                RaisePropertyChanged("ShowProgressBar");
            }
        }

        /// <summary>
        /// This is a plain field-backed property with no change notification, unlike its
        /// neighbours.
        /// </summary>
        private string localFilePath;
        public string LocalFilePath
        {
            get { return this.localFilePath; }
            set { this.localFilePath = value; }
        }

        private double imageOpacity;


        public double ImageOpacity
        {
            get { return imageOpacity; }
            set 
            {
                this.imageOpacity = value;
                RaisePropertyChanged("ImageOpacity");
            }
        }


        /// <summary>
        /// Setting this also raises no notification.
        /// </summary>
        public string InstalledPath { get; set; }

        private bool showOpen;


        public bool ShowOpen
        {
            get { return showOpen; }
            set { showOpen = value;
                RaisePropertyChanged("ShowOpen");
            }
        }

        private bool showCancel;


        public bool ShowCancel
        {
            get { return showCancel; }
            set { showCancel = value;
            RaisePropertyChanged("ShowCancel");
            }
        }

        private bool showInstall;


        public bool ShowInstall
        {
            get { return showInstall; }
            set { showInstall = value;
            RaisePropertyChanged("ShowInstall");
            }
        }


        private bool canInstall;


        public bool CanInstall
        {
            get { return canInstall; }
            set { canInstall = value;
            RaisePropertyChanged("CanInstall");
            }
        }

        private bool isDownloading;


        /// <summary>
        /// No setter here ties this flag to ShowProgressBar, ShowCancel or ShowInstall, so callers
        /// must keep those flags consistent themselves.
        /// </summary>
        public bool IsDownloading
        {
            get { return isDownloading; }
            set { isDownloading = value;
            RaisePropertyChanged("IsDownloading");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This does nothing when no handler is attached. All notifying setters in this class pass
        /// their own property name through here.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Holds the download object for this tool, and assigning it raises no PropertyChanged.
        /// </summary>
        public IDownload Downloader { get; set; }
    }
}

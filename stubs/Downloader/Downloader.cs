// Stand-in for the Toqe downloader, which no registry serves: only the types and members that
// ToolBox calls. It does the real transfer over HTTP in the background, in one stream per
// download whatever the number of parts, and resumes from the bytes received after a failure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Toqe.Downloader.Business.Contract;
using Toqe.Downloader.Business.Contract.Enums;
using Toqe.Downloader.Business.Contract.Events;
using Toqe.Downloader.Business.Download;
using Toqe.Downloader.Business.DownloadBuilder;
using Toqe.Downloader.Business.Utils;

namespace Toqe.Downloader.Business.Contract.Enums
{
    public enum DownloadState
    {
        Initialized,
        Running,
        Finished,
        Stopped,
        Cancelled
    }
}

namespace Toqe.Downloader.Business.Contract
{
    /// <summary>
    /// Bytes of a file, from Start on for Length bytes.
    /// </summary>
    public class DownloadRange
    {
        public DownloadRange(long start, long length)
        {
            Start = start;
            Length = length;
        }

        public long Start { get; private set; }
        public long Length { get; private set; }
    }

    public interface IDownload
    {
        DownloadState State { get; }
        void Start();
        void Stop();
    }
}

namespace Toqe.Downloader.Business.Contract.Events
{
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(IDownload download)
        {
            Download = download;
        }

        public IDownload Download { get; private set; }
    }

    public class DownloadStartedEventArgs : DownloadEventArgs
    {
        public DownloadStartedEventArgs(IDownload download) : base(download) { }
    }

    public class DownloadCancelledEventArgs : DownloadEventArgs
    {
        public DownloadCancelledEventArgs(IDownload download) : base(download) { }
    }
}

namespace Toqe.Downloader.Business.Utils
{
    /// <summary>
    /// Makes the request for a file from a byte on.
    /// </summary>
    public class SimpleWebRequestBuilder
    {
        internal HttpWebRequest CreateRequest(Uri url, long offset)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (offset > 0)
            {
                request.AddRange(offset);
            }
            return request;
        }
    }

    /// <summary>
    /// Checks that a response holds the file from the byte asked for, and gives the file's size (-1 when unknown).
    /// </summary>
    public class DownloadChecker
    {
        internal long GetFileSize(HttpWebResponse response, long offset)
        {
            if (offset > 0 && response.StatusCode != HttpStatusCode.PartialContent)
            {
                throw new WebException("The server does not resume the file at byte " + offset);
            }
            return response.ContentLength < 0 ? -1 : offset + response.ContentLength;
        }
    }
}

namespace Toqe.Downloader.Business.DownloadBuilder
{
    /// <summary>
    /// Reads the rest of a download's file with one request.
    /// </summary>
    public class SimpleDownloadBuilder
    {
        private readonly SimpleWebRequestBuilder requestBuilder;
        private readonly DownloadChecker downloadChecker;

        public SimpleDownloadBuilder(SimpleWebRequestBuilder requestBuilder, DownloadChecker downloadChecker)
        {
            this.requestBuilder = requestBuilder;
            this.downloadChecker = downloadChecker;
        }

        internal void Transfer(MultiPartDownload download, int timeout)
        {
            var request = requestBuilder.CreateRequest(download.Url, download.ReceivedBytes);
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            download.CurrentRequest = request;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                download.TotalBytes = downloadChecker.GetFileSize(response, download.ReceivedBytes);
                var buffer = new byte[download.BufferSize];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    download.OnDataReceived(buffer, count);
                }
            }
        }
    }

    /// <summary>
    /// Runs the inner download again from the bytes received when it fails, after a pause.
    /// </summary>
    public class ResumingDownloadBuilder
    {
        private readonly int timeout;
        private readonly int pause;
        private readonly int maxNumberOfRetries;
        private readonly SimpleDownloadBuilder innerDownloadBuilder;

        public ResumingDownloadBuilder(int timeout, int pause, int maxNumberOfRetries, SimpleDownloadBuilder innerDownloadBuilder)
        {
            this.timeout = timeout;
            this.pause = pause;
            this.maxNumberOfRetries = maxNumberOfRetries;
            this.innerDownloadBuilder = innerDownloadBuilder;
        }

        internal void Transfer(MultiPartDownload download)
        {
            for (int retry = 0; ; retry++)
            {
                try
                {
                    innerDownloadBuilder.Transfer(download, timeout);
                    return;
                }
                catch (Exception) when (retry < maxNumberOfRetries && !download.StopRequested.WaitOne(pause))
                {
                }
            }
        }
    }
}

namespace Toqe.Downloader.Business.Download
{
    /// <summary>
    /// Downloads a file over HTTP in the background; Start returns at once.
    /// </summary>
    public class MultiPartDownload : IDownload
    {
        private readonly ResumingDownloadBuilder downloadBuilder;

        public MultiPartDownload(Uri url, int bufferSize, int numberOfParts, ResumingDownloadBuilder downloadBuilder, SimpleWebRequestBuilder requestBuilder, DownloadChecker downloadChecker)
            : this(url, bufferSize, numberOfParts, downloadBuilder, requestBuilder, downloadChecker, new List<DownloadRange>())
        {
        }

        /// <param name="alreadyDownloadedRanges">the bytes already saved, taken to run from the file's first byte on</param>
        public MultiPartDownload(Uri url, int bufferSize, int numberOfParts, ResumingDownloadBuilder downloadBuilder, SimpleWebRequestBuilder requestBuilder, DownloadChecker downloadChecker, List<DownloadRange> alreadyDownloadedRanges)
        {
            Url = url;
            BufferSize = bufferSize;
            TotalBytes = -1;
            // numberOfParts, requestBuilder and downloadChecker are dropped here, and the file
            // comes in one request from the SimpleDownloadBuilder's own helpers; the library's
            // MultiPartDownload uses them to check the file and split it into that many parts.
            this.downloadBuilder = downloadBuilder;
            alreadyDownloadedRanges.ForEach(range => ReceivedBytes += range.Length);
            State = DownloadState.Initialized;
        }

        public event Action<DownloadStartedEventArgs> DownloadStarted;
        public event Action<DownloadEventArgs> DownloadCompleted;
        public event Action<DownloadEventArgs> DownloadStopped;
        public event Action<DownloadCancelledEventArgs> DownloadCancelled;
        /// <summary>Raised with the file offset, the buffer and the count of each block received.</summary>
        internal event Action<long, byte[], int> DataReceived;

        public object Tag { get; set; }
        public DownloadState State { get; private set; }
        internal Uri Url { get; private set; }
        internal int BufferSize { get; private set; }
        internal long ReceivedBytes { get; private set; }
        internal long TotalBytes { get; set; }
        internal HttpWebRequest CurrentRequest { get; set; }
        internal ManualResetEvent StopRequested { get; } = new ManualResetEvent(false);

        public void Start()
        {
            State = DownloadState.Running;
            Task.Factory.StartNew(() =>
            {
                DownloadStarted?.Invoke(new DownloadStartedEventArgs(this));
                Exception failure = null;
                try
                {
                    downloadBuilder.Transfer(this);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                if (StopRequested.WaitOne(0))
                {
                    State = DownloadState.Stopped;
                    DownloadStopped?.Invoke(new DownloadEventArgs(this));
                }
                else if (failure != null)
                {
                    State = DownloadState.Cancelled;
                    DownloadCancelled?.Invoke(new DownloadCancelledEventArgs(this));
                }
                else
                {
                    State = DownloadState.Finished;
                    DownloadCompleted?.Invoke(new DownloadEventArgs(this));
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void Stop()
        {
            StopRequested.Set();
            CurrentRequest?.Abort();
        }

        internal void OnDataReceived(byte[] buffer, int count)
        {
            if (StopRequested.WaitOne(0))
            {
                throw new OperationCanceledException();
            }
            DataReceived?.Invoke(ReceivedBytes, buffer, count);
            ReceivedBytes += count;
        }
    }
}

namespace Toqe.Downloader.Business.Observer
{
    /// <summary>
    /// Bytes per second received by the downloads it watches, over its last samples.
    /// </summary>
    public class DownloadSpeedMonitor
    {
        private readonly int maxSampleCount;
        private readonly Queue<KeyValuePair<DateTime, int>> samples = new Queue<KeyValuePair<DateTime, int>>();

        public DownloadSpeedMonitor(int maxSampleCount)
        {
            this.maxSampleCount = maxSampleCount;
        }

        public void Attach(MultiPartDownload download)
        {
            download.DataReceived += (offset, buffer, count) =>
            {
                lock (samples)
                {
                    samples.Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, count));
                    if (samples.Count > maxSampleCount)
                    {
                        samples.Dequeue();
                    }
                }
            };
        }

        public int GetCurrentBytesPerSecond()
        {
            lock (samples)
            {
                if (samples.Count == 0)
                {
                    return 0;
                }
                long bytes = 0;
                foreach (var sample in samples)
                {
                    bytes += sample.Value;
                }
                double seconds = Math.Max((DateTime.UtcNow - samples.Peek().Key).TotalSeconds, 0.001);
                return (int)(bytes / seconds);
            }
        }
    }

    /// <summary>
    /// Progress of a download, read from the bytes it received.
    /// </summary>
    public class DownloadProgressMonitor
    {
        /// <summary>Nothing is kept here: the download itself counts its bytes.</summary>
        public void Attach(MultiPartDownload download)
        {
        }

        /// <summary>The share of the file received, from 0 to 1.</summary>
        public float GetCurrentProgressPercentage(IDownload download)
        {
            long total = GetTotalFilesizeInBytes(download);
            return total > 0 ? (float)GetCurrentProgressInBytes(download) / total : 0;
        }

        public long GetCurrentProgressInBytes(IDownload download)
        {
            return ((MultiPartDownload)download).ReceivedBytes;
        }

        public long GetTotalFilesizeInBytes(IDownload download)
        {
            return ((MultiPartDownload)download).TotalBytes;
        }
    }

    /// <summary>
    /// Writes each block that a download receives to the local file, at its place.
    /// </summary>
    public class DownloadToFileSaver
    {
        private readonly string file;
        private readonly object sync = new object();
        private FileStream stream;

        public DownloadToFileSaver(string file)
        {
            this.file = file;
        }

        public void Attach(MultiPartDownload download)
        {
            download.DataReceived += (offset, buffer, count) =>
            {
                lock (sync)
                {
                    if (stream == null)
                    {
                        stream = new FileStream(file, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write);
                    }
                    stream.Position = offset;
                    stream.Write(buffer, 0, count);
                }
            };
            // Attached before the caller's handlers, so the file is closed when they run.
            download.DownloadCompleted += args => Close();
            download.DownloadStopped += args => Close();
            download.DownloadCancelled += args => Close();
        }

        private void Close()
        {
            lock (sync)
            {
                stream?.Dispose();
                stream = null;
            }
        }
    }
}

namespace Downloader.Business.Observer
{
    /// <summary>
    /// While a download runs, writes the ranges it received so far to a file, one "start,length" a line, every interval.
    /// </summary>
    public class DownloadPersisted
    {
        private readonly string file;
        private readonly object sync = new object();

        public DownloadPersisted(string file)
        {
            this.file = file;
            SaveListIntervalInSeconds = 10;
        }

        public int SaveListIntervalInSeconds { get; set; }

        public void Attach(MultiPartDownload download)
        {
            var timer = new System.Timers.Timer();
            timer.Elapsed += (sender, e) =>
            {
                lock (sync)
                {
                    if (download.State == DownloadState.Running)
                    {
                        var range = new DownloadRange(0, download.ReceivedBytes);
                        File.WriteAllText(file, range.Start + "," + range.Length + Environment.NewLine);
                    }
                }
            };
            download.DownloadStarted += args =>
            {
                timer.Interval = SaveListIntervalInSeconds * 1000;
                timer.Start();
            };
            download.DownloadCompleted += args => Stop(timer);
            download.DownloadStopped += args => Stop(timer);
            download.DownloadCancelled += args => Stop(timer);
        }

        private void Stop(System.Timers.Timer timer)
        {
            lock (sync)
            {
                timer.Dispose();
            }
        }
    }
}

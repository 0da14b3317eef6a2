/*
 * Tests several `ToolBox` parts: tool lists loaded from per-product cache files, file download,
 * registry helpers, `RelayCommand`, and `AsyncObservableCollection` raising its events on the
 * context it was created in. Each test keeps its own state apart from the others. File tests use a
 * fresh temporary folder, the registry test uses a randomly named key, and the download test runs
 * its own local server.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using ToolBox;
using ToolBox.Core;
using WebLogWrapper;
using Xunit;

namespace Tests
{
    public class ToolBoxTests
    {
        static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so every call yields a new folder
            // name.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void GetToolsKeepsTheListOnlyWhenTheServiceHasOne()
        {
            string folder = NewFolder();
            // The test relies on `ToolsData` reading its files from the folder named by this
            // process-wide variable.
            Environment.SetEnvironmentVariable("WEBLOG_DATA", folder);
            // The name carries product 4 and language 1033, so only the second request below finds
            // a file.
            File.WriteAllText(Path.Combine(folder, "toolbox_4_1033.json"), "[{\"Software_name\":\"Tool\"}]");
            var received = new List<string>();
            // `ToolsData` is a shared instance, so seeding it with "cached" shows whether a failed
            // lookup leaves the earlier data in place.
            ToolsData.GetInstance().SetTools("cached");

            // No file exists for product 5, so the callback is never called and `DataString` keeps
            // "cached".
            ToolsData.GetInstance().GetTools(new WebLogInfo() { Product_ID = 5, Language_ID = 1033 }, received.Add);
            Assert.Empty(received);
            Assert.Equal("cached", ToolsData.GetInstance().DataString);

            ToolsData.GetInstance().GetTools(new WebLogInfo() { Product_ID = 4, Language_ID = 1033 }, received.Add);
            Assert.Equal(new[] { "[{\"Software_name\":\"Tool\"}]" }, received);
            Assert.Equal(received[0], ToolsData.GetInstance().DataString);
            // Expects `weblog.log` in the same folder to hold two lines after the two `GetTools`
            // calls.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "weblog.log")).Length);
        }

        [Fact]
        public void DownloadToolSavesTheWholeFile()
        {
            var body = new byte[300000];
            // A fixed seed of 7 gives the same 300000 bytes on every run.
            new Random(7).NextBytes(body);
            string local = Path.Combine(NewFolder(), "setup.exe");
            using (var server = new LocalServer(body, "setup.exe"))
            {
                // The test does not assume the download has finished, so the loop polls every 50
                // ms, for at most 200 tries (about 10 seconds), until the file is as long as the
                // body. `IOException` while the file is still being written is ignored.
                new ToolDownloader().DownloadTool(server.Url, local);

                byte[] saved = null;
                for (int i = 0; i < 200 && (saved == null || saved.Length < body.Length); i++)
                {
                    Thread.Sleep(50);
                    try { saved = File.ReadAllBytes(local); } catch (IOException) { }
                }
                Assert.Equal(body, saved);
            }
        }

        [Fact]
        public void RegistryKeysAreWrittenReadTestedAndDeleted()
        {
            // Lower case, because Mono's registry keeps key names in lower case.
            string root = @"software\toolboxtests" + Guid.NewGuid().ToString("N");
            RegistryHelper.SetRegistryData(Registry.CurrentUser, root + @"\tool", "DisplayIcon", "tool.exe");

            Assert.Equal("tool.exe", RegistryHelper.GetRegistryData(Registry.CurrentUser, root + @"\tool", "DisplayIcon"));
            Assert.True(RegistryHelper.IsRegistryExist(Registry.CurrentUser, root, "tool"));
            // A key that does not exist reads back as an empty string, not null.
            Assert.Equal("", RegistryHelper.GetRegistryData(Registry.CurrentUser, root + @"\Other", "DisplayIcon"));

            RegistryHelper.DeleteRegist(Registry.CurrentUser, root, "tool");
            Assert.False(RegistryHelper.IsRegistryExist(Registry.CurrentUser, root, "tool"));
            // Removes the random root, so no test keys are left under the current user.
            Registry.CurrentUser.DeleteSubKeyTree(root);
        }

        [Fact]
        public void RelayCommandRunsOnlyWhenItCanExecute()
        {
            var executed = new List<object>();
            bool allowed = false;
            // The predicate reads `allowed` at each call, so flipping it changes the outcome; the
            // blocked "first" call is dropped without an exception.
            var command = new RelayCommand(executed.Add, p => allowed);

            command.Execute("first");
            allowed = true;
            command.Execute("second");

            Assert.Equal(new object[] { "second" }, executed);
            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));
        }

        /// <summary>Keeps what is posted to it until Run.</summary>
        class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// `Post` can be called from another thread, so every access to the list takes a lock
            /// on it.
            /// </summary>
            public readonly List<Action> Posted = new List<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (Posted) Posted.Add(() => d(state));
            }
        }

        [Fact]
        public void CollectionChangesMadeElsewhereAreRaisedOnTheCreatorsContext()
        {
            // The test thread's context is saved and restored in `finally`, so `QueueContext` does
            // not leak into later tests.
            var previous = SynchronizationContext.Current;
            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                // The collection is created while `QueueContext` is current, so it posts its
                // change events there.
                var collection = new AsyncObservableCollection<int>();
                var raised = new List<SynchronizationContext>();
                collection.CollectionChanged += (sender, e) => raised.Add(SynchronizationContext.Current);

                var thread = new Thread(() => collection.Add(1));
                thread.Start();
                thread.Join();
                // After `Join` the handler has not run, because the change from the worker thread
                // was only posted.
                Assert.Empty(raised);

                // Running the posted actions on the test thread, with `QueueContext` current,
                // makes the handler see that context once.
                context.Posted.ForEach(post => post());
                Assert.Equal(new SynchronizationContext[] { context }, raised);

                // Made where there is no context, it raises its events where it is changed.
                AsyncObservableCollection<int> made = null;
                // A new thread has no `SynchronizationContext`, so this collection raises its
                // events on whichever thread changes it; here that is the test thread.
                thread = new Thread(() => made = new AsyncObservableCollection<int>());
                thread.Start();
                thread.Join();
                int changes = 0;
                made.CollectionChanged += (sender, e) => changes++;
                made.Add(1);
                Assert.Equal(1, changes);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}

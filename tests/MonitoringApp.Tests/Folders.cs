using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Configuration, the log and the watchers are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonitoringApp.Tests
{
    /// <summary>
    /// A new temporary folder for each test, and a wait for what the watchers and timers do.
    /// </summary>
    public static class Folders
    {
        public static string NewRoot()
        {
            var root = Path.Combine(Path.GetTempPath(), "MonitoringAppTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        public static void WaitUntil(Func<bool> done, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(100);
            }
            Assert.True(done(), "not done after " + seconds + " s");
        }

        public static string ErrorLog(string workingFolder)
        {
            var path = Path.Combine(workingFolder, "Data", "log", DateTime.Now.ToString("yyyy-MM"), DateTime.Now.Day.ToString(), "Error.Log");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
    }
}

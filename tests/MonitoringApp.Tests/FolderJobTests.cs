/*
 * Tests the folder jobs end to end on real temporary folders. An Immediate folder is swept at
 * start and then whenever a file or folder appears; a Cycle folder is swept only on its timer.
 * Each moved file must land both in the target path and in a backup path whose {Y}, {M} and {D}
 * parts become today's date. Other tests check that a missing folder is logged and that backup
 * folders older than BackupExpired days are deleted. Each test sets Configuration.ConfigLst
 * directly before calling CreateMDDir.CreateMDDirForInit or MDDirManager.DeleteBackupExpiredDirs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MonitoringApp.Code.App;
using MonitoringApp.Custom;
using Xunit;

namespace MonitoringApp.Tests
{
    public class FolderJobTests
    {
        /// <summary>
        /// Puts a top-level file and a file two folders deep into the watched folder before
        /// starting the jobs, so the test can check what the start does with existing content.
        /// Filter is empty and backups expire after 30 days.
        /// </summary>
        private static MyConfig Start(string root, MonitoringDirectoryType type, int cycleMinutes)
        {
            var config = new MyConfig
            {
                MDType = type,
                Path = Path.Combine(root, "Watch"),
                Filter = "",
                BackupPath = Path.Combine(root, "Backup", "{Y}", "{M}", "{D}"),
                TargetPath = Path.Combine(root, "Target"),
                BackupExpired = 30,
                CycleMinutes = cycleMinutes,
            };
            Directory.CreateDirectory(config.Path);
            File.WriteAllText(Path.Combine(config.Path, "early.txt"), "early");
            Directory.CreateDirectory(Path.Combine(config.Path, "early", "inner"));
            File.WriteAllText(Path.Combine(config.Path, "early", "inner", "deep.txt"), "deep");
            // ConfigLst is replaced as a whole, so only this one config is active for the start
            // that follows.
            Configuration.ConfigLst = new List<MyConfig> { config };
            CreateMDDir.CreateMDDirForInit();
            return config;
        }

        /// <summary>
        /// Month and day are not zero-padded, so month 3 gives the folder '3', not '03'.
        /// </summary>
        private static string Today(string root)
        {
            var now = DateTime.Now;
            return Path.Combine(root, "Backup", now.Year.ToString(), now.Month.ToString(), now.Day.ToString());
        }

        /// <summary>
        /// A move means three checks: the file is under today's backup folder, it is under Target
        /// at the same relative path, and it is gone from Watch.
        /// </summary>
        private static void AssertMoved(string root, string name)
        {
            Assert.True(File.Exists(Path.Combine(Today(root), name)), name + " not in the backup");
            Assert.True(File.Exists(Path.Combine(root, "Target", name)), name + " not in the target");
            Assert.False(File.Exists(Path.Combine(root, "Watch", name)), name + " still watched");
        }

        [Fact]
        public void ImmediateFolderIsSweptAtStartIntoDatedBackup()
        {
            var root = Folders.NewRoot();

            // Nothing waits after the start, so the initial sweep must be finished by the time
            // CreateMDDirForInit returns.
            Start(root, MonitoringDirectoryType.Immediate, 60);

            AssertMoved(root, "early.txt");
            AssertMoved(root, Path.Combine("early", "inner", "deep.txt"));
            // Subfolders emptied by the sweep are removed from the watched folder as well as their
            // files.
            Assert.False(Directory.Exists(Path.Combine(root, "Watch", "early")));
        }

        [Fact]
        public void ImmediateFolderMovesNewFilesAndFolders()
        {
            var root = Folders.NewRoot();
            Start(root, MonitoringDirectoryType.Immediate, 60);

            File.WriteAllText(Path.Combine(root, "Watch", "new.txt"), "new");
            // Moves triggered by the watcher happen in the background, so the test polls for up to
            // 10 s.
            Folders.WaitUntil(() => !File.Exists(Path.Combine(root, "Watch", "new.txt")), 10);
            AssertMoved(root, "new.txt");
            Assert.Equal("new", File.ReadAllText(Path.Combine(root, "Target", "new.txt")));

            // A file still being written moves only when complete.
            var writer = Process.Start("sh", "-c \"for i in 1 2 3 4 5; do echo line$i; sleep 0.3; done > '" + Path.Combine(root, "Watch", "slow.txt") + "'\"");
            // The shell writes five lines with 0.3 s pauses. Five lines in both the target copy
            // and the backup copy show the file was not moved while only part-written.
            writer.WaitForExit();
            Folders.WaitUntil(() => !File.Exists(Path.Combine(root, "Watch", "slow.txt")), 10);
            Assert.Equal(5, File.ReadAllLines(Path.Combine(root, "Target", "slow.txt")).Length);
            Assert.Equal(5, File.ReadAllLines(Path.Combine(Today(root), "slow.txt")).Length);

            var outside = Path.Combine(root, "album");
            Directory.CreateDirectory(outside);
            File.WriteAllText(Path.Combine(outside, "photo.jpg"), "photo");
            // A whole folder made elsewhere and moved in must have its contents moved too, keeping
            // its relative path.
            Directory.Move(outside, Path.Combine(root, "Watch", "album"));
            Folders.WaitUntil(() => File.Exists(Path.Combine(root, "Target", "album", "photo.jpg")), 10);
            AssertMoved(root, Path.Combine("album", "photo.jpg"));
        }

        [Fact]
        public void CycleFolderIsSweptEveryCycleMinutes()
        {
            var root = Folders.NewRoot();

            Start(root, MonitoringDirectoryType.Cycle, 1);

            // A Cycle folder is not swept at start. With CycleMinutes at 1, the first sweep is
            // expected within the 90 s wait.
            Assert.True(File.Exists(Path.Combine(root, "Watch", "early.txt")), "swept before the first cycle");
            Folders.WaitUntil(() => !File.Exists(Path.Combine(root, "Watch", "early.txt")), 90);
            AssertMoved(root, "early.txt");
            AssertMoved(root, Path.Combine("early", "inner", "deep.txt"));
        }

        [Fact]
        public void MissingMonitoredFolderIsLoggedInErrorLog()
        {
            var root = Folders.NewRoot();
            Directory.SetCurrentDirectory(root);
            var missing = Path.Combine(root, "missing");
            // All three paths point to one folder that does not exist. The error log is written
            // under the working folder set above.
            Configuration.ConfigLst = new List<MyConfig> { new MyConfig { Path = missing, BackupPath = missing, TargetPath = missing } };

            CreateMDDir.CreateMDDirForInit();

            Assert.Contains(string.Format("Directory '{0}' Not Exist.", missing), Folders.ErrorLog(root));
        }

        [Fact]
        public void ExpiredBackupSubfolderIsDeletedAndFreshBackupsStay()
        {
            var root = Folders.NewRoot();
            var old = Directory.CreateDirectory(Path.Combine(root, "old", "day"));
            // A folder whose own time is old stays while a folder in it is fresh.
            var fresh = Directory.CreateDirectory(Path.Combine(root, "fresh", "day"));
            File.WriteAllText(Path.Combine(root, "today.txt"), "today");
            // A dated BackupPath is pruned under the root its placeholders leave, here wholly expired.
            var dated = Directory.CreateDirectory(Path.Combine(Folders.NewRoot(), "2025", "1", "1"));
            // Every folder except fresh/day is backdated 40 days, past the 30-day limit; fresh/day
            // and today.txt keep the current time.
            foreach (var dir in new[] { old, old.Parent, fresh.Parent, new DirectoryInfo(root), dated, dated.Parent, dated.Parent.Parent, dated.Parent.Parent.Parent })
            {
                Directory.SetLastWriteTime(dir.FullName, DateTime.Now.AddDays(-40));
            }
            Configuration.ConfigLst = new List<MyConfig>
            {
                new MyConfig { BackupPath = root, BackupExpired = 30 },
                new MyConfig { BackupPath = Path.Combine(dated.Parent.Parent.Parent.FullName, "{Y}", "{M}", "{D}"), BackupExpired = 30 },
            };

            // Expected: old/day goes together with its parent, and fresh/day survives because it
            // is new. The new file directly under the backup root stays. The dated tree is cut at
            // its year folder, under the root left once the placeholders are removed.
            MDDirManager.DeleteBackupExpiredDirs();

            Assert.False(Directory.Exists(old.Parent.FullName));
            Assert.True(Directory.Exists(fresh.FullName));
            Assert.True(File.Exists(Path.Combine(root, "today.txt")));
            Assert.False(Directory.Exists(dated.Parent.Parent.FullName));
        }
    }
}

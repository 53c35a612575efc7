/*
 * Holds the file operations behind the backup scheme: moving a folder's contents into dated backup
 * and target folders, copying folder trees, and resolving {Y}, {M} and {D} to today's date. It
 * also prunes backups older than each config's BackupExpired days. The first use of the class
 * starts a timer that repeats the pruning every four hours, in addition to the pruning run
 * CreateMDDirForInit makes at start. Pruning uses the newest write time anywhere inside a folder
 * and removes a subtree only when nothing in it is recent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using MonitoringApp.Custom;

namespace MonitoringApp.Code.App
{
    public class MDDirManager
    {
        /// <summary>
        /// Runs once, on the first use of any member, which is the pruning call at start. Four
        /// hours is 4 * 60 * 60 * 1000 = 14400000 ms.
        /// </summary>
        static MDDirManager()
        {
            Timer tmr = new Timer();
            tmr.Interval = 4 * 60 * 60 * 1000;
            tmr.AutoReset = true;
            tmr.Enabled = true;
            tmr.Elapsed += tmr_Elapsed;
        }

        static void tmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            DeleteBackupExpiredDirs();
        }

        public static void DeleteBackupExpiredDirs()
        {
            var lst = Configuration.ConfigLst;
            if (lst == null)
            {
                return;
            }
            foreach (var myConfig in lst)
            {
                // Removing the placeholders keeps the fixed part of the backup path as the root to
                // prune: bak\{Y}{M}{D} becomes bak\ and then bak. Only backslashes are trimmed
                // from the end.
                DirectoryInfo rootDir = new DirectoryInfo(myConfig.BackupPath.Replace("{Y}", string.Empty).Replace("{M}", string.Empty).Replace("{D}", string.Empty).TrimEnd('\\'));
                if (!rootDir.Exists)
                {
                    continue;
                }
                // Age is measured from the newest write within the folder, not from the dated name.
                TimeSpan subTime = DateTime.Now.Subtract(LastWriteTimeWithin(rootDir)).Duration();
                // Compared in whole days. With BackupExpired 30, something last written 30 days
                // and 23 hours ago is kept, while something written 31 days ago is removed. With
                // BackupExpired 0, anything a day or more old goes.
                if (subTime.Days > myConfig.BackupExpired)
                {
                    // Nothing in the root is fresh: its whole contents go.
                    DeleteChildrenFolderAndFiles(rootDir.FullName);
                }
                else
                {
                    // The root holds something recent, so each subfolder is judged on its own.
                    // Files lying directly in the root are kept.
                    DirectoryInfo[] subDirs = rootDir.GetDirectories();
                    foreach (DirectoryInfo dirInfo in subDirs)
                    {
                        DeleteBackupExpiredDirs(dirInfo, myConfig);
                    }
                }
            }
        }

        public static void DeleteBackupExpiredDirs(DirectoryInfo dir, MyConfig myConfig)
        {
            // Duration makes the gap absolute, so a timestamp in the future also counts by its
            // distance. Each level of the recursion rescans its whole subtree.
            TimeSpan subTime = DateTime.Now.Subtract(LastWriteTimeWithin(dir)).Duration();
            if (subTime.Days > myConfig.BackupExpired)
            {
                // Only the expired subfolder goes, and only when nothing in it is fresh; the rest
                // of the backup stays.
                dir.Delete(true);
            }
            else
            {
                DirectoryInfo[] subDirs = dir.GetDirectories();
                foreach (DirectoryInfo subDir in subDirs)
                {
                    DeleteBackupExpiredDirs(subDir, myConfig);
                }
            }
        }

        /// <summary>
        /// The newest write time of dir and of everything under it: a folder gets no new write
        /// time while only its nested folders are written.
        /// </summary>
        private static DateTime LastWriteTimeWithin(DirectoryInfo dir)
        {
            // Adding dir's own time keeps Max from throwing on an empty folder.
            return dir.GetFileSystemInfos("*", SearchOption.AllDirectories).Select(p => p.LastWriteTime).Concat(new[] { dir.LastWriteTime }).Max();
        }

        /// <summary>
        /// Copies sPath itself, as a folder of the same name, into dPath and recurses into
        /// subfolders. Existing files are overwritten and nothing is deleted; CopyFolder("/in/a",
        /// "/bak") fills /bak/a.
        /// </summary>
        public static void CopyFolder(string sPath,string dPath)
        {
            DirectoryInfo dir = new DirectoryInfo(sPath);
            string fullPath = Path.Combine(dPath, dir.Name);
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(fullPath,file.Name),true);
            }
            DirectoryInfo[] subDirs = dir.GetDirectories();
            foreach (DirectoryInfo subDir in subDirs)
            {
                CopyFolder(subDir.FullName, fullPath);
            }
        }

        /// <summary>
        /// Copies the contents of sPath, not the folder itself, into dPath, with subfolders keeping
        /// their names. With isDeleteAfterCopy each item is deleted right after its own copy, so a
        /// failure midway leaves earlier items moved and later ones still in the source.
        /// </summary>
        public static void CopyChildrenFolderAndFiles(string sPath, string dPath,bool isDeleteAfterCopy)
        {
            if (!Directory.Exists(dPath))
            {
                Directory.CreateDirectory(dPath);
            }
            DirectoryInfo dir = new DirectoryInfo(sPath);
            FileInfo[] files = dir.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                files[i].CopyTo(Path.Combine(dPath, files[i].Name),true);
                if (isDeleteAfterCopy)
                {
                    files[i].Delete();
                }
            }
            DirectoryInfo[] subDirs = dir.GetDirectories();
            for (int i = 0; i < subDirs.Length; i++)
            {
                CopyFolder(subDirs[i].FullName, dPath);
                if (isDeleteAfterCopy)
                {
                    subDirs[i].Delete(true);
                }
            }
        }

        /// <summary>
        /// The same move, but to two destinations whose placeholders are resolved first.
        /// </summary>
        public static void CopyChildrenFolderAndFiles(string sPath, string backupPath, string targetPath, bool isDeleteAfterCopy)
        {
            backupPath = GetDirDateString(backupPath);
            targetPath = GetDirDateString(targetPath);
            if (!Directory.Exists(backupPath))
            {
                Directory.CreateDirectory(backupPath);
            }
            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }
            DirectoryInfo dir = new DirectoryInfo(sPath);
            FileInfo[] files = dir.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                // When sPath holds 2000 or more files at its top level, none of them is copied to
                // the backup folder; they still go to the target and, with the flag, are deleted.
                // Subfolders always go to both.
                if (files.Length < 2000)
                {
                    files[i].CopyTo(Path.Combine(backupPath, files[i].Name), true);
                }
                files[i].CopyTo(Path.Combine(targetPath, files[i].Name), true);
                if (isDeleteAfterCopy)
                {
                    files[i].Delete();
                }
            }
            DirectoryInfo[] subDirs = dir.GetDirectories();
            for (int i = 0; i < subDirs.Length; i++)
            {
                CopyFolder(subDirs[i].FullName, backupPath);
                CopyFolder(subDirs[i].FullName, targetPath);
                if (isDeleteAfterCopy)
                {
                    subDirs[i].Delete(true);
                }
            }
        }

        /// <summary>
        /// Numbers are not zero-padded: {M} in March becomes 3, and {D} on the 7th becomes 7.
        /// </summary>
        public static string GetDirDateString(string path)
        {
            return path.Replace("{Y}", DateTime.Now.Year.ToString())
                .Replace("{M}", DateTime.Now.Month.ToString())
                .Replace("{D}", DateTime.Now.Day.ToString());
        }

        /// <summary>
        /// Empties the folder but keeps the folder itself; a missing path does nothing.
        /// </summary>
        public static void DeleteChildrenFolderAndFiles(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo fileInfo in files)
            {
                fileInfo.Delete();
            }
            DirectoryInfo[] subDirs = dir.GetDirectories();
            foreach (DirectoryInfo subDir in subDirs)
            {
                subDir.Delete(true);
            }
        }
    }
}

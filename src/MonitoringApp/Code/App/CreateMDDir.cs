/*
 * Starts the monitoring described by Configuration.ConfigLst, moving new files from each monitored
 * folder into a backup folder and a target folder whose paths can carry the current date.
 * CreateMDDirForInit first prunes expired backups. Then, for each valid config, it either attaches
 * a FileSystemWatcher plus an hourly TaskTimer and runs one sweep at once (Immediate), or only
 * starts a TaskTimer that fires every CycleMinutes (Cycle). Watcher events go to
 * UploadFilesAndBackUp and timer ticks to StartTaskToBackup, both on worker threads, and the
 * shared lock obj keeps their copy and delete steps apart. A null configuration ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using MonitoringApp.Custom;
using System.IO;
using Timer = System.Timers.Timer;

namespace MonitoringApp.Code.App
{
    public class CreateMDDir
    {
        /// <summary>
        /// Serialises file moves between watcher callbacks and timer ticks. Monitor locks are
        /// re-entrant, so nested locks on it by the same thread do not block.
        /// </summary>
        public static object obj = new object();
        /// <summary>
        /// Assigned by the MainWindow constructor before CreateMDDirForInit runs.
        /// </summary>
        public static MainWindow mainWindow;
        /// <summary>
        /// Holds the watchers for the life of the program, so none is collected while it watches.
        /// </summary>
        private static List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        public static void CreateMDDirForInit()
        {
            var lst = Configuration.ConfigLst;
            if (lst != null)
            {
                MDDirManager.DeleteBackupExpiredDirs();

                foreach (var config in lst)
                {
                    // A config without a Path, or whose folder is missing, is logged and skipped;
                    // the other configs still start.
                    if (string.IsNullOrEmpty(config.Path))
                    {
                        LogManager.WriteErrorLog("Not Config \"MonitoringDirectory\" Element's Dir Path.");
                    }
                    else if (!Directory.Exists(config.Path))
                    {
                        LogManager.WriteErrorLog(string.Format("Directory '{0}' Not Exist.", config.Path));
                    }
                    else
                    {
                        switch (config.MDType)
                        {
                            case MonitoringDirectoryType.Immediate:
                                CreateImmediateDir(config);
                                // Besides the watcher, an hourly sweep picks up files the watcher
                                // missed. The sweep also runs once right away, before the window's
                                // event loop starts.
                                var tmr = new TaskTimer { Enabled = true, AutoReset = true, Interval = 60 * 60 * 1000, CurrentConfig = config};
                                tmr.Elapsed += taskTimer_Elapsed;
                                StartTaskToBackup(tmr);
                                break;
                            case MonitoringDirectoryType.Cycle:
                                // A Cycle folder gets no sweep at start, so the first move happens
                                // one interval later. For example, 15 minutes gives 15 * 60 * 1000
                                // = 900000 ms.
                                var taskTimer = new TaskTimer { Enabled = true, AutoReset = true, Interval = config.CycleMinutes * 60 * 1000, CurrentConfig = config };
                                taskTimer.Elapsed += taskTimer_Elapsed;
                                break;
                        }
                    }
                }
            }
            else
            {
                LogManager.WriteErrorLog("Load Configuration Fail,Is NUll.");
                // Application.Run has not started yet, so Quit would not end it: end the process here.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Moves everything currently in the folder: files and subfolders are copied to the dated
        /// backup and target folders, then deleted from the source. The trace line is written only
        /// after the move returns; if the move throws, the exception reaches the caller and no
        /// trace is written.
        /// </summary>
        private static void StartTaskToBackup(TaskTimer taskTimer)
        {
            lock (obj)
            {
                MDDirManager.CopyChildrenFolderAndFiles(taskTimer.CurrentConfig.Path, taskTimer.CurrentConfig.BackupPath, taskTimer.CurrentConfig.TargetPath, true);
            }
            LogManager.WriteTraceLog(string.Format("BackUp Has Compelete!Soure:{0},Target:{1},BackUp:{2}.", taskTimer.CurrentConfig.Path, taskTimer.CurrentConfig.TargetPath, taskTimer.CurrentConfig.BackupPath));
        }

        private static void taskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only a TaskTimer carries the config to sweep, so any other sender is logged and
            // ignored.
            TaskTimer taskTimer = sender as TaskTimer;
            if (taskTimer == null)
            {
                LogManager.WriteErrorLog("TaskTimer is NULL.");
                return;
            }
            // A failed sweep is logged here, and the timer keeps firing on later ticks.
            try
            {
                StartTaskToBackup(taskTimer);
            }
            catch (System.Exception ex)
            {
                LogManager.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Watches the config's folder for created and changed entries that match Filter. The
        /// watcher is held in watchers, and its events arrive on worker threads.
        /// </summary>
        static void CreateImmediateDir(MyConfig myConfig)
        {
            FileSystemWatcher watcher = new FileSystemWatcher();
            watchers.Add(watcher);
            watcher.Path = myConfig.Path;
            watcher.EnableRaisingEvents = true;
            watcher.IncludeSubdirectories = myConfig.IncludeSubdirectories;
            watcher.Filter = myConfig.Filter;
            watcher.Created += watcher_Created;
            watcher.Changed += watcher_Changed;
        }

        static void watcher_Deleted(object sender, FileSystemEventArgs e)
        {

        }

        static void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            UploadFilesAndBackUp(e);
        }

        static void watcher_Created(object sender, FileSystemEventArgs e)
        {
            UploadFilesAndBackUp(e);
        }

        /// <summary>
        /// Handles one watcher event. It finds the config that owns the path and waits for a file
        /// to stop growing. Then it copies the file to the dated backup and target folders and
        /// deletes the source; for a folder, it moves the contents into same-named dated folders
        /// instead. A file usually raises both Created and Changed, and the call that arrives after
        /// the move finds the path gone and does nothing.
        /// </summary>
        static void UploadFilesAndBackUp(FileSystemEventArgs e)
        {
            try
            {
                if (Configuration.ConfigLst == null)
                {
                    return;
                }
                // The first config whose Path holds the event's path wins ("/data" does not match
                // "/data2/x"); list order decides overlaps.
                var currentConfig = Configuration.ConfigLst.FirstOrDefault(p => e.FullPath.StartsWith(p.Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar));
                if (currentConfig == null)
                {
                    LogManager.WriteErrorLog("Can't find MDDir's Path in ConfigLst.myConfig is NULL.");
                    return;
                }

                //获取createTarget目录名
                var backupPath = MDDirManager.GetDirDateString(currentConfig.BackupPath);
                // Placeholders are resolved when the event arrives, so files that come after
                // midnight go into the next day's folders.
                var targetPath = MDDirManager.GetDirDateString(currentConfig.TargetPath);

                // The event can come while a file is still being written: wait until its length
                // holds for a second, so that it is copied and removed only when complete.
                long length = -1;
                // For example, a file seen at 10 KB, then 20 KB a second later, then 20 KB again
                // ends the loop after about two seconds. If the file disappears meanwhile, the
                // loop ends and neither branch below runs.
                while (File.Exists(e.FullPath) && new FileInfo(e.FullPath).Length != length)
                {
                    length = new FileInfo(e.FullPath).Length;
                    Thread.Sleep(1000);
                }

                //判断路径类型
                if (File.Exists(e.FullPath))
                {
                    try
                    {
                        //完整路径类型的文件
                        if (!Directory.Exists(backupPath))
                        {
                            Directory.CreateDirectory(backupPath);
                        }
                        if (!Directory.Exists(targetPath))
                        {
                            Directory.CreateDirectory(targetPath);
                        }
                        //文件在当前类型的备份目录下的完整路径

                        var backupFilePath = Path.Combine(backupPath, e.Name);
                        // e.Name is relative to the watched folder, so with subdirectories it can
                        // contain a folder part, which is made under the dated folders.
                        var targetFilePath = Path.Combine(targetPath, e.Name);
                        // Needed when e.Name has a folder part. For a plain name it targets the
                        // dated folder, which already exists, and changes nothing.
                        Directory.CreateDirectory(Path.GetDirectoryName(backupFilePath));
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath));
                        //复制文件到备份目录
                        lock (obj)
                        {
                            // The source is deleted only after both copies succeed. If either copy
                            // throws, the file stays in place and the error is logged.
                            File.Copy(e.FullPath, backupFilePath, true);
                        }
                        //复制文件到目标目录
                        lock (obj)
                        {
                            File.Copy(e.FullPath, targetFilePath, true);
                        }
                        lock (obj)
                        {
                            File.Delete(e.FullPath);
                        }

                        LogManager.WriteTraceLog(string.Format("Has Backup And Copy!SourcePath:{0},BackupPath:{1},TargetPath:{2}", e.FullPath, backupFilePath, targetFilePath));
                    }
                    catch (System.Exception ex)
                    {
                        LogManager.WriteErrorLog(ex);
                    }
                }

                if (Directory.Exists(e.FullPath))
                {
                    // The inner lock on the same object is taken by the same thread, so it does
                    // not wait.
                    lock (obj)
                    {
                        try
                        {
                            //文件夹类型的文件夹
                            lock (obj)
                            {
                                // Moves the folder's contents into folders named after it under
                                // the dated backup and target folders. The emptied source folder
                                // itself stays in the watched folder.
                                MDDirManager.CopyChildrenFolderAndFiles(e.FullPath, Path.Combine(backupPath, e.Name),Path.Combine(targetPath, e.Name), true);
                            }
                            LogManager.WriteTraceLog(string.Format("Has Backup And Copy!SourcePath:{0},BackupPath:{1},TargetPath:{2}", e.FullPath, backupPath, targetPath));
                        }
                        catch (System.Exception ex)
                        {
                            LogManager.WriteErrorLog(ex);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogManager.WriteErrorLog(ex);
            }
        }
    }
}

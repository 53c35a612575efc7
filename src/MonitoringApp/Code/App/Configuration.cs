/*
 * Reads Configuration.txt from the working directory and turns it into a list of MyConfig, one per
 * monitored folder. Each line names one setting and gives a comma-separated list of values, and
 * the value at position i goes to the i-th folder, so the file is read column by column. ConfigLst
 * loads the list the first time it is read and caches it. LoadFromInitParams sets isLoadFirst
 * before doing anything else, so a read of ConfigLst during loading, or any read after a load that
 * left the list null, returns null instead of loading again. SetConfig applies one line's values
 * to the shared list.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using MonitoringApp.Custom;

namespace MonitoringApp.Code.App
{
    public class Configuration
    {
        private static List<MyConfig> configLst;
        /// <summary>
        /// The getter catches load errors and logs them, so callers only ever see a list or null. A
        /// missing file gives null on this read and on every later read.
        /// </summary>
        public static List<MyConfig> ConfigLst
        {
            get
            {
                if (configLst == null)
                {
                    try
                    {
                        return isLoadFirst ? null : LoadFromInitParams();
                    }
                    catch (Exception e)
                    {
                        LogManager.WriteErrorLog(e);
                        return null;
                    }
                }
                return configLst;
            }
            set
            {
                // A list assigned here before the first read is returned as is, and the file is
                // then never read.
                configLst = value;
            }
        }

        /// <summary>
        /// Set by the first load attempt and never cleared, so the file is read at most once per
        /// process.
        /// </summary>
        private static bool isLoadFirst = false;
        private static List<MyConfig> LoadFromInitParams()
        {
            isLoadFirst = true;
            var configPath = Path.Combine(Directory.GetCurrentDirectory(), "Configuration.txt");
            if (File.Exists(configPath))
            {
                // Reading ConfigLst here goes back through the getter. Because isLoadFirst is
                // already set, the getter returns null, so a new empty list is created and stored.
                if (ConfigLst == null)
                {
                    ConfigLst = new List<MyConfig>();
                }
                else
                {
                    return ConfigLst;
                }

                using (StreamReader sr = new StreamReader(configPath))
                {
                    int lineIndex = 1;
                    // Peek returns -1 at end of file, which ends the loop.
                    while (sr.Peek() > 0)
                    {
                        string line = sr.ReadLine().Trim();
                        if (line.Length == 0)
                        {
                            continue;
                        }
                        // Only the presence of the brackets is checked, not where they stand in
                        // the line.
                        if (!line.Contains("[")
                            || !line.Contains("]"))
                        {
                            // A skipped line also leaves lineIndex unchanged, so later error
                            // messages refer to counted lines, not file lines.
                            LogManager.WriteErrorLog(string.Format("Config Error:'[' OR ']' Not Exist.At Line {0}.", lineIndex));
                            continue;
                        }
                        if (!line.Contains(":"))
                        {
                            LogManager.WriteErrorLog(string.Format("Config Error:':' Not Exist.At Line {0}.", lineIndex));
                            continue;
                        }
                        // Only nameArray[0], the text before the first colon, is used, as the
                        // setting name.
                        string[] nameArray = line.Split(':');
                        // The value part keeps any later colons. Example: Path:['/in1','/in2']
                        // leaves ['/in1','/in2'] after the slice and /in1','/in2 after the three
                        // trims. Splitting on commas gives /in1' and '/in2, and SetConfig strips
                        // those quotes. A value can therefore never contain a comma.
                        line = line.Substring(line.IndexOf(':') + 1).Trim(']').Trim('[').Trim('\'');
                        string[] configArry = line.Split(',');
                        // The first line that fills the list creates one MyConfig per value; every
                        // later line must have no more values than that, since it indexes into the list.
                        SetConfig(nameArray, configLst, configArry,configLst.Count==0);
                        // Counted once SetConfig returns, whether or not the line's name or values
                        // were valid.
                        ++lineIndex;
                    }
                }
                return ConfigLst;
            }
            else
            {
                LogManager.WriteErrorLog(string.Format("can't find config file.Path:{0}.", configPath));
                return null;
            }
        }

        /// <summary>
        /// Parses the setting name case-insensitively into MonitoringConfigurations and applies
        /// each value by its position. With isLineOne it appends a new MyConfig per value;
        /// otherwise it sets the property on lst[i]. Any exception ends the line and is logged: an
        /// unknown name, a value that is not a boolean or integer, or more values than folders.
        /// Values applied before the failure stay. If the first line fails before adding anything,
        /// the next valid line becomes the one that creates the entries.
        /// </summary>
        private static void SetConfig(string[] name, List<MyConfig> lst,string[] strConfigs,bool isLineOne)
        {
            try
            {
                var confEnum = (MonitoringConfigurations)Enum.Parse(typeof(MonitoringConfigurations), name[0], true);
                for (int i = 0; i < strConfigs.Length; i++)
                {
                    string val = strConfigs[i].Trim('\'');
                    switch (confEnum)
                    {
                        case MonitoringConfigurations.MonitoringDirectoryType:
                            MonitoringDirectoryType type;
                            // Unrecognised or empty type text falls back to Immediate.
                            switch (val.ToLower())
                            {
                                case "immediate":
                                    type = MonitoringDirectoryType.Immediate;
                                    break;
                                case "cycle":
                                    type = MonitoringDirectoryType.Cycle;
                                    break;
                                default:
                                    type = MonitoringDirectoryType.Immediate;
                                    break;
                            }
                            // On the first line each setting creates entries whose other
                            // properties keep their defaults (null strings, false, 0) until later
                            // lines fill them.
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                conf.MDType = type;
                                lst.Add(conf);
                            }
                            else
                                lst[i].MDType = type;
                            break;
                        case MonitoringConfigurations.Path:
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                conf.Path = val;
                                lst.Add(conf);
                            }
                            else
                                lst[i].Path = val;
                            break;
                        case MonitoringConfigurations.IncludeSubdirectories:
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                conf.IncludeSubdirectories =Convert.ToBoolean( val);
                                lst.Add(conf);
                            }
                            else
                                lst[i].IncludeSubdirectories = Convert.ToBoolean(val);
                            break;
                        case MonitoringConfigurations.Filter:
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                conf.Filter = val;
                                lst.Add(conf);
                            }
                            else
                                lst[i].Filter = val;
                            break;
                        case MonitoringConfigurations.BackupPath:
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                conf.BackupPath = val;
                                lst.Add(conf);
                            }
                            else
                                lst[i].BackupPath = val;
                            break;
                        case MonitoringConfigurations.TargetPath:
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                conf.TargetPath = val;
                                lst.Add(conf);
                            }
                            else
                                lst[i].TargetPath = val;
                            break;
                        case MonitoringConfigurations.BackupExpired:
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                // An empty value means 30 days. BackupExpired:['','7'] trims down
                                // to ','7, which splits into ' and '7, giving 30 for the first
                                // folder and 7 for the second. If there is no BackupExpired line
                                // at all, the value stays 0.
                                conf.BackupExpired =Convert.ToInt32(val.Length == 0 ? "30" : val);
                                lst.Add(conf);
                            }
                            else
                                lst[i].BackupExpired = Convert.ToInt32(val.Length == 0 ? "30" : val);
                            break;
                        case MonitoringConfigurations.CycleMinutes:
                            if (isLineOne)
                            {
                                var conf = new MyConfig();
                                // An empty value means 60 minutes. If there is no CycleMinutes
                                // line at all, the value stays 0.
                                conf.CycleMinutes = Convert.ToInt32(val.Length == 0 ? "60" : val); lst.Add(conf);
                            }
                            else
                                lst[i].CycleMinutes = Convert.ToInt32(val.Length == 0 ? "60" : val);
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                LogManager.WriteErrorLog(e);
            }
        }
    }
}

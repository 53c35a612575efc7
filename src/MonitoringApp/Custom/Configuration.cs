/*
 * Setting names and the per-folder settings record. The name in a config line is matched
 * case-insensitively against MonitoringConfigurations, and each MyConfig collects the values found
 * at one position across all lines.
 */
namespace MonitoringApp.Custom
{
    public enum MonitoringConfigurations
    {
        MonitoringDirectoryType,
        Path,
        IncludeSubdirectories,
        Filter,
        BackupPath,
        BackupExpired,
        CycleMinutes,
        TargetPath,
    }

    public enum MonitoringDirectoryType
    {
        Immediate,
        Cycle
    }

    public class MyConfig
    {
        public string Path { get; set; }
        public string TargetPath { get; set; }
        public MonitoringDirectoryType MDType { get; set; }
        public bool IncludeSubdirectories { get; set; }
        public string Filter { get; set; }
        public string BackupPath { get; set; }
        public int BackupExpired { get; set; }
        public int CycleMinutes { get; set; }
    }
}

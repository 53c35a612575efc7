using System.Timers;
using MonitoringApp.Custom;

namespace MonitoringApp.Code.App
{
    /// <summary>
    /// 扩展定时器
    /// </summary>
    public class TaskTimer : Timer
    {
        /// <summary>
        /// 需要备份的目录配置
        /// </summary>
        public MyConfig CurrentConfig { get; set; }
    }
}

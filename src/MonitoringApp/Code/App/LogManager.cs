/*
 * Writes log messages to text files under a Data/log folder in the working directory and echoes
 * them to the console. Every file write goes through WriteLog(string, string), which builds the
 * file name from LogPath, LogFielPrefix and the log kind and appends a timestamped block. It holds
 * obj throughout, so writes from watcher and timer threads do not interleave. Any failure while
 * writing is swallowed, so logging never throws into its callers. Trace messages go only to the
 * console.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace MonitoringApp.Code.App
{
    /// <summary>
    /// 日志文件
    /// </summary>
    public enum LogFile
    {
        /// <summary>
        /// 跟踪日志
        /// </summary>
        Trace,
        /// <summary>
        /// 预警日志
        /// </summary>
        Warning,
        /// <summary>
        /// 异常日志
        /// </summary>
        Error,
        /// <summary>
        /// SQL日志
        /// </summary>
        SQL,
        /// <summary>
        /// 系统日志
        /// </summary>
        System,
    }

    public class LogManager
    {
        /// <summary>
        /// Guards both folder creation and file appends. It is a separate lock from the one
        /// CreateMDDir uses for file moves.
        /// </summary>
        public static object obj = new object();

        #region 静态日志写入类，以后不需要日志记录时，不用去掉所有代码，只需要把整个类的方法置空
        /// <summary>
        /// 日志路径 - 日志保存路径
        /// </summary>
        private static string _logPath = string.Empty;
        /// <summary>
        /// With no path set, the path is rebuilt on every call, so logs move to a new folder when
        /// the month or day changes. The day is not zero-padded, so the 5th gives folder 5. A value
        /// set through the setter is returned as is and needs its own trailing separator, because
        /// the file name is appended straight after it.
        /// </summary>
        public static string LogPath
        {
            get
            {
                // WriteLog already holds obj when it reads this property, and the same thread
                // re-entering the lock does not block.
                lock (obj)
                {
                    //保存的路径为：/Data/log/yyyy-MM/dd/
                    if (_logPath == string.Empty)
                    {
                        string path = string.Format("{0}/log/{1}/{2}", Path.Combine(Directory.GetCurrentDirectory(), "Data"), DateTime.Now.ToString("yyyy-MM"), DateTime.Now.Day);
                        //如果日志路径不存在，建立文件夹
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        return string.Format("{0}/", path);
                    }
                    else
                    {
                        return _logPath;
                    }
                }
            }
            set
            {
                _logPath = value;
            }

        }

        /// <summary>
        /// 日志文件名前缀 - 错误日志文件为 Error.log，SQL日志为 SQL.Log，以后其他类型的日志自行添加
        /// </summary>
        private static string _logFielPrefix = string.Empty;
        /// <summary>
        /// 日志文件名前缀 - 错误日志文件为 Error.log，SQL日志为 SQL.Log，以后其他类型的日志自行添加
        /// </summary>
        public static string LogFielPrefix
        {
            get { return _logFielPrefix; }
            set { _logFielPrefix = value; }
        }
        #endregion

        #region 静态写入文件类，把一个字符串写入到日志文件中去，并换行
        /// <summary>
        /// With no path or prefix set, an error message lands in Data/log/yyyy-MM/d/Error.Log under
        /// the working directory. Each entry is a line of equals signs around the current time,
        /// then the message, which is also printed to the console.
        /// </summary>
        public static void WriteLog(string logFile, string msg)
        {
            try
            {
                lock (obj)
                {
                    StringBuilder path = new StringBuilder();
                    path.Append(LogPath).Append(LogFielPrefix).Append(logFile).Append(".Log");

                    // AppendText creates the file if it does not exist yet.
                    using (StreamWriter tw = File.AppendText(path.ToString()))
                    {
                        tw.WriteLine("===============================" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "===============================");
                        tw.WriteLine(msg);
                        tw.Flush();
                        tw.Close();

                        Console.WriteLine(msg);
                    }
                }
            }
            catch
            {
                //吞掉异常
            }
        }
        #endregion

        #region 写入常规的枚举日志...
        /// <summary>
        /// 写入不同类型日志
        /// </summary>
        /// <param name="logFile">LogFile.Trace跟踪日志，LogFile.Warning预警日志，LogFile.SQL为SQL日志文件，LogFile.Error为异常日志</param>
        /// <param name="msg">需要写入的消息</param>
        public static void WriteLog(LogFile logFile, string msg)
        {
            // The enum name becomes the file name, so LogFile.Warning writes to Warning.Log.
            WriteLog(logFile.ToString(), msg);
        }

        /// <summary>
        /// 写入跟踪日志（仅输出到控制台）
        /// </summary>
        /// <param name="msg">需要写入的消息</param>
        public static void WriteTraceLog(string msg)
        {
            Console.WriteLine(msg);
        }

        /// <summary>
        /// 写入异常日志
        /// </summary>
        /// <param name="msg">需要写入的消息</param>
        public static void WriteErrorLog(string msg)
        {
            WriteLog(LogFile.Error, msg);
        }

        /// <summary>
        /// 写入异常日志
        /// </summary>
        /// <param name="ex">异常对象Exception</param>
        public static void WriteErrorLog(Exception ex)
        {
            // Collects the message, throwing method, stack trace, source and every Data entry into
            // one block. Only one level of inner exception is added, and only when its message
            // differs from the outer one.
            StringBuilder str = new StringBuilder();
            str.Append("[Message]").Append(ex.Message);
            str.Append("\r\n[TargetSite]").Append(ex.TargetSite);
            str.Append("\r\n[StackTrace]").Append(ex.StackTrace);
            str.Append("\r\n[Source]").Append(ex.Source);
            foreach (object key in ex.Data.Keys)
            {
                str.Append("\r\n[").Append(key).Append("]").Append(ex.Data[key]);
            }

            // 增加内部异常的详细信息
            if (ex.InnerException != null)
                if (ex.InnerException.Message != ex.Message)
                {
                    str.AppendLine("____________________________________________________________________________________");
                    str.Append("[Message]").Append(ex.InnerException.Message);
                    str.Append("\r\n[TargetSite]").Append(ex.InnerException.TargetSite);
                    str.Append("\r\n[StackTrace]").Append(ex.InnerException.StackTrace);
                    str.Append("\r\n[Source]").Append(ex.InnerException.Source);
                    str.AppendLine("____________________________________________________________________________________");
                }

            WriteLog(LogFile.Error, str.ToString());
        }

        /// <summary>
        /// 写入预警日志
        /// </summary>
        /// <param name="msg">需要写入的消息</param>
        public static void WriteWarningLog(string msg)
        {
            WriteLog(LogFile.Warning, msg);
        }

        #endregion
    }
}

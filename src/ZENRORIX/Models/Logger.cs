/*
 * Keeps pending log entries in a shared list guarded by one lock: the three Log methods append
 * time-stamped entries, capping the list at 1000, and GetLogs hands the whole list over and starts
 * an empty one.
 */
using System;
using System.Collections.Generic;
using ZENRORIX.Enums;

namespace ZENRORIX.Models
{
    public class LogModel
    {
        public DateTime Time { get; set; }
        public LoggerLevelEnum Level { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// 程序日志: 记录待取的日志, LogViewModel 定时取走
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// With 1000 pending entries, adding one more drops the oldest, so at most 1000 wait.
        /// </summary>
        private const int m_max = 1000;
        private static readonly object m_lock = new object();
        private static List<LogModel> m_logs = new List<LogModel>();

        public static List<LogModel> LogModels
        {
            // Returns the live list, not a copy; the lock covers only reading the reference.
            get { lock (m_lock) { return m_logs; } }
        }

        public static void LogInfo(string message) { Log(LoggerLevelEnum.Info, message); }
        public static void LogWarn(string message) { Log(LoggerLevelEnum.Warnning, message); }
        public static void LogError(string message) { Log(LoggerLevelEnum.Error, message); }

        private static void Log(LoggerLevelEnum level, string message)
        {
            lock (m_lock)
            {
                // A null message is stored as an empty string.
                m_logs.Add(new LogModel { Time = DateTime.Now, Level = level, Message = message ?? "" });
                if (m_logs.Count > m_max)
                    m_logs.RemoveAt(0);
            }
        }

        /// <summary>
        /// 取走待取的日志
        /// </summary>
        public static List<LogModel> GetLogs()
        {
            lock (m_lock)
            {
                var logs = m_logs;
                m_logs = new List<LogModel>();
                return logs;
            }
        }
    }
}

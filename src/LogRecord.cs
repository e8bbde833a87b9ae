using System;
using System.Diagnostics;
using System.Reflection;

namespace App
{
    /// <summary>
    /// Log levels; their values come from the hidden constant table, so none is named here.
    /// </summary>
    public enum LogLevel
    {
    }

    /// <summary>
    /// One log line: the time, the level, the calling method and the message.
    /// </summary>
    public class LogRecord
    {
        private readonly DateTime time = DateTime.Now;
        private readonly LogLevel level;
        private readonly StackFrame frame;
        private readonly string message;

        public LogRecord(LogLevel level, StackFrame frame, string message)
        {
            this.level = level;
            this.frame = frame;
            this.message = message;
        }

        public override string ToString()
        {
            MethodBase method = frame.GetMethod();
            return string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}.{3} {4}", time, level, method.DeclaringType.Name, method.Name, message);
        }
    }
}

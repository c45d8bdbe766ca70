using System;
using System.Globalization;
using System.IO;
using System.Text;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Common
{
    /// <summary>
    /// The log of the library. A line is written when its level is in <see cref="LogerLevel"/>
    /// (setting LOG_LEVEL: level names joined with ',' or '|', or "All"; by default Info, Warn and
    /// Error), to the day's file "yyyyMMdd.log" in BaseConfig.LogPath (setting LOG_FILE=0 turns
    /// the file off) and to the standard error stream when the setting LOG_CONSOLE is on. A line
    /// reads "time [level] thread message". Writing never throws: a log that can't be written is
    /// dropped.
    /// </summary>
    public static class Loger
    {
        private static readonly object syncRoot = new object();
        private static LogerLevel logerLevel = ReadLevelSetting();
        private static readonly bool toFile = AppSettings.GetFlag("LOG_FILE", true);
        private static readonly bool toConsole = AppSettings.GetFlag("LOG_CONSOLE", false);

        /// <summary>The levels that are written (flags).</summary>
        public static LogerLevel LogerLevel
        {
            get { return logerLevel; }
            set { logerLevel = value; }
        }

        private static LogerLevel ReadLevelSetting()
        {
            LogerLevel fallback = LogerLevel.Info | LogerLevel.Warn | LogerLevel.Error;
            string value = AppSettings.Get("LOG_LEVEL", null);
            if (value == null)
                return fallback;
            LogerLevel result = 0;
            foreach (string name in value.Split(new char[] { ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                LogerLevel level;
                if (!Enum.TryParse(name, true, out level))
                    return fallback;
                result |= level;
            }
            return result;
        }

        /// <summary>The flag of <see cref="LogerLevel"/> a LogLevel is filtered by.</summary>
        private static LogerLevel ToLogerLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Trace:
                    return LogerLevel.Trace;
                case LogLevel.Debug:
                    return LogerLevel.Debug;
                case LogLevel.Info:
                    return LogerLevel.Info;
                case LogLevel.Warning:
                    return LogerLevel.Warn;
                default:
                    return LogerLevel.Error;
            }
        }

        /// <summary>Whether lines of this level are written.</summary>
        public static bool Contain(LogLevel level)
        {
            return Contain(ToLogerLevel(level));
        }

        private static bool Contain(LogerLevel level)
        {
            return (logerLevel & level) == level;
        }

        private static void Log(LogerLevel level, string message)
        {
            if (!Contain(level))
                return;
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}",
                DateTime.Now, level, System.Threading.Thread.CurrentThread.ManagedThreadId, message);
            lock (syncRoot)
            {
                if (toConsole)
                {
                    try
                    {
                        Console.Error.WriteLine(line);
                    }
                    catch (IOException)
                    {
                    }
                }
                if (toFile)
                {
                    try
                    {
                        string folder = BaseConfig.LogPath;
                        Directory.CreateDirectory(folder);
                        string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
                        File.AppendAllText(file, line + Environment.NewLine, new UTF8Encoding(false));
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

        private static string Describe(Exception ex, bool withStackTrace)
        {
            if (ex == null)
                return string.Empty;
            return withStackTrace ? ex.ToString() : ex.GetType().Name + ": " + ex.Message;
        }

        private static string Join(string message, object[] values)
        {
            if (values == null || values.Length == 0)
                return message;
            StringBuilder sb = new StringBuilder(message);
            foreach (object value in values)
                sb.Append(' ').Append(value);
            return sb.ToString();
        }

        /// <summary>Writes a line at Info level.</summary>
        public static void WriteLine(string message)
        {
            Log(LogerLevel.Info, message);
        }

        public static void WriteLine(string message, LogLevel level)
        {
            Log(ToLogerLevel(level), message);
        }

        public static void WriteLine(string message, LogerLevel level)
        {
            Log(level, message);
        }

        /// <summary>Writes the message and the exception with its stack trace, at Error level.</summary>
        public static void WriteLine(string message, Exception ex)
        {
            Log(LogerLevel.Error, message + " " + Describe(ex, true));
        }

        /// <summary>
        /// Writes the message and the exception at Error level, with the stack trace when
        /// <paramref name="withStackTrace"/> is set.
        /// </summary>
        public static void WriteLine(Exception ex, bool withStackTrace, string message)
        {
            Log(LogerLevel.Error, message + " " + Describe(ex, withStackTrace));
        }

        public static void Write(string message, LogLevel level)
        {
            Log(ToLogerLevel(level), message);
        }

        /// <summary>Writes the exception with its stack trace, at Error level.</summary>
        public static void Write(Exception ex)
        {
            Log(LogerLevel.Error, Describe(ex, true));
        }

        /// <summary>Writes the message and the exception with its stack trace, at Error level.</summary>
        public static void Write(string message, Exception ex)
        {
            Log(LogerLevel.Error, message + " " + Describe(ex, true));
        }

        /// <summary>Writes string.Format(format, args) at the level; nothing is formatted when the level is off.</summary>
        public static void WriteFormat(LogLevel level, string format, params object[] args)
        {
            LogerLevel l = ToLogerLevel(level);
            if (Contain(l))
                Log(l, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static void Trace(string message)
        {
            Log(LogerLevel.Trace, message);
        }

        /// <summary>Writes the message followed by the values, at Info level.</summary>
        public static void Info(string message, params object[] values)
        {
            if (Contain(LogerLevel.Info))
                Log(LogerLevel.Info, Join(message, values));
        }

        /// <summary>Writes the message followed by the values, at Warn level.</summary>
        public static void Warn(string message, params object[] values)
        {
            if (Contain(LogerLevel.Warn))
                Log(LogerLevel.Warn, Join(message, values));
        }

        public static void Error(string message)
        {
            Log(LogerLevel.Error, message);
        }

        public static void Error(Exception ex)
        {
            Log(LogerLevel.Error, Describe(ex, true));
        }

        public static void Error(string message, Exception ex)
        {
            Log(LogerLevel.Error, message + " " + Describe(ex, true));
        }
    }
}

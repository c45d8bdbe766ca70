namespace ZALRELIN.Common
{
    /// <summary>
    /// Level of a log line. The names the callers use for the same level share its value; from the
    /// least to the most severe: Trace, Debug, Info, Warning, Error (see Loger.Contain).
    /// </summary>
    public enum LogLevel
    {
        Trace = 0,
        Verbose = Trace,
        Debug = 1,
        DEBUG = Debug,
        Data = Debug,
        Loading = Debug,
        Info = 2,
        Normal = Info,
        Notice = Info,
        STATUS = Info,
        LOG_LEV_INFO = Info,
        Warning = 3,
        LOG_LEV_WARN = Warning,
        Error = 4,
        error = Error,
        LOG_LEV_ERROR = Error,
    }
}

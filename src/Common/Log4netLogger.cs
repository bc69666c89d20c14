using System;
using log4net;

namespace Ixtelin.Daltevia.Common
{
    /// <summary>
    /// ILogger on log4net, one logger per declaring type. Output follows the host's log4net
    /// configuration.
    /// </summary>
    public class Log4netLogger : ILogger
    {
        private readonly ILog log;

        public Log4netLogger(Type type)
        {
            log = LogManager.GetLogger(type);
        }

        public void Debug(string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        public void Debug(Exception ex, string message)
        {
            log.Debug(message, ex);
        }

        public void Error(string format, params object[] args)
        {
            log.ErrorFormat(format, args);
        }
    }
}

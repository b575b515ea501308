using System;
using log4net;

namespace com.zalsalio.kabala.commons
{
    /// <summary>
    /// Log helper on log4net: the message and the extra values are written on one line.
    /// </summary>
    public class KLogs
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(KLogs));

        public static void info(String message, params Object[] args)
        {
            log.Info(join(message, args));
        }

        public static void error(Exception e, params Object[] args)
        {
            log.Error(join(e.Message, args), e);
        }

        private static String join(String message, Object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }
            return message + " " + String.Join(" ", args);
        }
    }
}

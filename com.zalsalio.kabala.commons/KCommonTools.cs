using System;

namespace com.zalsalio.kabala.commons
{
    public class KCommonTools
    {
        /// <summary>
        /// The folder that holds the program, without a trailing separator.
        /// </summary>
        public static String getExeParentPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        }

        public static void exit()
        {
            Environment.Exit(0);
        }
    }
}

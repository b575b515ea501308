using System;
using System.Text;

namespace com.zalsalio.kabala.commons
{
    public class KCodeTools
    {
        /// <summary>
        /// Base64 text to the UTF-8 string it encodes.
        /// </summary>
        public static String DecodeBase64(String text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}

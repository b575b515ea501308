/*
 * Holds one space's settings as plain string properties, with a ToString for display.
 */
using Newtonsoft.Json;



namespace com.zalsalio.kabala
{
    public class Space
    {
        /**
         * 空间ID
         * */
        public string spaceid { get; set; }
        /**
         * 空间名称
         * */
        public string spacename { get; set; }
        /**
         * Api调用入口
         * */
        public string spaceapi { get; set; }
        /**
         * 空间路径
         * */
        public string spaceroot { get; set; }
        /**
         * 授予的AppId,全局调用时代表Spaceid.
         */
        public string appid { get; set; }

        public string registerdriver { get; set; }//接驳驱动 provider,hdfs,nativefs

        /// <summary>
        /// Builds brace-wrapped key:value text with values unquoted and unescaped, so the output is
        /// not JSON.
        /// </summary>
        public override string ToString() {
            return "{spaceid:" + spaceid
                + ",spacename:" + spacename
                + ",spaceapi:" + spaceapi
                + ";spaceroot" + spaceroot
                +";appid:" + appid+"}";
        }
    }
}

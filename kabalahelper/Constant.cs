/*
 * Groups process-wide static fields in one place: fixed strings such as the protocol prefix and
 * callback path, values that start empty, zero or null until assigned, two status flags and a task
 * error list.
 */
using System.Collections.Generic;
using kabala.sdk.bean;
namespace kabalahelper
{
    public class Constant
    {
        /// <summary>
        /// All members are static, so an instance carries no state of its own.
        /// </summary>
        public Constant()
        {
        }
        public static string protocol = "kabala://op/";
        /// <summary>
        /// Milliseconds in one second, for Thread.Sleep.
        /// </summary>
        public const int SLEEP_TIME_SECOND = 1000;
        public static string ModifyFilename = "";
        public static int Timeout = 0;
        public static string SpacePath = "";
        public static string modifyToken = "";
        public static KabalaHelper helper = null;
        public static string callbackuri = "/zalsalio/api/web/api/kabalahelper";
        public static string Md5 = "";
        /// <summary>
        /// 是否正在上传中
        /// </summary>
        public static bool isUploading = false;
        /// <summary>
        /// 是否正在释放文件
        /// </summary>
        public static bool isReleased = false;
        /// <summary>
        /// 任务错误列表
        /// </summary>
        public static List<string[]> errorInfo = new List<string[]>();
        public static string title = "";
        public static string message = "";
    }
}

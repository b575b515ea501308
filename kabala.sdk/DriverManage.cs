using System;
using System.Collections.Generic;


namespace kabala.sdk
{
    /// <summary>
    /// 登陆包装类
    /// </summary>
    public class DriverManage
    {
        /// <summary>
        /// 默认登陆方式 （目前仅提供密码登陆）
        /// </summary>
        /// <param name="serverBase">服务器地址</param>
        /// <param name="userid">用户</param>
        /// <param name="passwd">密码</param>
        /// <param name="macs">MAC信息</param>
        /// <returns></returns>
        public static string login(string serverBase, string userid, string passwd, string[] macs)
        {
            // The first attempt always goes to /klogin; its raw response is returned unchanged
            // unless it gives no usable data or asks for a redirect.
            string result = com.zalsalio.kabala.KabalaDriver.loginbyurl(serverBase + "/klogin", userid, passwd, macs);
            Dictionary<string, object> resultMap = ResponseJSON.Json2Map(result);
            // An empty or missing response from /klogin falls back to the older
            // /web/open/loginpasswd endpoint.
            if (resultMap == null)
            {
                return com.zalsalio.kabala.KabalaDriver.loginbyurl(serverBase + "/web/open/loginpasswd", userid, passwd, macs);
            }

            // A response without a "data" object, such as an error reply, falls back too.
            Dictionary<string, object> dataMap = resultMap.ContainsKey("data") ? ResponseJSON.Json2Map(Convert.ToString(resultMap["data"])) : null;
            if (dataMap == null)
            {
                return com.zalsalio.kabala.KabalaDriver.loginbyurl(serverBase + "/web/open/loginpasswd", userid, passwd, macs);
            }

            // A redirect value is followed once, with the same credentials; the redirected
            // response is returned without further checks.
            if (dataMap.ContainsKey("redirect"))
            {
                string redirect = dataMap["redirect"].ToString();
                // A relative redirect such as "/auth/x" becomes serverBase + "/auth/x"; absolute
                // http or https URLs are used as given.
                if (!(redirect.StartsWith("http://") || redirect.StartsWith("https://")))
                {
                    redirect = serverBase + redirect;
                }
                return com.zalsalio.kabala.KabalaDriver.loginbyurl(redirect, userid, passwd, macs);
            }

            return result;
        }

        /// <summary>
        /// 密码登陆
        /// </summary>
        /// <param name="serverBase">服务器地址</param>
        /// <param name="userid">用户</param>
        /// <param name="passwd">密码</param>
        /// <param name="macs">MAC信息</param>
        /// <returns></returns>
        public static string loginbypasswd(string serverBase, string userid, string passwd, string[] macs)
        {
            // Kept as an alias of login, so both names follow the same fallback and redirect
            // rules.
            return login(serverBase, userid, passwd, macs);
        }
    }
}

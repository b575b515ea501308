using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace com.zalsalio.kabala
{
	public class KabalaDriver
	{

        /// <summary>
        /// KabalaESS Desktop Client Account Authentication Interface
        /// This interface is not publicly available and is invoked by login server
        /// The login server can custom the accesskey access to android/ios/web and other applications through the login credentials
        /// </summary>
        /// <param name="loginurl">KabalaESS login url</param>
        /// <param name="userid">userid sent from login server</param>
        /// <param name="passwd">password sent from login server</param>
        /// <param name="macs">optional,KabalaESS local desktop clinet's macadr,use for authenticate</param>
        /// <returns></returns>
        public static String loginbyurl(string loginurl, string userid, string passwd, string[] macs)
		{

			String macarray = "";
			// With no MACs, the mac field is an empty string rather than an empty JSON array.
			if (macs != null && macs.Count() > 0)
			{
				macarray = Newtonsoft.Json.JsonConvert.SerializeObject(macs);
			}

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			// A null userid or passwd makes Uri.EscapeDataString throw ArgumentNullException.
			dps.Add("userid", Uri.EscapeDataString(userid));
			dps.Add("password", Uri.EscapeDataString(passwd));
			dps.Add("mac", Uri.EscapeDataString(macarray));

			// This call is sent without signature headers.
			return HttpTools.DoPost(loginurl, dps, false);
		}


        /// <summary>
        /// 获取当前登录用户的个人信息
        /// 当前登录用户获取自己的基本信息，并获得操作权限信息key accessauth
        /// 忽略升级校验和连接检测，初始化时不能使用其他公共方法解析历史记录 
        /// </summary>
        /// <returns></returns>
        public static String getmyinfo()
		{
			// Uses baseServer directly rather than a space's API URL, so no space has to be
			// resolved first.
			String dapi = KabalaBase.baseServer + "/webapi/my/getmyinfo";

			String req = HttpTools.DoGet(dapi, null, true);
			return req;
		}
	}
}

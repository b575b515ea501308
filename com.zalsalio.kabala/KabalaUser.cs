/*
 * Fetches all user data by sending a signed POST with op "alluserdatas" to the user API URL from
 * KabalaBase.getuserapi.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace com.zalsalio.kabala
{
	public class KabalaUser
	{
		public static String alluserdatas()
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "alluserdatas");

			String dapi = KabalaBase.getuserapi();
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}
	}
}

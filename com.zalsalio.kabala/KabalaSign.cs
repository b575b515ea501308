/*
 * Builds the signature headers for HttpTools. getSecretHead reads the key from
 * KabalaBase.accessdata, takes the current UTC time, asks getCanonicalizedResource for a resource
 * string, and signs it with toSignature. The resource string is the URL path plus all non-empty
 * query and payload values, percent-decoded and sorted by name, so the server can rebuild it from
 * the request it receives. Both the time and the resource go into the HMAC, which makes the result
 * differ for every second and every parameter set.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Net.Cache;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace com.zalsalio.kabala
{
    /// <summary>
    /// KabalaESS Server API Call and Signing Processing
    /// </summary>
	public class KabalaSign
	{

        /// <summary>
        /// 获取安全签字头
        /// </summary>
        /// <param name="method"></param>
        /// <param name="url"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
		internal static Dictionary<string, string> getSecretHead(string method, string url, Dictionary<string, object> payload) {

			// The accesskey must be set; this line is outside the try, so a null accesskey throws
			// to the caller.
			string accesskeyID = KabalaBase.accessdata.accesskey.accesskeyid;
			string sdkAccessDomain = KabalaBase.accessdata.accesskey.accessdomain;
            // accessdomain takes precedence; an empty or null value falls back to accesskeydomain.
            if (sdkAccessDomain == null || sdkAccessDomain.Length == 0) {
                sdkAccessDomain = KabalaBase.accessdata.accesskey.accesskeydomain;
            }

            Dictionary<string, string> secretHead = null;
			try
			{
				secretHead = new Dictionary<string, string>();
                // The "r" format gives RFC 1123 GMT text; the same string is signed and sent as
                // x-date, so the two must stay identical.
                string now_date_RFC1123 = DateTime.UtcNow.ToString("r");
				string CanonicalizedResource = KabalaSign.getCanonicalizedResource(url, payload);
				string my_signature = KabalaSign.toSignature(method, now_date_RFC1123, CanonicalizedResource, KabalaBase.accessdata.accesskey.accesskeysecret);

				secretHead.Add("x-date", now_date_RFC1123);
                if (sdkAccessDomain == null || sdkAccessDomain.Length == 0) {
                    // The header text is "<domain> <accesskeyid>:<signature>", with one space and
                    // one colon as separators.
                    secretHead.Add("x-authorization", KabalaBase.accessdata.accesskey.accessdomain + " " + accesskeyID + ":" + my_signature);
                }
                else {
                    secretHead.Add("x-authorization", sdkAccessDomain + " " + accesskeyID + ":" + my_signature);
                }
			}
			catch (Exception)
			{
			}

			// Any exception thrown while signing is caught above, so this dictionary can come back
			// with neither header or with x-date alone instead of an error.
			return secretHead;
		}

		/// <summary>
		/// 内容签名
		/// </summary>
		/// <param name="verb"></param>
		/// <param name="date"></param>
		/// <param name="canonicalizedResource"></param>
		/// <param name="accesskeysecret"></param>
		/// <returns></returns>
		public static string toSignature(string verb, string date, string canonicalizedResource, string accesskeysecret)
		{
			// The signed text is the upper-case verb, the resource and the date joined by "\n",
			// for example "POST\n/api/space?op=klistdir\n" followed by the date.
			string str2sig = verb.ToUpper() + "\n" + canonicalizedResource + "\n" + date;
			HMACSHA1 myHMACSHA1 = new HMACSHA1(Encoding.UTF8.GetBytes(accesskeysecret));
			byte[] byteArray = Encoding.UTF8.GetBytes(str2sig);
			byte[] hashBytes = myHMACSHA1.ComputeHash(byteArray);
			// HMAC-SHA1 yields 20 bytes, which Base64 turns into a 28-character string.
			string signature = Convert.ToBase64String(hashBytes);
			return signature;
		}

		/// <summary>
		/// 内容签名
		/// </summary>
		/// <param name="httpMethod"></param>
		/// <param name="date"></param>
		/// <param name="canonicalizedResource"></param>
		/// <param name="accesskeysecret"></param>
		/// <returns></returns>
		private static string getSignature(string httpMethod, string date, string canonicalizedResource, string accesskeysecret)
		{

			string str2sig = httpMethod.ToUpper() + "\n" + date + "\n" + canonicalizedResource;
			HMACSHA1 myHMACSHA1 = new HMACSHA1(Encoding.UTF8.GetBytes(accesskeysecret));
			byte[] byteArray = Encoding.UTF8.GetBytes(str2sig);
			byte[] hashBytes = myHMACSHA1.ComputeHash(byteArray);
			string signature = Convert.ToBase64String(hashBytes);
			return signature;

		}


        /// <summary>
        /// 获取路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string getUri(string url)
		{

			String uritar = "";
			try
			{
				// A relative or malformed URL makes the Uri constructor throw; the catch leaves
				// the result as an empty string.
				Uri u1 = new Uri(url);

                //获取当前地址
                string pathAndQueryString = u1.PathAndQuery;

                uritar = Uri.UnescapeDataString(pathAndQueryString);

			}
			catch (Exception) { 
            
            }

			return uritar;
		}

		/// <summary>
		/// 根据URL和负载计算CanonicalizedResource
		/// </summary>
		/// <param name="url"></param>
		/// <param name="payload"></param>
		/// <returns></returns>
		public static string getCanonicalizedResource(string url, Dictionary<string, object> payload)
		{
			// Null or empty URLs return null rather than a path.
			if (url == null || url.Length == 0)
			{
				return null;
			}
			String pathname = "";
			String query = null;

			String uri = KabalaSign.getUri(url);
            // The split happens at the first '?'; the path starts with "/", so any '?' lies past
            // index 0.
            if (uri.IndexOf('?') > 0)
            {
                pathname = uri.Substring(0, uri.IndexOf('?'));
                query = uri.Substring(uri.IndexOf('?') + 1);
            }
            else {
                pathname = uri;
            }


            String urlpath = pathname;
			Dictionary<string, string> urlParams = new Dictionary<string, string> { };
            List<String> paranames = new List<String>();
            while (query != null && query.Length > 0)
            {
                String pair = "";

                int i1 = query.IndexOf('&');
                // Pairs are split on '&'; a leading '&' (index 0) makes the whole remaining text
                // one pair.
                if (i1 > 0)
                {
                    pair = query.Substring(0, i1);
                    query = query.Substring(i1 + 1);
                }
                else {
                    pair = query;
                    query = "";
                }

                int i2 = pair.IndexOf('=');
                // Pairs with no '=' or with an empty name are skipped and are not signed.
                if(i2 <= 0) {
                    continue;
                }

                String key = pair.Substring(0, i2);
                String val = pair.Substring(i2 + 1, pair.Length - i2 - 1);
                // Empty values are left out, so "a=&b=2" signs only b.
                if (val == null || val.Length == 0) {
                    continue;
                }
                // A name repeated in the query makes Add throw an ArgumentException, which
                // getSecretHead then catches.
                urlParams.Add(key, Uri.UnescapeDataString(val));
                paranames.Add(key);

            }

            if (payload != null && payload.Count > 0)
			{
				//Copy payload dictionary  
				foreach (String key in payload.Keys)
				{
                    Object pval = payload[key];
                    String parval = "";
                    if (pval != null)
                    {
                        // Payload values must be strings; any other type makes this cast throw.
                        // Callers escape their values, so this yields the raw text that gets
                        // signed.
                        parval = Uri.UnescapeDataString((String)pval);
                    }
                    if (parval == null || parval.Length == 0)
                    {
                        continue;
                    }
                    // A payload key already in the query string makes Add throw.
                    urlParams.Add(key, parval);
                    paranames.Add(key);
				}
			}


            if (paranames.Count > 0)
            {
                // Sorted with the default string comparer; for "/api?b=2" plus payload {op:"x",
                // depth:"1"} the result is "/api?b=2&depth=1&op=x".
                paranames.Sort();

				for (int i = 0; i < paranames.Count; i++)
                {
					if (i == 0)
					{
						urlpath += "?";
					}
					else
					{
						urlpath += "&";
					}
					// Values are joined decoded and unescaped, not in the form they travel over
					// the wire.
					urlpath = urlpath + paranames[i] + "=" + urlParams[paranames[i]];
                }

			}


			return urlpath;
		}
	}
}

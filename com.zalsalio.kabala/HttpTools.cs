/*
 * Sends GET, POST and DELETE calls through KHttpClient and returns the response body as text. When
 * isSecret is true, each method first asks KabalaSign for the x-date and x-authorization headers,
 * built from the current KabalaBase.accessdata key over the same url and payload that are then
 * sent, so the session must be set before any signed call. The GET methods check the status code:
 * 200 and 401 both return the body, and any other code throws. The POST and DELETE methods return
 * the body whatever the status is. The overloads that take connectionTimeout and readTimeout are
 * internal and pass both values straight to KHttpClient.
 */
using System;
using System.Web;
using System.Net.Cache;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace com.zalsalio.kabala
{
	/// <summary>
	/// 发送HTTP请求工具：
	/// 跨域请求，
	/// 收发JSON格式数据
	/// 发送指定jsSession请求
	/// </summary>
	public class HttpTools
	{

		/// <summary>
		/// 发送指定httpApiUrl接口的GET请求 API Call.
		/// </summary>
		public static String DoGet(string url, Dictionary<string, object> payload, bool isSecret)
		{
			// Stays null for unsigned calls such as the login POST, so KHttpClient gets no
			// signature headers.
			Dictionary<string, string> signHead = null;
			if(isSecret){
                signHead = KabalaSign.getSecretHead("GET", url, payload);
			}
			//由于OSS中GET请求的签字不签URL参数只签ObjectKey和指定的URL参数，且SDK中的请求会针对Get携带所有URL中的参数形成完成URL进行请求，所以只对文档服务器使用doget签名方式
			KHttpResponse response = KHttpClient.doGet(url, payload, signHead);
			// Only 200 and 401 are treated as answers; a 401 body is handed back like a success,
			// so callers must read the returned text to tell the two apart.
			int statusCode = response.getStatusCode();// 得到HTTP的响应码
			if (statusCode == 200)
			{
				// 得到响应正文
				string resp = response.getResponseString();
				return resp;
			}
			else if (statusCode == 401)
			{
				// 得到响应正文
				string resp = response.getResponseString();
				return resp;
			}
			else
			{
				// Unlike the overload with timeouts, this message does not include the response
				// body.
				throw new Exception("服务器端处理错误");
			}

		}

		/// <summary>
		/// 发送指定httpApiUrl接口的GET请求 API Call .
		/// </summary>
		internal static String DoGet(string url, Dictionary<string, object> payload, bool isSecret, int connectionTimeout, int readTimeout)
		{
            Dictionary<string, string> signHead = null;
            if (isSecret)
            {
                signHead = KabalaSign.getSecretHead("GET", url, payload);
            }

            KHttpResponse response = KHttpClient.doGet(url, payload, signHead, connectionTimeout, readTimeout);
			int statusCode = response.getStatusCode();// 得到HTTP的响应码
			if (statusCode == 200)
			{
				// 得到响应正文
				string resp = response.getResponseString();
				return resp;
			}
			else if (statusCode == 401)
			{
				// 得到响应正文
				string resp = response.getResponseString();
				return resp;
			}
			else
			{
				// The body goes into the exception message, so the server's error text can be seen
				// by whoever catches it.
				string resp = response.getResponseString();
				throw new Exception(resp + "服务器端处理错误");
			}

		}

		/// <summary>
		/// 发送POST请求 API Call.
		/// </summary>
		public static String DoPost(string url, Dictionary<string, object> payload, bool isSecret)
		{
            Dictionary<string, string> signHead = null;
            if (isSecret)
            {
                signHead = KabalaSign.getSecretHead("POST", url, payload);
            }

            // No status check here: an error page or error JSON comes back as an ordinary return
            // value.
            KHttpResponse response = KHttpClient.doPost(url, payload, signHead);

			// 得到响应正文
			string resp = response.getResponseString();
			return resp;
		}


		/// <summary>
		/// 发送POST请求 API Call .
		/// </summary>
		internal static String DoPost(string url, Dictionary<string, object> payload, bool isSecret, int connectionTimeout, int readTimeout)
		{
            Dictionary<string, string> signHead = null;
            if (isSecret)
            {
                signHead = KabalaSign.getSecretHead("POST", url, payload);
            }

            KHttpResponse response = KHttpClient.doPost(url, payload, signHead, connectionTimeout, readTimeout);

			// 得到响应正文
			string resp = response.getResponseString();
			return resp;
		}

		/// <summary>
		/// 发送指定httpApiUrl接口的DELETE请求 of APT call.
		/// </summary>
		public static String DoDelete(string url, Dictionary<string, object> payload, bool isSecret)
		{
            Dictionary<string, string> signHead = null;
            if (isSecret)
            {
                signHead = KabalaSign.getSecretHead("DELETE", url, payload);
            }

            // The verb "DELETE" must match the one given to getSecretHead, because the verb is
            // part of the signed text.
            KHttpResponse response = KHttpClient.doDelete(url, payload, signHead);

			// 得到响应正文
			string resp = response.getResponseString();
			return resp;
		}

	}
}

/*
 * Keeps one process-wide session in static fields, the server root and the Access data, and
 * resolves space paths against it. A space path starts with "@" plus a space ID, optionally
 * followed by "/" and a sub path. Most lookups go through spacepath2space, which walks
 * accessdata.spaces in list order; the app, name, root and API URL helpers build on its result.
 * API paths that are not absolute http or https URLs are prefixed with baseServer. The fields are
 * static with no locking, and accessdata starts as an empty Access whose spaces and apps are null,
 * so setaccesskey must run before the lookups.
 */
using System;
using System.Web;

using System.Net.Cache;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace com.zalsalio.kabala
{
	/// <summary>
	/// All members are static, so every caller in the process shares the same server and access
	/// data.
	/// </summary>
	public class KabalaBase
	{
		/// <summary>
		/// 统一接口服务器，指向自有部署的KabalaESS服务端统一域名
		/// 或方式标识：origin 非跨域做反向代理 （应用支持开发环境下的访问方式）
		/// </summary>
		public static String baseServer = "";

		/// <summary>
		/// 授权信息
		/// </summary>
		public static Access accessdata = new Access();

		/// <summary>
		/// 设置授权，建立调用会话
		/// </summary>
		/// <param name="rootServer"></param>
		/// <param name="access"></param>
		public static void setaccesskey(string rootServer, Access access)
		{
			// The whole Access object is replaced, not merged; later lookups and signatures use
			// only the new one.
			baseServer = rootServer;
			accessdata = access;
		}
		/// <summary>
		/// 当前Access授权持有方式下的登录用户ID
		/// </summary>
		/// <returns></returns>
		public static string cuserid()
		{
			return accessdata.userid;
		}

		/// <summary>
		/// 当前Access授权持有方式下的登录用户名称
		/// </summary>
		/// <returns></returns>
		public static string cusername()
		{
			return accessdata.username;
		}

		/// <summary>
		/// 获取所有有效且授权的App及其空间
		/// 说明：该开源获取方式一般授权人权限下的应用
		/// AccessKey授权信息里的用户权限一般是对应负载的个人权限
		/// </summary>
		/// <returns></returns>
		public static List<Space> getincludappspaces()
		{

			List<Space> incluapp = new List<Space>();

			// A null spaces list makes the loop throw a NullReferenceException.
			List<Space> sds = accessdata.spaces;
			for (int i = 0; i < sds.Count; i++)
			{
				// System spaces are dropped with a case-insensitive, current-culture match, so
				// "SystemSpace" is skipped too; a null spaceid would throw here.
				if (sds[i].spaceid.Equals("systemspace", StringComparison.CurrentCultureIgnoreCase) || sds[i].spaceid.Equals("systemfile", StringComparison.CurrentCultureIgnoreCase))
				{
					continue;
				}
				// A null registerdriver keeps the space; only a value equal to "false", ignoring
				// case, drops it.
				if (sds[i].registerdriver != null)
				{
					if (sds[i].registerdriver.Equals("false", StringComparison.CurrentCultureIgnoreCase))
					{
						continue;
					}
				}
				incluapp.Add(sds[i]);


			}
			return incluapp;

		}

		/// <summary>
		/// 通过应用ID找到对应应用和其空间
		/// </summary>
		/// <param name="appid"></param>
		/// <returns></returns>
		public static Space findappspace(string appid)
		{
			List<Space> sds = accessdata.spaces;
			for (int i = 0; i < sds.Count; i++)
			{
				// Uses ordinal string equality; the first space with this appid wins, later ones
				// are never returned.
				if (sds[i].appid == appid)
				{
					return sds[i];
				}
			}

			return null;
		}

		/// <summary>
		/// 通过应用ID找到应用信息
		/// </summary>
		/// <param name="appid"></param>
		/// <returns></returns>
		public static App findapp(string appid)
		{
			// Null or empty IDs return null before apps is touched, so they cannot throw even when
			// apps is null.
			if (appid == null || appid.Length <= 0)
			{
				return null;
			}

			List<App> apps = accessdata.apps;
			for (int i = 0; i < apps.Count; i++)
			{
				if (apps[i].appid == appid)
				{
					return apps[i];
				}
			}
			return null;
		}


		/// <summary>
		/// 空间路径解析成它对应的空间对象
		/// 注：不包括空间的子路径
		/// </summary>
		/// <param name="spacepath"></param>
		/// <returns></returns>
		public static Space spacepath2space(string spacepath)
		{
			if (spacepath == null || spacepath.Length == 0)
			{
				return null;
			}

			List<Space> sds = accessdata.spaces;
			for (int i = 0; i < sds.Count; i++)
			{
				// Matches "@id" exactly or "@id/" as a prefix, so "@ab/x" does not resolve to a
				// space with ID "abc". The first match in list order is returned.
				if (spacepath.StartsWith("@" + sds[i].spaceid + "/") || spacepath == "@" + sds[i].spaceid)
				{
					return sds[i];
				}
			}
			return null;
		}

		/// <summary>
		/// 空间路径解析成它对应的应用对象
		/// 注：不包括空间的子路径
		/// </summary>
		/// <param name="spacepath"></param>
		/// <returns></returns>
		public static App spacepath2app(string spacepath)
		{
			if (spacepath == null || spacepath.Length == 0)
			{
				return null;
			}

			Space sd = spacepath2space(spacepath);
			if (sd == null)
			{
				return null;
			}
			return findapp(sd.appid);
		}

		/// <summary>
		/// 空间路径解析，目录路径中的空间ID替换成应用名称，以便可以识别
		/// 式例：/docs/文件/echel.xlsx 来描述应用名称为 docs里存储的文件echel.xlsx的路径
		/// </summary>
		/// <param name="spacepath"></param>
		/// <returns></returns>
		public static String parsespacepath(string spacepath)
		{

			if (spacepath == null || spacepath.Length == 0)
			{
				return null;
			}

			Space sd = spacepath2space(spacepath);
			if (sd == null)
			{
				// Null or empty input gives null, while a path with no matching space gives an
				// empty string; callers may rely on the difference.
				return "";
			}
			App app = findapp(sd.appid);
			// Falls back to the space's own name when no app carries its appid.
			String appname = sd.spacename;
			if (app != null)
			{
				appname = app.appname;
			}
			// Replace changes every occurrence of spaceroot in the path; with spaceroot "@s1" and
			// app name "docs", "@s1/文件/a.xlsx" becomes "docs/文件/a.xlsx".
			return spacepath.Replace(sd.spaceroot, appname);
		}

		/// <summary>
		/// 空间路径解析成它对应的应用名称
		/// 注：不包括空间的子路径
		/// </summary>
		/// <param name="spacepath"></param>
		/// <returns></returns>
		public static String spacepath2appname(string spacepath)
		{

			if (spacepath == null || spacepath.Length == 0)
			{
				return null;
			}

			App app = spacepath2app(spacepath);
			if (app == null)
			{
				return "";
			}
			return app.appname;
		}

		/// <summary>
		/// 空间路径解析成它对应的应用访问根目录
		/// 注：不包括空间的子路径
		/// </summary>
		/// <param name="spacepath"></param>
		/// <returns></returns>
		public static String spacepath2root(string spacepath)
		{
			if (spacepath == null || spacepath.Length == 0)
			{
				return null;
			}

			Space sd = spacepath2space(spacepath);
			if (sd == null)
			{
				return "";
			}

			return sd.spaceroot;
		}

		/// <summary>
		/// 空间路径解析成它对应的应用服务URL地址
		/// 注：不包括空间的子路径
		/// </summary>
		/// <param name="spacepath"></param>
		/// <returns></returns>
		public static String spacepath2apiurl(string spacepath)
		{
			if (spacepath == null || spacepath.Length == 0)
			{
				return null;
			}
			Space sd = spacepath2space(spacepath);
			if (sd == null)
			{
				return "";
			}

			// A null spaceapi throws here. An absolute URL is returned as it is, so a space can
			// point at a server other than baseServer.
			if (sd.spaceapi.StartsWith("http://") || sd.spaceapi.StartsWith("https://"))
			{
				return sd.spaceapi;
			}

			return baseServer + sd.spaceapi;
		}

		/// <summary>
		/// 返回终端用户管理相关的KabalaESS服务URL地址
		/// </summary>
		/// <returns></returns>
		public static String getuserapi()
		{
			String defaultuserapi = "/kabala";

			String userapiurl = null;
			object userapi = null;
			// The ext value under "userapi" can be of any type; its ToString() result is used.
			if (accessdata.ext != null && accessdata.ext.TryGetValue("userapi", out userapi) && userapi != null)
			{
				userapiurl = userapi.ToString();
			}
			if (userapiurl == null || userapiurl.Length == 0)
			{
				// Missing, null or empty userapi falls back to "/kabala", which gives baseServer +
				// "/kabala".
				userapiurl = defaultuserapi;
			}

			if (userapiurl.StartsWith("http://") || userapiurl.StartsWith("https://"))
			{
				return userapiurl;
			}

			return baseServer + userapiurl;
		}

	}
}

using System;
using System.IO;
using System.Web;
using System.Net;
using System.Net.Cache;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace com.zalsalio.kabala
{
	/// <summary>
	/// SDK授权结构
	/// </summary>
	public class Access
	{
		/// <summary>
		/// 授权AccessKey
		/// </summary>
		public Accesskey accesskey { set; get; }

		/// <summary>
		/// 负载用户ID
		/// </summary>
		public string userid { set; get; }

		/// <summary>
		/// 负载用户名称
		/// </summary>
		public string username { set; get; }

		/// <summary>
		/// 负载用户租户ID
		/// </summary>
		public string tenantid { set; get; }

		/// <summary>
		/// 应用授权信息
		/// </summary>
		public List<App> apps { set; get; }

		/// <summary>
		/// 空间授权信息
		/// </summary>
		public List<Space> spaces { set; get; }

		/// <summary>
		/// 负载用户的扩展信息，目前支持子账号下的负载，扩展信息中包括负载的子账号ID、名称等
		/// </summary>
		public Dictionary<string, object> ext { set; get; }

		/// <summary>
		/// 负载用户所在时区
		/// </summary>
		public string timezone { set; get; }

		/// <summary>
		/// 相关信息
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Null members print as empty text, so logging a partly filled Access does not throw
			// on them; each app and space prints its own text.
			return "accesskey:" + (accesskey==null ? "" : accesskey.ToString()) + ";tenantid:" + tenantid + ";userid:" + userid + ";username:" + username + ";apps:" + (apps == null ? "" : string.Join(",", apps)) + ";spaces:" + (spaces == null ? "" : string.Join(",", spaces));
		}

	}


	/// <summary>
	/// Application entry from the access data; KabalaBase.findapp matches appid by exact,
	/// case-sensitive equality.
	/// </summary>
	public class App
	{

		public string appid { set; get; }

		public string appname { set; get; }

		public string appimg { set; get; }

		/// <summary>
		/// 1 from local site server
		/// 2 mark server: *not support*
        /// 3 module server，this type of server generally does not save cookies and may be load balanced back to the server
		/// </summary>
		public string appindex { set; get; }

		/// <summary>
		/// app to string
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			return "{appid:" + appid + "," + "appname:" + appname + "," + "appimg:" + appimg + ";appindex" + appindex + "}";
		}
	}
    /// <summary>
    /// SDK授权密钥结构, 用于发送携带签名的HTTP请求
    /// </summary>
    public class Accesskey
	{
		/// <summary>
		/// KabalaESS accesskey ID
		/// </summary>
		public string accesskeyid { set; get; }

		/// <summary>
		/// KabalaESS accesskey secret
		/// </summary>
		public string accesskeysecret { set; get; }

		/// <summary>
		/// KabalaESS accesskey domain
		/// </summary>
		public string accesskeydomain { set; get; }
        /// <summary>
        /// custom sdk request access domain, if it is empty use accesskeyiddomain
        //  Some organizations use security filters to access the calling interface, in which case you can specify the type to which the KabalaESS accesskey is assigned
        /// </summary>
        public string accessdomain { set; get; }

		/// <summary>
		/// KabalaESS accesskey time
		/// </summary>
		public long accesskeytime { set; get; }

	}

	/// <summary>
	/// Wraps a response stream so that reaching end of data, or closing, also aborts the
	/// originating HttpWebRequest. Stream.Dispose calls Close, so a using block on this wrapper
	/// goes through the same cleanup.
	/// </summary>
	internal class ClosableStream : Stream
	{

		private Stream stream = null;
		private HttpWebRequest request = null;

		public ClosableStream(Stream stream, HttpWebRequest request)
		{
			this.stream = stream;
			this.request = request;
		}

		public override bool CanRead
		{
			get
			{
				return stream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return stream.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return stream.CanWrite;
			}
		}

		public override long Length
		{
			get
			{
				return stream.Length;
			}
		}

		public override long Position
		{
			get
			{
				return stream.Position;
			}
			set
			{
				stream.Position = value;
			}
		}

		public override void Flush()
		{
			stream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int size = stream.Read(buffer, offset, count);
			// Zero means end of stream. Closing here ends the request as soon as everything has
			// been read, even if the caller never disposes the wrapper.
			if (size <= 0)
				Close();
			return size;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public override void Close()
		{
			// Errors from Abort are ignored so that the inner stream is still closed. This also
			// covers a second Close after end of data.
			try
			{
				if (request != null)
				{
					request.Abort();
				}
			}
			catch (Exception)
			{
			}
			stream.Close();
		}
	}
}

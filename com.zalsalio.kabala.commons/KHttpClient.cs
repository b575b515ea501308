/*
 * Wraps HttpWebRequest in static helpers for GET, POST, DELETE, PUT-stream, multipart-upload and
 * ranged-download calls, and each helper returns a KHttpResponse. Every request is created by
 * getHttpWebRequest, which also changes process-wide ServicePointManager settings. For the simple
 * verbs, getHttpRequest then adds the method, timeouts, content type and headers. A body is
 * written to the request stream and the stream is closed before handleResponse calls GetResponse;
 * byte bodies go through sendRequestBody and streams through copy loops. The persistheaders table
 * is static state shared across the process, keyed by host and port, and is filled and read
 * through its two accessors.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace com.zalsalio.kabala.commons
{
    /// <summary>
    /// All members are static and there is no instance state, so settings carry over between calls
    /// only through ServicePointManager and persistheaders.
    /// </summary>
    public class KHttpClient
    {
        //缺省超时时间
        private const int defaultConnectionTimeout = 10000;
        /// <summary>
        /// Both defaults are in milliseconds (10000 = 10 s) and are used by the overloads that take
        /// no timeout. doUploadMutilform uses ten times the connection value, which is 100000 ms.
        /// </summary>
        private const int defaultReadTimeout = 10000;
        /// <summary>
        /// Remote Certificate Validation Callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the platform's own chain and host-name checks
            // reported no SslPolicyErrors, so this callback allows nothing beyond default
            // validation.
            return errors == SslPolicyErrors.None;
        }

        private static HttpWebRequest getHttpWebRequest(string url)
        {
            HttpWebRequest httpWebRequest = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // Set again on each https call, and each assignment replaces whatever callback was
                // installed before.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                // This process-wide setting limits TLS handshakes made afterwards to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            else
            {
                httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            }

            ServicePointManager.DefaultConnectionLimit = defaultConnectionTimeout;
            // Turning off Expect: 100-continue, both globally and on this request's ServicePoint,
            // makes the client send the body at once instead of first waiting for a 100 reply.
            ServicePointManager.Expect100Continue = false;

            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.ServicePoint.ConnectionLimit = defaultConnectionTimeout;

            return httpWebRequest;
        }

        /// <summary>
        /// 以POST的方式上传multipart/form-data
        /// </summary>
        /// <param name="url"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static KHttpResponse doPostMutilform(string url, Stream stream)
        {
            // Sends the stream as the "file" part with method "post", no extra headers and the
            // 10000 ms default timeout.
            return doUpload(url, "post", null, null, stream);
        }

        /// <summary>
        /// 以Method的方式上传流，遵循multipart/form-data协议，上传内容放在file字段里
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="headers"></param>
        /// <param name="httpmutliform"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static KHttpResponse doUploadMutilform(string url, string method, Dictionary<string, string> headers,
            Dictionary<string, string> httpmutliform, Stream stream)
        {
            Stream reqStream = null;
            HttpWebRequest httpWebRequest = getHttpWebRequest(url);

            // The boundary is a fixed prefix plus a random id from KStringTools. formDataBegin
            // opens the file part, and formDataEnd closes the whole body with the trailing "--".
            String boundary = "----kabaladriver" + KStringTools.randomId();
            byte[] formDataBegin = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            byte[] formDataEnd = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            httpWebRequest.Method = method;
            // Ten times the 10000 ms default gives 100000 ms (100 s) for GetRequestStream and
            // GetResponse. ReadWriteTimeout keeps its default.
            httpWebRequest.Timeout = defaultConnectionTimeout * 10;
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            httpWebRequest.ServicePoint.Expect100Continue = false;

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                    httpWebRequest.Headers.Add(header.Key, header.Value);
            }

            // Opening the request stream begins sending, so every header and property must be set
            // above this line. HttpWebRequest rejects such changes once the stream has been
            // obtained.
            reqStream = httpWebRequest.GetRequestStream();
            try
            {
                //写文件前的参数传递
                if (httpmutliform != null && httpmutliform.Count > 0)
                {
                    // Template for one text field: the delimiter, a Content-Disposition line
                    // naming the field, a blank line, then the value. For example, key "k" and
                    // value "v" with boundary B give "\r\n--B\r\nContent-Disposition: form-data;
                    // name=\"k\"\r\n\r\nv\r\n".
                    string stringKeyHeader = "\r\n--" + boundary +
                                             "\r\nContent-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";

                    // Each key is formatted into the template and UTF-8 encoded. All text fields
                    // are written before the file part, in the dictionary's enumeration order.
                    foreach (byte[] formbytes in from key in httpmutliform.Keys
                                                select String.Format(stringKeyHeader, key, httpmutliform[key])
                                                    into formitem
                                                    select System.Text.Encoding.UTF8.GetBytes(formitem))
                    {
                        reqStream.Write(formbytes, 0, formbytes.Length);
                    }
                }

                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                // The file part always uses field name "file" and file name "file", whatever the
                // stream contains.
                byte[] formitembytes1 = Encoding.UTF8.GetBytes(string.Format(headerTemplate, "file", "file"));

                reqStream.Write(formDataBegin, 0, formDataBegin.Length);
                reqStream.Write(formitembytes1, 0, formitembytes1.Length);

                byte[] byteBuffer = new byte[1024];
                int bytesRead = 0;

                // Copies the caller's stream from its current position in 1024-byte reads until
                // Read returns 0. The source stream is neither rewound nor closed here, so the
                // caller still owns it.
                while ((bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length)) != 0)
                    reqStream.Write(byteBuffer, 0, bytesRead);


                // The closing delimiter ends with "--", which marks the end of the multipart body
                // for the server.
                reqStream.Write(formDataEnd, 0, formDataEnd.Length);
            }
            finally
            {
                // The finally block closes the request stream even when a write or a read from the
                // source throws. That exception still propagates, so no response is fetched.
                reqStream.Close();
            }

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }

        /// <summary>
        /// 以Method方式上传表单，以体的方式上传stream
        /// 1.网络连接超时则抛出异常
        /// 2.http请求返回exception被忽略，不影响调用代码
        /// </summary>
        /// <param name="url">请求url</param>
        /// <param name="headers">请求头字段</param>
        /// <param name="stream">要上传的数据流</param>
        /// <returns>请求的http响应</returns>
        public static KHttpResponse doPutStream(string url, Dictionary<string, string> headers, Stream stream)
        {
            // Delegates with the 10000 ms default as the only timeout.
            return doPutStream(url, headers, stream, defaultConnectionTimeout);
        }

        /// <summary>
        /// 以Method方式上传表单，以体的方式上传stream
        /// 1.网络连接超时则抛出异常
        /// 2.http请求返回exception被忽略，不影响调用代码
        /// </summary>
        /// <param name="url">请求url</param>
        /// <param name="headers">请求头字段</param>
        /// <param name="stream">要上传的数据流</param>
        /// <param name="timeout">请求的连接和读写的超时时间</param>
        /// <returns>请求的http响应</returns>
        public static KHttpResponse doPutStream(string url, Dictionary<string, string> headers, Stream stream, int timeout)
        {
            Stream reqStream = null;
            HttpWebRequest httpWebRequest = getHttpWebRequest(url);

            // No ContentType is set. Content-Type can't be passed through headers either, because
            // HttpWebRequest rejects restricted headers in Headers.Add.
            httpWebRequest.Method = "PUT";
            // Only Timeout is set, which bounds GetRequestStream and GetResponse. ReadWriteTimeout
            // keeps its default, so individual stream reads and writes aren't limited by this
            // argument.
            httpWebRequest.Timeout = timeout;

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                    httpWebRequest.Headers.Add(header.Key, header.Value);
            }

            // AllowWriteStreamBuffering keeps its default here, so the body may be buffered in
            // memory before it is sent, unlike in doUpload.
            reqStream = httpWebRequest.GetRequestStream();
            try
            {
                byte[] byteBuffer = new byte[1024];
                int bytesRead = 0;

                // Copies in 1024-byte reads from the stream's current position to its end, and the
                // caller keeps ownership of the source stream.
                while ((bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length)) != 0)
                    reqStream.Write(byteBuffer, 0, bytesRead);
            }
            finally
            {
                reqStream.Close();
            }

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }

        /// <summary>
        /// 以Method的方式上传文件，遵循multipart/form-data协议，file字段里传输文件流
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="headers"></param>
        /// <param name="httpmutliform"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static KHttpResponse doUpload(string url, string method, Dictionary<string, string> headers, 
                                            Dictionary<string, string> httpmutliform, Stream stream)
        {
            // Passes the 10000 ms default as both the connect timeout and the read-write timeout.
            return doUpload(url, method, headers, httpmutliform, stream, defaultConnectionTimeout);
        }

        /// <summary>
        /// 以Method的方式上传文件，遵循multipart/form-data协议，file字段里传输文件流
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="headers"></param>
        /// <param name="httpmutliform"></param>
        /// <param name="stream"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static KHttpResponse doUpload(string url, string method, Dictionary<string, string> headers,
            Dictionary<string, string> httpmutliform, Stream stream, int timeout)
        {
            // The boundary suffix is the current DateTime tick count in hex. For example, a tick
            // count of 255 would give the suffix "ff".
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // BoundaryBytes starts with CRLF. Before the first part that CRLF falls in the
            // preamble, which multipart parsers ignore, so the same bytes can open the file part.
            byte[] BoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] EndBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
            byte[] formitembytes = Encoding.UTF8.GetBytes(string.Format(headerTemplate, "file", "file"));

            HttpWebRequest httpWebRequest = getHttpWebRequest(url);

            httpWebRequest.Timeout = timeout;
            httpWebRequest.ReadWriteTimeout = timeout;

            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            // SendChunked together with AllowWriteStreamBuffering = false streams the body in
            // chunked transfer encoding. No Content-Length is needed, and large streams aren't
            // held in memory.
            httpWebRequest.SendChunked = true;
            httpWebRequest.Method = method;
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.AllowWriteStreamBuffering = false;

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                    httpWebRequest.Headers.Add(header.Key, header.Value);
            }

            // From here on the request's headers and properties are fixed, and the boundary and
            // file-part header go out first.
            Stream reqStream = httpWebRequest.GetRequestStream();
            reqStream.Write(BoundaryBytes, 0, BoundaryBytes.Length);
            reqStream.Write(formitembytes, 0, formitembytes.Length);

            // Copies the source in 4096-byte reads from its current position until Read returns 0.
            byte[] byteBuffer = new byte[4096];
            int bytesRead = 0;

            while ((bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length)) != 0)
                reqStream.Write(byteBuffer, 0, bytesRead);

            // The end boundary must be written before Close, which finishes the chunked body.
            // handleResponse then fetches the reply.
            reqStream.Write(EndBoundaryBytes, 0, EndBoundaryBytes.Length);
            reqStream.Close();

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }

        /// <summary> 
        /// 下载.
        /// </summary>
        /// <param name="url">url.</param>
        /// <returns></returns>
        /// <exception cref="System.Net.WebException"></exception> 
        public static KHttpResponse doDownload(string url)
        {
            // An offset of 0 means a full download, because AddRange is applied only for positive
            // offsets.
            return doDownload(url, 0);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static KHttpResponse doDownload(string url, long offset)
        {
            // The empty content type makes getHttpRequest skip ContentType, and the null headers
            // add nothing. This overload uses 60000 ms for both timeouts.
            HttpWebRequest httpWebRequest = getHttpRequest(url, "GET",
                "", null, 60000, 60000);

            // AddRange(offset) sends "Range: bytes=offset-", which asks for everything from that
            // byte to the end. For example, offset 1000 gives "bytes=1000-", and a server that
            // honours it replies 206 with the remaining bytes.
            if (offset > 0)
                httpWebRequest.AddRange(offset);

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }
        /// <summary>
        /// Same as the two-argument overload, but the caller's timeout is used for both the connect
        /// and read-write limits.
        /// </summary>
        public static KHttpResponse doDownload(string url, long offset,int timeout)
        {
            HttpWebRequest httpWebRequest = getHttpRequest(url, "GET",
                "", null, timeout, timeout);

            if (offset > 0)
                httpWebRequest.AddRange(offset);

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }

        /// <summary>
        /// 发送get请求，不包含任何参数
        /// 获得方法的返回值
        /// </summary>
        /// <param name=url>访问地址</param>
        /// <returns></returns>
        public static KHttpResponse doGet(string url)
        {
            // Null parameters skip query building entirely.
            return doGet(url, null);
        }

        /// <summary>
        /// 发送get请求
        /// 获得方法的返回值
        /// </summary>
        /// <param name=url>访问地址</param>
        /// <param name=reqParams>请求参数</param>
        /// <returns></returns>
        public static KHttpResponse doGet(string url, Dictionary<string, object> reqParams)
        {
            return doGet(url, reqParams, null);
        }

        /// <summary>
        /// 发送get请求
        /// 获得方法的返回值
        /// </summary>
        /// <param name=url>访问地址</param>
        /// <param name=reqParams>请求参数</param>
        /// <param name=reqHeaders>请求的头域信息</param>
        /// <returns></returns>
        public static KHttpResponse doGet(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders)
        {
            return doGet(url, reqParams, reqHeaders, defaultConnectionTimeout, defaultReadTimeout);
            //NOTE:默认10秒超时
        }

        /// <summary>
        /// 使用POST方法请求KLink服务接口
        /// <param name="url">访问地址</param>
        /// <param name="reqParams">请求参数</param>
        /// <returns name="response">请求的http响应</returns>
        /// </summary>
        public static KHttpResponse doPost(string url, Dictionary<string, object> reqParams)
        {
            return doPost(url, reqParams, null);
        }

        /// <summary>
        /// 使用POST方法请求KLink服务接口
        /// <param name="url">访问地址</param>
        /// <param name="reqParams">请求参数</param>
        /// <param name="reqHeaders">请求头字段</param>
        /// <returns name="response">请求的http响应</returns>
        /// </summary>
        public static KHttpResponse doPost(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders)
        {
            return doPost(url, reqParams, reqHeaders, defaultConnectionTimeout, defaultReadTimeout);//NOTE:默认10秒超时
        }

        /// <summary>
        /// 发送get请求
        /// 获得方法的返回值
        /// </summary>
        /// <param name=url>访问地址</param>
        /// <param name=reqParams>请求参数</param>
        /// <param name=reqHeaders>请求的头域信息</param>
        /// <param name=connectTimeout>连接超时时间</param>
        /// <param name=readTimeout>读取数据的超时时间</param>
        /// <returns>请求的http响应</returns>
        public static KHttpResponse doGet(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders,
                                                        int connectTimeout, int readTimeout)
        {
            // With null or empty parameters the url is sent unchanged.
            if (reqParams != null && reqParams.Count > 0)
            {
                var reqParamkeys = reqParams.Keys;

                StringBuilder str = new StringBuilder();
                foreach (string key in reqParamkeys)
                {
                    if (str.Length > 0)
                        str.Append("&");
                    str.Append(key).Append("=").Append(Uri.EscapeDataString(Convert.ToString(reqParams[key])));
                }

                // A GET carries no body: the parameters go in the query string.
                url += (url.IndexOf("?") < 0 ? "?" : "&") + str.ToString();
            }
            HttpWebRequest httpWebRequest = getHttpRequest(url, "get", "text/html;charset=utf-8",
                                                            reqHeaders, connectTimeout, readTimeout);

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }

        /// <summary>
        /// 发送POST请求
        /// 获得方法的返回值
        /// </summary>
        /// <param name=url>访问地址</param>
        /// <param name=reqParams>请求参数</param>
        /// <param name=reqHeaders>请求的头域信息</param>
        /// <returns name="response">请求的http响应</returns>
        public static KHttpResponse doPost(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders, int connectTimeout, int readTimeout)
        {
            // The request is fully configured before any body is written, because its properties
            // can't change once the request stream is open.
            HttpWebRequest httpWebRequest = getHttpRequest(url, "post", "application/x-www-form-urlencoded;charset=utf-8",
                                                            reqHeaders, connectTimeout, readTimeout);

            // With no parameters, no body is written and GetResponse is called directly.
            if (reqParams != null && reqParams.Count > 0)
            {
                var reqParamkeys = reqParams.Keys;

                StringBuilder str = new StringBuilder();
                foreach (string key in reqParamkeys)
                {
                    if (str.Length > 0)
                        str.Append("&");
                    str.Append(key).Append("=").Append(Uri.EscapeDataString(Convert.ToString(reqParams[key])));
                }

                // The body uses the same key=value&... encoding as doGet's query string, encoded
                // as UTF-8 to match the charset in the content type.
                byte[] bodyBytes = Encoding.UTF8.GetBytes(str.ToString());

                sendRequestBody(httpWebRequest, bodyBytes);
            }

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }

        /// <summary>
        /// 使用DELETE方法请求KLink服务接口
        /// <param name="url">访问地址</param>
        /// <param name="reqParams">请求参数</param>
        /// <param name="reqHeaders">请求头字段</param>
        /// <returns name="response">请求的http响应</returns>
        /// </summary>
        public static KHttpResponse doDelete(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders)
        {
            // The empty content type leaves ContentType unset. Parameters travel as a JSON body
            // built by KJsonTools.Map2Json rather than in the query string.
            HttpWebRequest httpWebRequest = getHttpRequest(url, "delete", "", reqHeaders, defaultConnectionTimeout, defaultReadTimeout);//NOTE:默认10秒超时
            if (reqParams != null && reqParams.Count > 0)
            {
                byte[] bodyBytes = Encoding.UTF8.GetBytes(KJsonTools.Map2Json(reqParams));

                sendRequestBody(httpWebRequest, bodyBytes);
            }

            KHttpResponse httpResponse = handleResponse(httpWebRequest);

            return httpResponse;
        }

        /// <summary>
        /// Shared by the whole process. The outer key is "host:port", and each inner dictionary
        /// maps a header name to its value.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> persistheaders = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 根据请求域名获取该域名下的header信息
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Dictionary<string, string> getPersistHeaders(string url)
        {
            var uri = new Uri(url);
            string key = uri.Host + ":" + uri.Port;
            // Returns null, not an empty dictionary, when nothing is stored for that host and
            // port.
            if (!persistheaders.ContainsKey(key))
                return null;
            return persistheaders[key];
        }

        /// <summary>
        /// 添加一个http消息头到persistheaders中
        /// </summary>
        /// <param name="headername"></param>
        /// <param name="headervalue"></param>
        public static void addPersistHeader(string servername, string port, string headername, string headervalue)
        {
            // A null or empty header name is ignored without any error.
            if (headername == null || headername.Length == 0)
                return;

            string key = servername + ":" + port;
            Dictionary<string, string> reqheader = new Dictionary<string, string>();
            if (persistheaders.ContainsKey(key))
            {
                reqheader = persistheaders[key];
            }
            // Remove then Add replaces an existing value for the same name instead of throwing on
            // a duplicate key. The host entry is re-added the same way, still holding the same
            // inner dictionary when one already existed.
            reqheader.Remove(headername);
            reqheader.Add(headername, headervalue);
            persistheaders.Remove(key);
            persistheaders.Add(key, reqheader);
        }

        /// <summary>
        /// 打包web请求
        /// </summary>
        /// <param name="url">Url.</param>
        /// <param name="method">Method.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="reqHeaders">Req headers.</param>
        /// <param name="connectTimeout">Connect timeout(ms).</param>
        /// <param name="readTimeout">Read timeout(ms).</param>
        public static HttpWebRequest getHttpRequest(string url, string method, string contentType,
                Dictionary<string, string> reqHeaders, int connectTimeout, int readTimeout)
        {
            HttpWebRequest httpWebRequest = getHttpWebRequest(url);

            httpWebRequest.Method = method;
            httpWebRequest.Timeout = connectTimeout;
            httpWebRequest.ReadWriteTimeout = readTimeout;
            // With KeepAlive off, the connection is closed after each response and isn't reused
            // between calls. Nagle is off so small writes go out without delay.
            httpWebRequest.KeepAlive = false;
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.ServicePoint.UseNagleAlgorithm = false;

            // A null or empty contentType leaves ContentType unset.
            if (contentType != null && contentType.Length > 0)
                httpWebRequest.ContentType = contentType;

            // Headers.Add throws for restricted headers such as Content-Type or Host, so those
            // must be set through the contentType parameter or request properties instead.
            if ((reqHeaders != null) && (reqHeaders.Count > 0))
            {
                var reqheaderkeys = reqHeaders.Keys;
                foreach (string key in reqheaderkeys)
                    httpWebRequest.Headers.Add(key, reqHeaders[key]);
            }

            return httpWebRequest;
        }

       ///<summary>
		///处理返回的消息体
        ///</summary>
        public static KHttpResponse handleResponse(HttpWebRequest httpWebRequest)
        {
            HttpWebResponse httpWebResponse;
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException webException)
            {
                // No response at all (a timeout, a refused connection) reaches the caller as is.
                if (webException.Response == null)
                    throw;
                // A 4xx or 5xx reply arrives as a WebException that carries the response. It is
                // returned like a success, so callers must check getStatusCode.
                httpWebResponse = (HttpWebResponse)webException.Response;
            }

            // The request is kept with the response so that the stream wrapper handed out later
            // can refer to it.
            return new KHttpResponse(httpWebResponse, httpWebRequest);
        }

        /// <summary>
        /// 发送http请求的消息体
        /// </summary>
        /// <param name="httpWebRequest">Http web request.</param>
        /// <param name="byteBody">Body bytes.不允许传入空</param>
        public static void sendRequestBody(HttpWebRequest httpWebRequest, byte[] byteBody)
        {
            // GetRequestStream is outside the try, so a failure to open the stream propagates to
            // the caller. Write failures inside the try are swallowed, and the stream is closed in
            // every case.
            Stream reqStream = httpWebRequest.GetRequestStream();
            try
            {
                reqStream.Write(byteBody, 0, byteBody.Length);
            }
            catch (Exception)
            {
                //忽略流错误，例如close
            }
            finally
            {
                if (reqStream != null)
                    reqStream.Close();
            }
        }
    }
}

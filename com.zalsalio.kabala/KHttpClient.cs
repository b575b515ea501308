/*
 * Sends HTTP requests through HttpWebRequest and wraps each reply in a KHttpResponse. Most public
 * doGet, doPost, doDelete and doDownload overloads fill in defaults and fall through to one full
 * overload. That overload builds its request in getHttpRequest, writes any body with
 * sendRequestBody and reads the reply in handleResponse. doUpload builds its own chunked multipart
 * request instead. Headers registered with addPersistHeader live in the static persistheaders
 * table, keyed by host and port, and are added to every later request for that server, so they
 * must be registered before the request is built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;


namespace com.zalsalio.kabala
{
    class KHttpClient
    {
        /// <summary>
        /// Passed as request.Timeout in milliseconds, which bounds GetResponse and
        /// GetRequestStream.
        /// </summary>
        private static readonly int defaultConnectionTimeout = 30000;
        /// <summary>
        /// Passed as ReadWriteTimeout in milliseconds, which bounds each read or write on the
        /// request and response streams.
        /// </summary>
        private static readonly int defaultReadTimeout = 60000;
        /// <summary>
        /// Shared by the whole process. The key is host, a colon and port, as built by
        /// getPersistHeaders and addPersistHeader, and the value maps header names to values. Keys
        /// must match exactly, so host files.local on port 8080 is stored as files.local:8080.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> persistheaders = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// 发送HTTP MultiPart Post请求.
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="stream">流，待发送内容写入stream即可</param>
        /// <returns>返回响应字节</returns>
        public static KHttpResponse doPostMutilform(string url, System.IO.Stream stream) {
            // Only the persistent headers for the URL's host are sent, and the whole stream goes
            // out as one file part.
            return doUpload(url, "post", null, stream);
        }
        /// <summary>
        /// 以multipart模式上传大文件.
        /// </summary>
        /// <param name="url">上传请求地址</param>
        /// <param name="method">请求方法</param>
        /// <param name="headers">请求头</param>
        /// <param name="stream">待上传内容的流</param>
        /// <returns>响应对象</returns>
        public static KHttpResponse doUpload(string url, string method, Dictionary<string, string> headers, Stream stream) {
            // The current tick count in hex makes it unlikely that the boundary turns up inside
            // the file data. The same string must appear in the Content-Type header and in both
            // delimiters.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] beginBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            // The two trailing dashes on the closing delimiter tell the server that the multipart
            // body has ended.
            byte[] endBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            // 文件头字节数组
            string format = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n"
                + "Content-Type: application/octet-stream\r\n" // 根据服务器端接收的类型设定
                + "\r\n";
            // Both the form field name and the file name are fixed to file, so the server must
            // read the part under that name.
            byte[] fileHeaders = Encoding.UTF8.GetBytes(string.Format(format, "file", "file"));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "multipart/form-data; " + "boundary=" + boundary;
            // Chunked transfer streams the body without knowing its length, so no Content-Length
            // is computed. No timeouts are set here, so the HttpWebRequest defaults apply rather
            // than the class defaults, and the https setup in getHttpRequest is not run.
            request.SendChunked = true;// 使用分段发送格式
            request.Method = method;
            // The host's persistent headers and the given ones go out as in getHttpRequest.
            foreach (Dictionary<string, string> set in new Dictionary<string, string>[] { getPersistHeaders(url), headers }) {
                if (set != null) {
                    foreach (string key in set.Keys) {
                        addRequestHeader(request, key, set[key]);
                    }
                }
            }

            Stream requestStream = request.GetRequestStream();// 发送请求体, 至此已经与服务器建立连接
            try {
                requestStream.Write(beginBoundary, 0, beginBoundary.Length);// 写入文件之间的分隔符
                requestStream.Write(fileHeaders, 0, fileHeaders.Length);// 写入文件头
                byte[] bytes = new byte[1024 * 4];
                // The using disposes the caller's stream once it is copied, so the caller must not
                // reuse it.
                using (stream) {
                    int size = -1;
                    // Read returns 0 only at the end of the stream. Each pass copies up to 4096
                    // bytes, so a 10000-byte file takes three writes of 4096, 4096 and 1808.
                    while ((size = stream.Read(bytes, 0, bytes.Length)) != 0) {
                        requestStream.Write(bytes, 0, size);// 不停的读取文件并写入请求流
                    }
                }
                requestStream.Write(endBoundary, 0, endBoundary.Length);// 一个请求可能发送多个文件, 最后一个文件的结尾需要添加分隔符的结尾以表示文件结束
            }
            finally {
                // Closing the request stream ends the chunked body, and this has to happen before
                // handleResponse calls GetResponse.
                requestStream.Close();
            }

            return handleResponse(request);
        }
        /// <summary>
        /// 下载文件.
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>响应对象</returns>
        public static KHttpResponse doDownload(string url) {
            return doDownload(url, 0);
        }
        /// <summary>
        /// 断点下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="offset">已下载的文件长度</param>
        /// <returns></returns>
        public static KHttpResponse doDownload(string url, long offset) {
            // With an offset of 0 or less, no Range header is sent and the whole file is fetched.
            // An offset of 1024 sends bytes=1024-, which asks for everything from the 1025th byte
            // on.
            Dictionary<string, string> reqHeaders = null;
            if (offset > 0) {
                reqHeaders = new Dictionary<string, string>();
                reqHeaders.Add("Range", "bytes=" + offset.ToString() + "-");
            }
            // Range goes through addRequestHeader, whose fallback handles header names that
            // Headers.Add refuses.
            return doGet(url, null, reqHeaders);
        }
        /// <summary>
        /// GET请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <returns>返回响应字节</returns>
        public static KHttpResponse doGet(string url) {
            return doGet(url, null);
        }
        /// <summary>
        /// DELETE
        /// </summary>
        /// <param name="url"></param>
        /// <param name="reqParams"></param>
        /// <param name="reqHeaders"></param>
        /// <returns></returns>
        public static KHttpResponse doDelete(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders) {
            return doDelete(url, reqParams, reqHeaders, defaultConnectionTimeout, defaultReadTimeout);
        }
        /// <summary>
        /// GET
        /// </summary>
        /// <param name="url"></param>
        /// <param name="reqParams"></param>
        /// <returns></returns>
        public static KHttpResponse doGet(string url, Dictionary<string, object> reqParams) {
            return doGet(url, reqParams, null);
        }
        /// <summary>
        /// GET
        /// </summary>
        /// <param name="url"></param>
        /// <param name="reqParams"></param>
        /// <param name="reqHeaders"></param>
        /// <returns></returns>
        public static KHttpResponse doGet(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders) {
            return doGet(url, reqParams, reqHeaders, defaultConnectionTimeout, defaultReadTimeout);
        }
        /// <summary>
        /// POST
        /// </summary>
        /// <param name="url"></param>
        /// <param name="reqParams"></param>
        /// <returns></returns>
        public static KHttpResponse doPost(string url, Dictionary<string, object> reqParams) {
            return doPost(url, reqParams, null);
        }
        /// <summary>
        /// POST
        /// </summary>
        /// <param name="url"></param>
        /// <param name="reqParams"></param>
        /// <param name="reqHeaders"></param>
        /// <returns></returns>
        public static KHttpResponse doPost(string url, Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders) {
            return doPost(url, reqParams, reqHeaders, defaultConnectionTimeout, defaultReadTimeout);
        }
        /// <summary>
        /// 取得当前持久连接的request header.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Dictionary<string, string> getPersistHeaders(string url) {
            // new Uri throws on a relative or malformed URL. Port is the scheme's default when the
            // URL names none, so an https URL without a port looks up host:443.
            Uri uri = new Uri(url);
            string key = uri.Host + ":" + uri.Port;

            if (!persistheaders.ContainsKey(key)) {
                // Null, not an empty table, means no headers are registered, and callers check for
                // it.
                return null;
            }
            return persistheaders[key];
        }
        /// <summary>
        /// 添加当前持久连接的reqeust header.
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="port"></param>
        /// <param name="headername"></param>
        /// <param name="headervalue"></param>
        public static void addPersistHeader(string servername, string port, string headername, string headervalue) {
            // A null or empty header name is ignored without error, but a null value is still
            // stored.
            if ((headername == null || headername.Length == 0)) {
                return;
            }
            string key = servername + ":" + port;

            Dictionary<string, string> headers = new Dictionary<string, string>();

            if (persistheaders.ContainsKey(key)) {
                headers = persistheaders[key];
            }
            // Removing before adding replaces an existing value instead of throwing on a duplicate
            // key. The default Dictionary comparer matches names case-sensitively.
            headers.Remove(headername);
            headers.Add(headername, headervalue);
            // Storing again under the key also covers the new-dictionary case. For an existing key
            // it puts back the same object.
            persistheaders.Remove(key);
            persistheaders.Add(key, headers);
        } 

        /// <summary>
        /// FORM GET请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="reqParams"></param>
        /// <param name="reqHeaders"></param>
        /// <param name="connectTimeout"></param>
        /// <param name="readTimeout"></param>
        /// <returns></returns>
        public static KHttpResponse doGet(string url,
            Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders, int connectTimeout, int readTimeout) {
            // Null or empty reqParams leaves the URL as given. Otherwise pairs are joined as
            // key=value with &, each value through its ToString, and appended as they stand. For
            // example, a=1 and b=2 on /list give /list?a=1&b=2, and on /list?x=0 they give
            // /list?x=0&a=1&b=2.
            if (reqParams != null && reqParams.Count > 0) {
                Dictionary<string, object>.KeyCollection keys = reqParams.Keys;
                StringBuilder sb = new StringBuilder();
                foreach (string key in keys) {
                    if (sb.Length > 0) {
                        sb.Append("&");
                    }
                    sb.Append(key).Append("=").Append(reqParams[key]);
                }
                // A GET carries no body: the parameters go in the query string.
                url += (url.IndexOf('?') < 0 ? "?" : "&") + sb.ToString();
            }
            // A GET still gets a text/html content type, set through the ContentType property.
            HttpWebRequest req = getHttpRequest(url, "get", "text/html;charset=utf-8", reqHeaders, connectTimeout, readTimeout);
            return handleResponse(req);
        }

        /// <summary>
        /// FORM DELETE请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="reqParams"></param>
        /// <param name="reqHeaders"></param>
        /// <param name="connectTimeout"></param>
        /// <param name="readTimeout"></param>
        /// <returns></returns>
        public static KHttpResponse doDelete(string url,
            Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders, int connectTimeout, int readTimeout) {
            // The request must be built before sendRequestBody opens its stream, because headers
            // can no longer be changed after that.
            HttpWebRequest req = getHttpRequest(url, "DELETE", "text/html;charset=utf-8", reqHeaders, connectTimeout, readTimeout);
            // Parameters go in the body here, joined the same way as in doGet and sent as UTF-8
            // bytes. With no parameters, no body is written.
            if (reqParams != null && reqParams.Count > 0) {
                Dictionary<string, object>.KeyCollection keys = reqParams.Keys;
                StringBuilder sb = new StringBuilder();
                foreach (string key in keys) {
                    if (sb.Length > 0) {
                        sb.Append("&");
                    }
                    sb.Append(key).Append("=").Append(reqParams[key]);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                sendRequestBody(req, bytes);
            }
            return handleResponse(req);
        }

        /// <summary>
        /// 发送HTTP POST请求.将请求参数封装为<code>application/x-www-form-urlencoded</code>表单提交
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <param name="reqParams">请求参数Map</param>
        /// <param name="reqHeaders">请求头</param>
        /// <returns>返回响应对象
        /// </returns>
        public static KHttpResponse doPost(string url,
            Dictionary<string, object> reqParams, Dictionary<string, string> reqHeaders, int connectTimeout, int readTimeout) {
            string ctype = "application/x-www-form-urlencoded;charset=utf-8";

            HttpWebRequest req = getHttpRequest(url, "post", ctype, reqHeaders, connectTimeout, readTimeout);
            // Pairs are joined as key=value&key=value, as in doGet, and sent as the UTF-8 body.
            if (reqParams != null && reqParams.Count > 0) {
                Dictionary<string, object>.KeyCollection keys = reqParams.Keys;
                StringBuilder sb = new StringBuilder();
                foreach (string key in keys) {
                    if (sb.Length > 0) {
                        sb.Append("&");
                    }
                    sb.Append(key).Append("=").Append(reqParams[key]);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                sendRequestBody(req, bytes);
            }
            else {
                // An empty body still sends Content-Length: 0, which Mono leaves out otherwise and
                // servers then refuse with 411.
                sendRequestBody(req, new byte[0]);
            }
            // This runs only after sendRequestBody has closed the body stream.
            return handleResponse(req);
        }
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) {
            // A server certificate is accepted only when the platform's checks found no policy
            // error.
            return errors == SslPolicyErrors.None;
        }
        public static HttpWebRequest getHttpRequest(string url,
            string method, string contentType, Dictionary<string, string> reqHeaders, int connectTimeout, int readTimeout) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            // The check is on the URL text, case-insensitively, so any URL that starts with https
            // triggers it.
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase)) {
                request.ProtocolVersion = HttpVersion.Version11;
                // ServicePointManager settings are global. Once any https request is built, this
                // callback and the TLS 1.2-only protocol apply to later connections across the
                // process, including those from doUpload.
                ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(CheckValidationResult);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            request.Method = method;
            request.Timeout = connectTimeout;//设置HttpWebRequest的Timeout属性
            request.ReadWriteTimeout = readTimeout;

            if (contentType != null && contentType.Length > 0) {
                request.ContentType = contentType;
            }

            // The lookup uses the parsed RequestUri rather than the raw string.
            Dictionary<string, string> persistheaders = getPersistHeaders(request.RequestUri.ToString());
            if (persistheaders != null && persistheaders.Count > 0) {
                foreach (String key in persistheaders.Keys) {
                    addRequestHeader(request, key, persistheaders[key]);
                }
            }
            // Per-call headers are added after persistent ones. If both name the same header,
            // Headers.Add appends the second value to the first, comma-separated, rather than
            // replacing it.
            if (reqHeaders != null && reqHeaders.Count > 0) {
                foreach (string key in reqHeaders.Keys) {
                    addRequestHeader(request, key, reqHeaders[key]);
                }
            }

            // The request is returned unsent. Nothing reaches the network until its request stream
            // or response is asked for.
            return request;
        }

        /// <summary>
        /// 处理HTTP响应结果
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static KHttpResponse handleResponse(HttpWebRequest req) {
            HttpWebResponse response;

            try {
                // GetResponse throws WebException for 4xx and 5xx statuses. The response carried
                // in that exception is used, so callers get those statuses as ordinary results.
                response = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) {
                // When there is no response, such as on a timeout or a refused connection,
                // ex.Response is null and the KHttpResponse constructor throws instead.
                response = (HttpWebResponse)ex.Response;
            }
            return new KHttpResponse(req, response);
        }

        /// <summary>
        /// 发送HTTP请求数据
        /// </summary>
        /// <param name="httpWebRequest"></param>
        /// <param name="byteBody"></param>
        public static void sendRequestBody(HttpWebRequest httpWebRequest, byte[] byteBody) {
            // Opening the request stream sends the headers, and it throws outside the try if the
            // connection fails.
            Stream postStream = httpWebRequest.GetRequestStream();
            try {
                postStream.Write(byteBody, 0, byteBody.Length);
            }
            catch (Exception) {
            }
            finally {
                if (postStream != null) {
                    // Closing completes the body before handleResponse asks for the reply.
                    postStream.Close();
                }
            }
        }

        /// <summary>
        /// 将HTTP头域添加到HTTP请求信息中
        /// </summary>
        /// <param name="httpWebRequest"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void addRequestHeader(HttpWebRequest httpWebRequest, string key, string value) {
            try {
                // Headers.Add refuses restricted names such as Range or User-Agent, which
                // HttpWebRequest expects to be set through its properties.
                httpWebRequest.Headers.Add(key, value);
            }
            catch (Exception) {
                // The fallback calls the collection's non-public AddWithoutValidate method by
                // reflection, which stores the header without that check.
                System.Reflection.MethodInfo mi = httpWebRequest.Headers.GetType().GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                mi.Invoke(httpWebRequest.Headers, new string[] { key, value });
            }

        }

        /// <summary>
        /// 发送HTTP POST请求.将请求参数封装为<code>application/json</code>文档正文提交
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <param name="jsonBody">请求体JSON</param>
        /// <param name="reqHeaders">请求头</param>
        /// <returns>返回响应对象
        /// </returns>
        public static KHttpResponse doPostJson(string url,
            string jsonBody, Dictionary<string, string> reqHeaders,
            int connectTimeout, int readTimeout) {
            string ctype = "application/json;charset=utf-8";
            HttpWebRequest req = getHttpRequest(url, "post", ctype, reqHeaders, connectTimeout, readTimeout);
            // A null or empty jsonBody writes no body at all, not even an empty one, unlike the
            // else branch in doPost.
            if (jsonBody != null && jsonBody.Length > 0) {
                byte[] bytes = Encoding.UTF8.GetBytes(jsonBody.ToString());
                sendRequestBody(req, bytes);
            }
            return handleResponse(req);
        }

    }
}

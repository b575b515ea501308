/*
 * Wraps one HttpWebResponse together with the request that produced it, and gives access to its
 * status, headers and body. A missing response is refused at construction, so the methods use
 * m_response without checks. getResponseString reads the body through getResponseStream and turns
 * known error statuses into exceptions that carry the body text.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace com.zalsalio.kabala
{
    class KHttpResponse
    {
        private HttpWebResponse m_response = null;
        private HttpWebRequest m_request = null;
        /// <summary>
        /// handleResponse passes null when a request failed without any HTTP reply, such as on a
        /// timeout, and this surfaces as a plain Exception.
        /// </summary>
        public KHttpResponse(HttpWebRequest request, HttpWebResponse response) {
            if (response == null) {
                throw new Exception("服务器无响应!");
            }
            m_response = response;
            m_request = request;
        }

        /// <summary>
        /// 获取HTTP状态码.
        /// </summary>
        /// <returns></returns>
        public int getStatusCode() {
            // Converts the status enum to its number, so NotFound gives 404.
            return Convert.ToInt32(m_response.StatusCode);
        }

        /// <summary>
        /// 获取HTTP头部域.
        /// </summary>
        /// <param name="header">名字</param>
        /// <returns></returns>
        public String getHeader(string header) {
            // Returns null when the header is absent.
            return m_response.Headers[header];
        }

        /// <summary>
        /// 获取所有返回头.
        /// </summary>
        /// <returns></returns>
        public string[] getHeaderKeys() {
            return m_response.Headers.AllKeys;
        }

        /// <summary>
        /// 获取HTTP内容流.
        /// </summary>
        /// <returns></returns>
        public Stream getResponseStream() {
            // Each call gets the body stream from the response again, and the request is passed
            // along to ClosableStream.
            return new ClosableStream(m_response.GetResponseStream(), m_request);
        }

        /// <summary>
        /// 处理响应结果.
        /// </summary>
        /// <returns>返回字符串</returns>
        public string getResponseString() {
            string result = "";
            StreamReader reader = null;
            Stream stream = null;
            Exception ex = null;

            try {
                int statusCode = getStatusCode();
                string errorinfo = "";
                // Only the listed 4xx and 5xx codes count as errors. Any other status, such as 409
                // or a redirect, returns its body normally.
                switch (statusCode) {
                    case 400:
                        errorinfo = "错误的请求(400)";
                        break;
                    case 401:
                        errorinfo = "授权可能过期,请重新登录(401)";
                        break;
                    case 403:
                        errorinfo = "拒绝访问(403)";
                        break;
                    case 404:
                        errorinfo = "请求的地址不存在(404)";
                        break;
                    case 405:
                        errorinfo = "服务器请求方法未实现(405)";
                        break;
                    case 408:
                        errorinfo = "请求超时(408)";
                        break;
                    case 500:
                        errorinfo = "服务器内部错误(500)";
                        break;
                    case 501:
                        errorinfo = "服务未实现(501)";
                        break;
                    case 502:
                        errorinfo = "网关错误(502)";
                        break;
                    case 503:
                        errorinfo = "服务不可用(503)";
                        break;
                    case 504:
                        errorinfo = "网关超时(504)";
                        break;
                    case 505:
                        errorinfo = "HTTP版本不受支持(505)";
                        break;
                    default:
                        break;
                }
                stream = getResponseStream();
                reader = new StreamReader(stream, Encoding.UTF8);
                // The body is read before the status check so that it can be attached to the
                // error.
                result = reader.ReadToEnd().Trim();

                if (errorinfo != null && errorinfo.Length > 0) {
                    // For example, a 404 whose body is missing throws the bracketed 404 text
                    // followed by missing.
                    throw new Exception("[" + errorinfo + "]" + result);
                }
                return result;
            }

            catch (Exception ee) {
                // A read failure and the status exception both land here, and the exception is
                // rethrown once the stream and reader are closed.
                ex = ee;
            }
            finally {
                // Each close has its own try, so a failure closing one does not stop the other.
                try {
                    if (stream != null) {
                        stream.Close();
                    }
                }
                catch (Exception) { }
                
                try {
                    if (reader != null) {
                        reader.Close();
                    }
                }
                catch (Exception) { }
                
            }
            
            if (ex != null) {
                throw ex;
            }
            return result;
        }

        
    }
}

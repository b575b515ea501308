/*
 * Wraps one HttpWebResponse together with the request that produced it, and exposes the status
 * code, headers and body. KHttpClient.handleResponse builds it for both success and error replies,
 * so getResponseString is where selected 4xx and 5xx codes become exceptions. Body access goes
 * through ClosableStream, which is given both the response stream and the request.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace com.zalsalio.kabala.commons
{
    public class KHttpResponse
    {
        private HttpWebResponse m_response = null;
        private HttpWebRequest m_request = null;

        public KHttpResponse(HttpWebResponse response,HttpWebRequest request)
        {
            m_response = response;
            m_request = request;
        }

        /// <summary>
        /// 获取http响应的状态码
        /// </summary>
        /// <returns></returns>
        public int getStatusCode()
        {
            // Converts the HttpStatusCode enum to its number; for example, HttpStatusCode.NotFound
            // gives 404.
            return Convert.ToInt32(m_response.StatusCode);
        }

        /// <summary>
        /// 获取http的header
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public string getHeader(string header)
        {
            // Returns null when the response has no header with that name.
            return m_response.Headers[header];
        }

        /// <summary>
        /// 获取所有的http header名称
        /// </summary>
        /// <returns></returns>
        public string[] getHeaderKeys()
        {
            return m_response.Headers.AllKeys;
        }

        /// <summary>
        /// 获取响应对象中的请求的流对象，调用方要关闭流
        /// </summary>
        /// <returns></returns>
        public Stream getResponseStream()
        {
            // Each call asks the response for its stream again and wraps it together with the
            // request.
            return new ClosableStream(m_response.GetResponseStream(), m_request);
        }

        /// <summary>
        /// 获取返回的响应体
        /// </summary>
        /// <returns></returns>
        public string getResponseString()
        {
            var retStr = "";
            StreamReader reader = null;
            Stream stream = null;
            Exception error = null;
            try
            {                
                // Only the codes given a message below make this call throw. 402, 406 and 407, and
                // every code not listed (for example 200, 409 or 429), leave the message empty and
                // return the body.
                var status = this.getStatusCode();
                string errorMessage = "";
                switch(status)
                {
                    case 400:
                        errorMessage = "错误的请求(400)";
                        break;
                    case 401:
                        errorMessage = "授权可能过期,请重新登录(401)";
                        break;
                    case 402:
                        break;
                    case 403:
                        errorMessage = "拒绝访问(403)";
                        break;
                    case 404:
                        errorMessage = "请求的地址不存在(404)";
                        break;
                    case 405:
                        errorMessage = "服务器请求方法未实现(405)";
                        break;
                    case 406:
                        break;
                    case 407:
                        break;
                    case 408:
                        errorMessage = "请求超时(408)";
                        break;
                    case 500:
                        errorMessage = "服务器内部错误(500)";
                        break;
                    case 501:
                        errorMessage = "服务未实现(501)";
                        break;
                    case 502:
                        errorMessage = "网关错误(502)";
                        break;
                    case 503:
                        errorMessage = "服务不可用(503)";
                        break;
                    case 504:
                        errorMessage = "网关超时(504)";
                        break;
                    case 505:
                        errorMessage = "HTTP版本不受支持(505)";
                        break;
                }

                stream = getResponseStream();
                reader = new StreamReader(stream,Encoding.UTF8);
                // The body is decoded as UTF-8 whatever charset the response declares, then
                // trimmed at both ends.
                retStr = reader.ReadToEnd().Trim();
                reader.Close();
                
                if(errorMessage!= null && errorMessage.Length>0)
                {
                    // For example, a 404 whose body is " missing " throws an Exception whose
                    // message is the bracketed 404 text followed by "missing".
                    throw new Exception("["+errorMessage+"]"+retStr);
                }
                return retStr;
            }
            catch (Exception ex)
            {
                // Any failure, including the status exception above, is held here until both
                // closes have run, and is then rethrown at the end.
                error = ex; 
			}
			finally
			{
				// Each close has its own try, so a failure closing the stream doesn't skip closing
				// the reader. Close errors are discarded.
				try 
				{ 
					if(stream!=null) 
						stream.Close(); 
				
				}
				catch (Exception) 
				{ 
		        } 
				try 
				{ 
					if(reader!=null) 
						reader.Close(); 
				
				}
				catch (Exception) 
				{ 
		        } 
			}  
			if(error!=null) 
				throw error ; 
            
            return retStr;
        }
    }
}

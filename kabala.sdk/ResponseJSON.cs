/*
 * Parses server replies that carry code, data, errtip or message. Json2Map splits the top-level
 * JSON object into a map. toDataString and toData both require code to be 0 before returning the
 * data member, as text or as a deserialized T. A non-zero or missing code becomes an Exception
 * with the error text and the code. KabalaException is a separate error type that holds a code, a
 * tip and data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace kabala.sdk
{
    /// <summary>
    /// Kabala错误类型
    /// </summary>
    public class KabalaException : Exception
    {
        public int code{ get; private set;}
        public String errtip { get; private set; }
        public String data { get; private set; }


        public override string ToString()
        {
            return "code:" + code + ";errtip:" + errtip + ";data:" + data;
        }

        /// <summary>
        /// A null errtip or data leaves that property null, and ToString then prints it as empty
        /// text.
        /// </summary>
        public KabalaException(int code, String errtip, String data)
        {
            this.code = code;
            if (errtip != null)
                this.errtip = errtip;
            if (data != null)
                this.data = data;
        }
    }

    /// <summary>
    /// Kabala返回值处理类
    /// </summary>
    public static class ResponseJSON
    {
        /// <summary>
        /// 将Map转换为Json格式,请自行处理异常
        /// </summary>
        /// <param name="map">字典类型入参</param>
        /// <returns></returns>
        public static String Map2Json(Dictionary<String, Object> map)
        {
            return JsonConvert.SerializeObject(map);
        }

        /// <summary>
        /// 将KabalaServer返回值Json文档解析成Map结构
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Dictionary<String, Object> Json2Map(String json)
        {
            // Null or empty input gives null rather than an empty map. Any other text that isn't a
            // JSON object makes JObject.Parse throw.
            if (json == null || json.Length == 0)
                return null;
            Dictionary<String, Object> map = new Dictionary<String, Object>();
            JObject token = JObject.Parse(json);
            IEnumerator<JProperty> keys = token.Properties().GetEnumerator();
            while (keys.MoveNext())
            {
                JProperty key = keys.Current;
                // Values stay as JToken, so ToString on a nested object gives back its JSON text,
                // which callers can parse again with Json2Map.
                map.Add(key.Name, key.Value);
            }
            return map;
        }

        /// <summary>
        /// 提取出data的Json字符串,  当code!=0的时候, 抛出KabalaException
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static String toDataString(String json)
        {
            // An empty answer has no code, so it fails like any answer without one.
            Dictionary<String, Object> map = Json2Map(json) ?? new Dictionary<String, Object>();
            String data = "";
            if (map.ContainsKey("data"))
            {
                data = map["data"].ToString();
            }
            // A missing code stays -1 and so counts as a failure. A code that isn't an integer
            // makes Int32.Parse throw.
            int code = -1;
            if (map.ContainsKey("code"))
            {
                code = Int32.Parse(map["code"].ToString());
            }
            if (code != 0)
            {
                String errtip = "";
                if (map.ContainsKey("errtip"))
                {
                    errtip = map["errtip"].ToString();
                }
                else if (map.ContainsKey("message"))
                {
                    errtip = map["message"].ToString();
                }
                // Example: code 3 with message x and no errtip throws "x[ErrCode=3]". With neither
                // errtip nor message, the default text is used instead.
                if (errtip == null || errtip.Length <= 0)
                    errtip = "请求失败";
                //抛出异常
                throw new Exception(errtip + "[ErrCode=" + code + "]");
            }
            return data;
        }

        /// <summary>
        /// 从传入的json结构中读取data,并将值转成T类型,请自行处理异常. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T toData<T>(String json)
        {
            Dictionary<String, Object> map = Json2Map(json) ?? new Dictionary<String, Object>();
            String data = "";
            if (map.ContainsKey("data"))
            {
                data = map["data"].ToString();
            }
            int code = -1;
            if (map.ContainsKey("code"))
            {
                code = Int32.Parse(map["code"].ToString());
            }
            // This is the same check as in toDataString, so both methods fail with the same
            // message format.
            if (code != 0)
            {
                String errtip = "";
                if (map.ContainsKey("errtip"))
                {
                    errtip = map["errtip"].ToString();
                }
                else if (map.ContainsKey("message"))
                {
                    errtip = map["message"].ToString();
                }
                if (errtip == null || errtip.Length <= 0)
                    errtip = "请求失败";
                //抛出异常
                throw new Exception(errtip + "[ErrCode=" + code + "]");
            }
            if (data == null)
                return default(T);
            // Unlike the code check, a data member that won't deserialize to T gives default(T)
            // instead of an exception. A null result can therefore mean either no value or bad
            // data.
            try
            {
                return JsonConvert.DeserializeObject<T>(data);
            }
            catch (Exception e)
            {
                return default(T);
            }
        }
    }
}

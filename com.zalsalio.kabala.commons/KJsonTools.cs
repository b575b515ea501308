using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.zalsalio.kabala.commons
{
    public class KJsonTools
    {
        public static String Map2Json(Dictionary<String, Object> map)
        {
            return JsonConvert.SerializeObject(map);
        }

        public static String Array2Json(String[] array)
        {
            return JsonConvert.SerializeObject(array);
        }

        /// <summary>
        /// Empty or unreadable text gives null. Values stay JSON tokens, so a nested object or
        /// array prints as JSON text and a plain value as its text.
        /// </summary>
        public static Dictionary<String, Object> Json2Map(String json)
        {
            if (json == null || json.Trim().Length == 0)
            {
                return null;
            }
            try
            {
                Dictionary<String, Object> map = new Dictionary<String, Object>();
                foreach (JProperty property in JObject.Parse(json).Properties())
                {
                    map.Add(property.Name, property.Value);
                }
                return map;
            }
            catch (JsonException e)
            {
                KLogs.error(e, json);
                return null;
            }
        }

        public static String[] Json2Array(String json)
        {
            if (json == null || json.Trim().Length == 0)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<String[]>(json);
        }
    }
}

/*
 * Holds the kabala SDK's data beans: file and folder nodes with their version history, user and
 * tenant details, and upload and download replies. A Node keeps its current version at index 0 of
 * versions. Its datahash and datasize are read from that entry instead of being stored, so they
 * change whenever the list does. Version turns itself into JSON through KJsonTools, and KSpacenode
 * builds on this for its own JSON. Uid, Props, Update, UploadObject, Download and KabalaHelper
 * only hold values.
 */
using System;
using System.Collections.Generic;
using com.zalsalio.kabala.commons;

namespace kabala.sdk.bean
{
    public class Node
    {
        /** 文件逻辑路径 */
        public string path { get; set; }

        /** 文件显示名称:如果为空则取 path 的最后一个字段 */
        public string showpath { get; set; }

        /** 文件创建者ID */
        public string cuser { get; set; }

        /** 文件历史版本  vs[0]是当前版本*/
        public List<Version> versions { get; set; }

        /** 是文件还是文件夹 文件:true */
        public bool isfile { get; set; }

        /** 文件创建时间 */
        public long ctime { get; set; }

        /** 文件变更操作计数  */
        public long cnum { get; set; }

        /** 用户自定义数据 */
        public Dictionary<string, string> meta { get; set; }

        /** 文件内容的校验码: 无版本时该项为空 */
        public string datahash
        {
            // This value is derived, not stored: the empty setter drops any assigned value, so the
            // result depends only on versions[0].
            get { return (versions != null && versions.Count > 0) ? versions[0].datahash : ""; }
            set { }
        }

        /** 文件内容尺寸：无版本时为-1 */
        public long datasize
        {
            // Same rule as datahash: versions with datasize 2048 then 1024 give 2048, and
            // assignments are discarded. KSpacenode formats this value for showsize and copies it
            // to size, so a folder without versions carries -1.
            get { return (versions != null && versions.Count > 0) ? versions[0].datasize : -1; }
            set { }
        }

        public string getShowName()
        {
            // Null and empty showpath are treated alike; either falls back to the name
            // KFileTools.getName takes from path.
            if (showpath == null || showpath.Length==0)
                return KFileTools.getName(path);
            else
                return showpath;
        }
    }

    public class Uid
    {
        public String uid { get; set; }
        public String name { get; set; }
        public String loginid { get; set; }
        public Props props { get; set; }
    }

    public class Props
    {
        public String phone { get; set; }
        public String email { get; set; }
    }

    public class Update
    {
        public String uptoken { get; set; }
        public long partnumber { get; set; }
        public String partmd5 { get; set; }
        public long partsize { get; set; }
    }

    public class UploadObject
    {
        /* 上传令牌 */
        public String uptoken { get; set; }
        /* GET PUT POST 上传资源方式 */
        public String upmethod { get; set; }
        /* 上传连接 curl -X"GET/PUT/POST" 连接地址 */
        public String httpurl { get; set; }
        /* HTTP头部字段 */
        public Dictionary<string, string> httpheaders { get; set; }
        /* 当该Map不为空时 HTTP以表单方式提交 */
        public Dictionary<string, string> httpmultiforms { get; set; }
        /// <summary>
        /// Unlike in Update, these part limits and the expiry arrive as strings, so callers must
        /// parse them before any numeric use.
        /// </summary>
        public String partnumber { get; set; }
        public String partminsize { get; set; }
        public String partmaxsize { get; set; }
        public String datasrv { get; set; }
        public String expiredtime { get; set; }
    }

    /// <summary>
    /// Reply of askdownload: the URL the content is read from.
    /// </summary>
    public class Download
    {
        public String url { get; set; }
    }

    /// <summary>
    /// Helper task data that comes with the login data: the control server, the task's token
    /// service path and the callback path.
    /// </summary>
    public class KabalaHelper
    {
        public String ctrlsrv { get; set; }
        public String tokensrv { get; set; }
        public String callback { get; set; }
    }

    public class UserInfo
    {
        public String tenantid;  //公司id
        public String tenantname;
        public String tenantorg;
        public String sharespaces;
        public String userid;     //用户名
        public String username;
        public String userspace;  //个人空间

        /// <summary>
        /// Joins the fields as key:value pairs separated by semicolons; a null field adds no text
        /// after its key, since string concatenation treats null as empty.
        /// </summary>
        public override String ToString()
        {
            return "tenantid:" + tenantid + ";tenantname:" + tenantname
                    + ";tenantorg:" + tenantorg + ";sharespaces:" + sharespaces
                    + ";userid:" + userid + ";tenantid:" + tenantid
                    + ";username:" + username + ";userspace:" + userspace;
        }
    }

    public class Version
    {
        /** 文件内容校验码 */
        public string datahash { get; set; }

        /** 文件内容尺寸 */
        public long datasize { get; set; }

        /** 创建用户 */
        public string vuser { get; set; }

        /** 显示版本 */
        public string showversion { get; set; }

        /** 创建时间 */
        public long vtime { get; set; }

        /** 文件节点版本 */
        public long version { get; set; }

        /** 用户自有数据 */
        public Dictionary<string, string> vmeta { get; set; }

        public string getShowVersion()
        {
            // A null or empty showversion falls back to the numeric version, so version 3 with no
            // showversion gives "3".
            if (showversion == null || showversion.Length==0)
                return version+"";
            else
                return showversion;
        }

        public string toString()
        {
            // Map2Json gets all seven fields, including nulls and the raw longs;
            // KSpacenode.toString calls this for each version to build its versions array.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("version", version);
            dic.Add("vuser", vuser);
            dic.Add("vtime", vtime);
            dic.Add("datahash", datahash);
            dic.Add("showversion", showversion);
            dic.Add("datasize", datasize);
            dic.Add("vmeta", vmeta);
            return KJsonTools.Map2Json(dic);
        }
    }
}

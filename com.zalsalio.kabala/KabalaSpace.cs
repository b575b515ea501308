using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace com.zalsalio.kabala
{
    /// <summary>
    /// Kabala
    /// Space Disk Operation Interface Call Class
    /// 注：
    /// 定制开发服务器可直接提供本对象的方法，并使用KabalaESS标准路径
    /// 访问场景：
    /// KabalaESS空间中产生数据或者KabalaESS的前端空间目录浏览页面
    /// </summary>
    public class KabalaSpace
    {
        /// <summary>
        /// 获取批量条目集合
        ///
        /// 工作原理：
        /// 接口传入文件或目录路径，获得对应的Entry信息,返回数据的顺序和path路径参数的顺序一致
        /// </summary>
        /// <param name="pathArray">批量条目的指定路径集合</param>
        /// <returns>kerr</returns>
        public static String getnodes(List<string> pathArray)
		{
			// An empty list throws ArgumentOutOfRangeException at pathArray[0]. The first path
			// alone chooses the endpoint, so paths from other spaces still go to that server.
			string pathStr = Newtonsoft.Json.JsonConvert.SerializeObject(pathArray);
			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kgetnodes");
			// The paths travel as a percent-escaped JSON array. Signing decodes them again, so the
			// signature covers the raw JSON text.
			dps.Add("paths", Uri.EscapeDataString(pathStr));
			String req = HttpTools.DoPost(KabalaBase.spacepath2apiurl(pathArray[0]), dps, true);
			return req;
		}

        /// <summary>
        /// 获取批量条目集合
        /// 工作原理：
        /// 接口传入文件或目录路径，获得对应的条目信息,返回数据的顺序和path路径参数的顺序一致
        /// </summary>
        /// <param name="pathArray">批量条目的指定路径集合</param>
        /// <param name="hasmeta">是否返回详细的标签值</param>
        /// <returns>kerr</returns>
        public static String getnodes(List<string> pathArray, bool hasmeta)
		{

			string pathStr = Newtonsoft.Json.JsonConvert.SerializeObject(pathArray);
			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kgetnodes");
			// bool.ToString gives "True"/"False" here, while askupload and submitupload send
			// lowercase.
			dps.Add("hasmeta", hasmeta.ToString());
			dps.Add("paths", Uri.EscapeDataString(pathStr));
			String req = HttpTools.DoPost(KabalaBase.spacepath2apiurl(pathArray[0]), dps, true);
			return req;
		}


        /// <summary>
        /// 目录树形遍历
        /// 获取目录下的文件和子目录清单，描述子目录文件树形结构
        /// 以JSON格式返回指定JSON格式返回
        /// </summary>
        /// <param name="dirpath">管理根目录</param>
        /// <returns></returns>
        public static String treedir(String dirpath)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "ktreedir");
			// A null dirpath throws in EscapeDataString. The same path also selects the API URL.
			dps.Add("dirpath", Uri.EscapeDataString(dirpath));

			String dapi = KabalaBase.spacepath2apiurl(dirpath);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}

		/// <summary>
		/// 目录查询
		/// 查询制定目录的子节点
		/// dirpath 管理子目录
		/// hasdir 是否查询目录
		/// hasfile 是否查询文件
		/// depth 迭代递归查询深度
		/// hasmeta 查询是否携带附加数据元
		/// 以JSON格式返回指定JSON格式返回
		/// </summary>
		/// <returns></returns>
		public static String listdir(String path, bool hasdir, bool hasfile, int depth, bool hasmeta)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "klistdir");
			dps.Add("dirpath", Uri.EscapeDataString(path));
			dps.Add("hasfile", hasfile.ToString());
			dps.Add("hasdir", hasdir.ToString());
			dps.Add("hasmeta", hasmeta.ToString());
			dps.Add("depth", depth.ToString());

			String dapi = KabalaBase.spacepath2apiurl(path);

            String req = HttpTools.DoPost(dapi, dps, true);
            return req;
        }

        /// <summary>
        /// 目录查询
        /// 查询制定目录的子节点
        /// dirpath 管理子目录
        /// hasdir 是否查询目录
        /// hasfile 是否查询文件
        /// depth 迭代递归查询深度
        /// 以JSON格式返回指定JSON格式返回
        /// </summary>
        /// <returns></returns>
        public static String listdir(String path, bool hasdir, bool hasfile, int depth)
        {
            // hasmeta defaults to true.
            return listdir(path, hasdir, hasfile, depth, true);
        }


		/// <summary>
		/// 目录创建
		/// dirpath 创建目录的路径
		/// </summary>
		/// <param name="dirpath"></param>
		/// <returns></returns>
		public static String mkdir(String dirpath)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "domkdirs");
			dps.Add("dirpath", Uri.EscapeDataString(dirpath));

			String dapi = KabalaBase.spacepath2apiurl(dirpath);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}

		/// <summary>
		/// 目录重命名
		/// path 目录路径
		/// rename 重命名名称
		/// </summary>
		/// <param name="path"></param>
		/// <param name="rename"></param>
		/// <returns></returns>
		public static String rename(String path, String rename)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "dorename");
			dps.Add("path", Uri.EscapeDataString(path));
			// The new name is escaped like the path, and the endpoint comes from the original
			// path.
			dps.Add("rename", Uri.EscapeDataString(rename));

			String dapi = KabalaBase.spacepath2apiurl(path);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}

		/// <summary>
		/// 删除文件或目录
		/// </summary>
		/// <param name="pathArray"></param>
		/// <returns></returns>
		public static String deletes(List<String> pathArray)
		{
			string pathStr = Newtonsoft.Json.JsonConvert.SerializeObject(pathArray);
			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "dodeletes");
			dps.Add("paths", Uri.EscapeDataString(pathStr));
			// An empty list throws at pathArray[0]. Only the first path selects the endpoint.
			String req = HttpTools.DoPost(KabalaBase.spacepath2apiurl(pathArray[0]), dps, true);
			return req;
		}


		/// <summary>
		/// 移动
		/// </summary>
		/// <param name="srcpathsList"></param>
		/// <param name="destpathsList"></param>
		/// <returns></returns>
		public static String moves(List<String> srcpathsList, List<String> destpathsList)
		{
			string srcpathsStr = Newtonsoft.Json.JsonConvert.SerializeObject(srcpathsList);
			string destpathsStr = Newtonsoft.Json.JsonConvert.SerializeObject(destpathsList);

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "domoves");
			dps.Add("srcpaths", Uri.EscapeDataString(srcpathsStr));
			dps.Add("destpaths", Uri.EscapeDataString(destpathsStr));

			// Only the first source path chooses the endpoint. Sources and destinations are sent
			// as two separate JSON arrays.
			String dapi = KabalaBase.spacepath2apiurl(srcpathsList[0]);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}

		/// <summary>
		/// 空间内复制文件或目录
		/// </summary>
		/// <param name="pathArray">前后顺序要求和destpath对应</param>
		/// <param name="destdir">目标目录 </param>
		/// <returns></returns>
		public static String copy(List<string> pathArray, string destdir)
		{
            string pathStr = Newtonsoft.Json.JsonConvert.SerializeObject(pathArray);
			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "copy");
			dps.Add("srcpaths", Uri.EscapeDataString((pathStr == null ? "" : pathStr)));
			// A null destdir is sent as an empty string.
			dps.Add("destdir", Uri.EscapeDataString((destdir == null ? "" : destdir)));
			String req = HttpTools.DoPost(KabalaBase.spacepath2apiurl(pathArray[0]), dps, true);
			return req;

		}


		/// <summary>
		/// moid 操作对象
		/// metajson 标签数据
		/// 返回设置结果
		/// </summary>
		/// <param name="path"></param>
		/// <param name="metajson"></param>
		/// <returns></returns>
		public static String setmeta(string path, string metajson)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "dosetmetas");
			// A single path goes under the key "paths", not a JSON array.
			dps.Add("paths", Uri.EscapeDataString(path == null ? "" : path));
			// metajson is escaped like every other value. The signature covers its
			// percent-decoded form, and a null value is left out of it.
			dps.Add("meta", Uri.EscapeDataString(metajson == null ? "" : metajson));

			String dapi = KabalaBase.spacepath2apiurl(path);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}

		/// <summary>
		/// 下载字节流
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="versionDatahash"></param>
		/// <param name="downfilename"></param>
		/// <param name="downmimetype"></param>
		/// <param name="expired"></param>
		/// <param name="hopesrvs"></param>
		/// <returns></returns>
		public static String askdownload(string filepath, string versionDatahash, string downfilename, string downmimetype, string expired, string hopesrvs)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kaskdownload");
			// filepath must be non-null. The optional arguments below become empty strings, which
			// signing leaves out.
			dps.Add("filepath", Uri.EscapeDataString(filepath));
			dps.Add("expiredsecond", Uri.EscapeDataString(expired == null ? "" : expired));
			dps.Add("hopesrvs", Uri.EscapeDataString(hopesrvs == null ? "" : hopesrvs));
			dps.Add("datahash", Uri.EscapeDataString(versionDatahash == null ? "" : versionDatahash));

			dps.Add("downfilename", Uri.EscapeDataString(downfilename == null ? "" : downfilename));
			dps.Add("downmimetype", Uri.EscapeDataString(downmimetype == null ? "" : downmimetype));

			String dapi = KabalaBase.spacepath2apiurl(filepath);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}


		/// <summary>
		/// filepath 文件路径
		/// filemd5 文件MD5值
		/// filesize 文件尺寸
		/// chunksize 文件分块
		/// hopesrvs 上传源
		/// expiredsecond 上传超时时间
		/// iscreatefile 是否创建文件
		/// iscreateversion 是否创建文件版本（是否快速秒传）
		/// 
		/// 申请文件上传
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="filemd5"></param>
		/// <param name="filesize"></param>
		/// <param name="chunksize"></param>
		/// <param name="expiredsecond"></param>
		/// <param name="hopesrvs"></param>
		/// <param name="iscreatefile"></param>
		/// <param name="iscreateversion"></param>
		/// <returns></returns>
		public static String askupload(string filepath, string filemd5, long filesize, long chunksize, int expiredsecond, string hopesrvs, bool iscreatefile, bool iscreateversion, string baseUrl)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kaskupload");
			dps.Add("filepath", Uri.EscapeDataString(filepath));
			dps.Add("filemd5", Uri.EscapeDataString(filemd5 == null ? "" : filemd5));
			// Sizes are sent as decimal text with no range check here.
			dps.Add("filesize", Uri.EscapeDataString(filesize.ToString()));
			dps.Add("chunksize", Uri.EscapeDataString(chunksize.ToString()));
			dps.Add("hopesrvs", Uri.EscapeDataString(hopesrvs == null ? "" : hopesrvs));
			// Booleans are lowercased to "true"/"false".
			dps.Add("iscreatefile", Uri.EscapeDataString(iscreatefile.ToString().ToLower()));
			dps.Add("iscreateversion", Uri.EscapeDataString(iscreateversion.ToString().ToLower()));
			dps.Add("expiredsecond", Uri.EscapeDataString(expiredsecond.ToString()));
			// A null baseUrl is sent as an empty string.
			dps.Add("baseurl", Uri.EscapeDataString(baseUrl == null ? "" : baseUrl));

			String dapi = KabalaBase.spacepath2apiurl(filepath);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}


		/// <summary>
		/// 传输指定分块
		/// 
		/// partnumber 文件分块号 ，分块必须从1开始计数
		/// uptoken 上传校验码，由askupload接口动态生成
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="uptoken"></param>
		/// <param name="partnumber"></param>
		/// <returns></returns>
		public static String exchangeupload(string filepath, string uptoken, int partnumber, string baseUrl)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kexchangeupload");
			dps.Add("uptoken", Uri.EscapeDataString(uptoken));
			dps.Add("partnumber", Uri.EscapeDataString(partnumber.ToString()));

			// Unlike askupload, a null baseUrl or uptoken throws here.
			dps.Add("baseurl", Uri.EscapeDataString(baseUrl));


			String dapi = KabalaBase.spacepath2apiurl(filepath);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}

		/// <summary>
		/// 查询已经上传的分块数据
		/// filepath 文件记录管理路径
		/// uptoken  上传校验码
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="uptoken"></param>
		/// <returns></returns>
		public static String queryuploaded(string filepath, string uptoken)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kqueryuploaded");
			// filepath only selects the endpoint and is not sent.
			dps.Add("uptoken", Uri.EscapeDataString(uptoken));

			String dapi = KabalaBase.spacepath2apiurl(filepath);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}


		/// <summary>
		/// 提交已经上传的文件分块
		/// filepath 文件记录管理路径
		/// uptoken  上传校验码
		/// iscreatefile 是否创建文件
		/// iscreateversion 是否创建文件版本
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="uptoken"></param>
		/// <param name="iscreatefile"></param>
		/// <param name="iscreateversion"></param>
		/// <returns></returns>
		public static String submitupload(string filepath, string uptoken, bool iscreatefile, bool iscreateversion)
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "ksubmitupload");
			dps.Add("filepath", Uri.EscapeDataString(filepath));
			dps.Add("uptoken", Uri.EscapeDataString(uptoken));
			dps.Add("iscreatefile", Uri.EscapeDataString(iscreatefile.ToString().ToLower()));
			dps.Add("iscreateversion", Uri.EscapeDataString(iscreateversion.ToString().ToLower()));

			String dapi = KabalaBase.spacepath2apiurl(filepath);
			String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}
        


		/// <summary>
		/// 当前用户子空间下同步日志和锁 ，更新走WEBSocket推送
        /// </summary>
        /// <returns></returns>
        public static String getServerSyncLog()
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kgetserversynclogs");

            // Not tied to a space: this always posts to baseServer plus a fixed path, whatever the
            // space API settings are.
            String dapi = KabalaBase.baseServer + "/zalsalio/api/web/api/space";
            String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}
        
        /// <summary>
		/// 当前用户子空间下同步日志和锁 ，更新走WEBSocket推送
        /// </summary>
        /// <returns></returns>
        public static String getAllLockPath()
		{

			Dictionary<String, object> dps = new Dictionary<string, object> { };
			dps.Add("op", "kgetlockpaths");

            String dapi = KabalaBase.baseServer + "/zalsalio/api/web/api/space";
            String req = HttpTools.DoPost(dapi, dps, true);
			return req;
		}

       
        /// <summary>
		/// 获取服务器端客户端版本信息
        /// </summary>
        /// <returns></returns>
        public static String getKabalaExplorerUrl()
		{

            String dapi = KabalaBase.baseServer + "/zalsalio/api/web/api/kabalaexplorer";
            // With a null payload, the signature covers the path alone, such as
            // "/zalsalio/api/web/api/kabalaexplorer" when baseServer has no path of its own.
            String req = HttpTools.DoPost(dapi, null, true);
			return req;
		}
	}

}

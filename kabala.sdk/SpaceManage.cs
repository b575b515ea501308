using System;
using System.Collections.Generic;
using kabala.sdk.bean;
using com.zalsalio.kabala;

namespace kabala.sdk
{

    /// <summary>
    /// 空间操作
    /// </summary>
    public class SpaceManage
    {
        /// <summary>
        /// 找到所有空间列表
        /// </summary>
        /// <returns></returns>
        public static List<Space> findincludappspaces()
        {
            // Every call asks KabalaBase afresh; callers that loop over spaces repeat this lookup.
            return KabalaBase.getincludappspaces();
        }


        /// <summary>
        /// App转Space,(似乎服务器暫未提供該功能,待確認)
        /// </summary>
        /// <param name="space"></param>
        /// <returns></returns>
        public static App space2app(Space space)
        {
            return KabalaBase.findapp(space.appid);
        }

        /// <summary>
        /// 批量获取文件节点详情
        /// </summary>
        /// <param name="pathArray">路径数据</param>
        /// <returns></returns>
        public static List<Node> getnodes(List<String> pathArray)
        {
            try
            {
                // All errors, including server error codes, become null, so callers cannot tell
                // failure from "no such node".
                String data = KabalaSpace.getnodes(pathArray);
                if (data == null || data.Length == 0)
                {
                    return null;
                }
                return ResponseJSON.toData<List<Node>>(data);
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// 批量获取文件节点详情
        /// </summary>
        /// <param name="pathArray">路径数据</param>
        /// <param name="hasmeta">是否要获取meta数据</param>
        /// <returns></returns>
        public static List<Node> getnodes(List<String> pathArray, bool hasmeta)
        {
            try
            {
                // Same null-on-any-error rule as the overload without meta.
                String data = KabalaSpace.getnodes(pathArray, hasmeta);
                if (data == null || data.Length == 0)
                {
                    return null;
                }
                return ResponseJSON.toData<List<Node>>(data);
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// 获取单个文件节点详情
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Node getnode(String path)
        {
            try
            {
                List<String> paths = new List<string>();
                paths.Add(path);
                // Wraps the one path in a list and returns the first node; null if nothing came
                // back or any step failed.
                List<Node> nodes = getnodes(paths);
                if (nodes == null || nodes.Count <= 0)
                {
                    return null;
                }
                return nodes[0];
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 查看目录明细
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<Node> listdir(String path)
        {
            try
            {
                // The flags true, true, 1 are passed as given; the overload below adds only the
                // meta flag.
                String data = KabalaSpace.listdir(path, true, true, 1);
                return ResponseJSON.toData<List<Node>>(data);
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// 查看目录明细
        /// </summary>
        /// <param name="path"></param>
        /// <param name="hasmeta">返回值节点是否要包含元数据</param>
        /// <returns></returns>
        public static List<Node> listdir(String path, bool hasmeta)
        {
            try
            {
                // Errors are swallowed and reported as null, as in the overload above.
                String data = KabalaSpace.listdir(path, true, true, 1, hasmeta);
                return ResponseJSON.toData<List<Node>>(data);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 简单的创建目录
        /// </summary>
        /// <param name="dirpath"></param>
        /// <returns></returns>
        public static bool mkdir(String dirpath)
        {
            // Server errors surface as exceptions from toDataString; true is returned only when
            // the call succeeded.
            String data = KabalaSpace.mkdir(dirpath);
            ResponseJSON.toDataString(data);//只是检测业务是否成功,而返回结果没有意义
            return true;
        }

        /// <summary>
        /// 文件/目录改名
        /// </summary>
        /// <param name="path">原始路径</param>
        /// <param name="rename">新名字</param>
        /// <returns></returns>
        public static bool rename(String path, String rename)
        {
            // As with mkdir, failure throws and success always returns true.
            String data = KabalaSpace.rename(path, rename);
            ResponseJSON.toDataString(data);//只是检测业务是否成功,而返回结果没有意义
            return true;
        }

        /// <summary>
        /// 彻底删除文件/目录
        /// </summary>
        /// <param name="pathArray"></param>
        /// <returns></returns>
        public static bool deletes(List<String> pathArray)
        {
            // Failure throws; a return value is always true.
            String data = KabalaSpace.deletes(pathArray);
            ResponseJSON.toDataString(data); //只是检测业务是否成功,而返回结果没有意义
            return true;

        }

        /// <summary>
        /// 移动一批文件/目录, 也可以用作给文件/目录改名, (注意路径格式和JavaAPi的区别)
        /// </summary>
        /// <param name="pathArray"></param>
        /// <param name="destdir"></param>
        /// <returns></returns>
        public static bool moves(List<String> pathArray, List<String> destdir)
        {
            // Failure throws; a return value is always true.
            String data = KabalaSpace.moves(pathArray, destdir);
            ResponseJSON.toDataString(data); //只是检测业务是否成功,而返回结果没有意义
            return true;
        }

        /// <summary>
        /// 复制一批文件/目录, 目前只支持同一个空间的相互复制
        /// </summary>
        /// <param name="pathArray"></param>
        /// <param name="destArray"></param>
        /// <returns></returns>
        public static bool copy(List<String> pathArray, List<String> destArray)
        {
            // Failure throws; a return value is always true.
            String data = KabalaSpace.copy(pathArray, destArray[0]);
            ResponseJSON.toDataString(data); //只是检测业务是否成功,而返回结果没有意义
            return true;
        }


        /**
         * 修改元数据
         * @param path
         *            路径
         * @param metajson
         *            元数据明细
         * @return
         * @throws Exception
         */
        public static Node setmeta(String path, String metajson)
        {
            // Returns the updated node; an unparseable reply gives null rather than an error.
            String data = KabalaSpace.setmeta(path, metajson);
            return ResponseJSON.toData<Node>(data);
        }

        /**
         * 以树的形式返回指定路径的JSON明细
         * @param dirpath
         * @return
         * @throws Exception
         */
        public static String treedir(String dirpath)
        {
            // Returns the server text unchecked, so an error response comes back as if it were
            // data.
            return KabalaSpace.treedir(dirpath);
        }

        /**
        * 获取文件下载地址
        * @param filepath				下载的源文件路径(云端路径)
        * @param versionDatahash		指定的历史版本号,null或“”表示最新版
        * @param downfilename			文件另存为的名称
        * @param downmimetype			文件内容类型
        * @param expired				下载路径失效时长
        * @param hopesrvs				偏好下载存储服务器(设置在机型服务器的标识),可以不传如果不关心将下载到那个服务器
        * @return
        * @throws Exception
        */
        public static String askdownload(String filepath,//下载的源文件路径
                                        String versionDatahash,  //指定的历史版本号,null或“”表示最新版
                                        String downfilename, //文件另存为的名称
                                        String downmimetype,  //文件内容类型
                                        String expired, //下载路径失效时长
                                        String hopesrvs  //偏好下载存储服务器(设置在机型服务器的标识),可以不传如果不关心将下载到那个服务器
            )
        {
            // Server errors throw from toData; an unparseable reply makes dl null and the next
            // line throw.
            String data = KabalaSpace.askdownload(filepath, versionDatahash, downfilename, downmimetype, expired, hopesrvs);
            Download dl = ResponseJSON.toData<Download>(data);
            return dl.url;
        }



        ///**
        //* 文件上传 申请上传数据
        //* @param filepath 远端文件路径
        //* @param filemd5 MD5
        //* @param filesize 文件长度
        //* @param chunksize 每次块大上传大小
        //* @param expiredSecond 申请过期时长
        //* @param hopesrvs 偏好服务器
        //* @param iscreate 申请过程中是否创建文件节点
        //* @return
        //*/
        public static UploadObject askupload(String filepath, String filemd5, long filesize, long chunksize, int expiredSecond, String hopesrvs, bool iscreatefile, bool iscreateversion, String baseUrl)
        {
            // Returns null if the upload reply cannot be parsed; server error codes throw.
            String data = KabalaSpace.askupload(filepath, filemd5, filesize, chunksize, expiredSecond, hopesrvs, iscreatefile, iscreateversion, baseUrl);
            return ResponseJSON.toData<UploadObject>(data);
        }

        /// <summary>
        /// 文件上传 数据分块上报完成后通知服务器进行校验
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="uptoken"></param>
        /// <param name="partnumber"></param>
        /// <returns></returns>
        public static UploadObject exchangeupload(String filepath, String uptoken, int partnumber, String baseUrl)
        {
            // Server error codes throw; an unparseable reply returns null.
            String data =
                KabalaSpace.exchangeupload(filepath, uptoken, partnumber, baseUrl);
            return ResponseJSON.toData<UploadObject>(data);
        }

        /// <summary>
        /// 文件上传 查看批量数据上传情况 响应结果中会包含每块的消息头和块文件签名,便于各个进程的数据块对比校验
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="uptoken"></param>
        /// <returns></returns>
        public static List<Update> queryuploaded(String filepath, String uptoken)
        {
            // The list holds one entry per reported chunk; null if the reply cannot be parsed.
            String data = KabalaSpace.queryuploaded(filepath, uptoken);
            return ResponseJSON.toData<List<Update>>(data);
        }

        /// <summary>
        /// 文件上传 主动提交完成通知
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="uptoken"></param>
        /// <param name="iscreatefile"></param>
        /// <param name="iscreateversion"></param>
        /// <returns></returns>
        public static bool submitupload(String filepath, String uptoken, bool iscreatefile, bool iscreateversion)
        {
            // Only success is checked; the reply's data is discarded.
            String data =
                KabalaSpace.submitupload(filepath, uptoken, iscreatefile, iscreateversion);
            ResponseJSON.toDataString(data);
            return true;
        }
	


        /// <summary>
        /// 授权方单个授权的同步情况
        /// </summary>
        /// <returns></returns>
        public static String getServerSyncLog()
        {
            String text = "";
            try
            {
                text = KabalaSpace.getServerSyncLog();
            }
            catch (Exception e)
            {
                // On failure the exception message is returned instead, cut to start at its first
                // "{" when it holds JSON text.
                text = e.Message;
                if (text.Contains("{"))
                {
                    text = text.Substring(text.IndexOf("{"));
                }
            }
            return text;
        }

        /// <summary>
        /// 获取所有授权应用下全部被锁定的节点
        /// </summary>
        /// <returns></returns>
        public static String[] getAllLockPath()
        {
            // Null when the reply data cannot be read as a string array.
            String data = KabalaSpace.getAllLockPath();
            return ResponseJSON.toData<String[]>(data);
        }

        public static String test(String url)
        {
            // Posts with no form data; the meaning of the final true flag rests with HttpTools.
            return com.zalsalio.kabala.HttpTools.DoPost(url, null, true);
        }

        /**
     	 * 获取http形式的Kabala浏览页面地址<br/>
     	 * --需要和Kabala持续握手，阻塞方法，建议使用内存cache第一次获取的token避免对sdk造成灾难
     	 * @return
     	 */
        public static String getKabalaExplorerUrl()
        {
            // Each call contacts the server and blocks; failure throws from toDataString.
            return ResponseJSON.toDataString(KabalaSpace.getKabalaExplorerUrl());
        }
    }
}

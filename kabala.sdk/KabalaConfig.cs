/*
 * Wraps the access settings held in KabalaBase. setaccess stores the server and the access,
 * GetAccess and getAccessExt read the stored accessdata back, and testaccess tries them with one
 * directory listing.
 */
using System;
using System.Collections.Generic;


namespace kabala.sdk
{
    /// <summary>
    /// 配置相关
    /// </summary>
    public class KabalaConfig
    {
        /// <summary>
        /// 设置服务器
        /// </summary>
        /// <param name="rootserver">服务器地址</param>
        /// <param name="access">授权内容</param>
        public static void setaccess(string rootserver, com.zalsalio.kabala.Access access)
        {
            com.zalsalio.kabala.KabalaBase.setaccesskey(rootserver, access);
        }

        /// <summary>
        /// 获取授权内容
        /// </summary>
        /// <returns></returns>
        public static com.zalsalio.kabala.Access GetAccess()
        {
            return com.zalsalio.kabala.KabalaBase.accessdata;
        }

        /// <summary>
        /// 简单的测试授权是否可用
        /// </summary>
        public static void testaccess()
        {
            List<com.zalsalio.kabala.Space> spaces = SpaceManage.findincludappspaces();
            // Only the first space's root is listed, because of the break below, and the result is
            // discarded. With no spaces, no request is made.
            for (int i = 0; i < spaces.Count; i++)
            {
                com.zalsalio.kabala.KabalaSpace.listdir(spaces[i].spaceroot, true, true, 1);
                break;
            }
        }

        /// <summary>
        /// 返回授权额外扩展项数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static object getAccessExt(String key)
        {
            var dict = com.zalsalio.kabala.KabalaBase.accessdata.ext;
            // Null comes back when ext is null, when the key is absent, and when the stored value
            // is null, so a caller can't tell these cases apart.
            if (dict != null && dict.ContainsKey(key))
            {
                return dict[key];
            }

            return null;
        }
    }
}

/*
 * Looks up user display names from a user list that is fetched from KabalaUser and kept in
 * KCacheTools. alluserdatas is the one source that getNameByUid reads, so repeated lookups within
 * the cache lifetime make no new request.
 */
using System;
using System.Collections.Generic;
using com.zalsalio.kabala.commons;
using kabala.sdk.bean;

namespace kabala.sdk
{
    public class KUser
    {
        /// <summary>
        /// 获取整棵树
        /// </summary>
        /// <returns></returns>
        public static List<Uid> alluserdatas()
        {
            if (KCacheTools.containsCache("kabala.alluserdatas"))
            {
                return (List<Uid>)KCacheTools.getCache("kabala.alluserdatas");
            }
            else
            {
                String rtx = com.zalsalio.kabala.KabalaUser.alluserdatas();
                List<Uid> rtuids = ResponseJSON.toData<List<Uid>>(rtx);
                // The list is stored with the lifetime 180 as passed to KCacheTools. A failing
                // reply throws in toData before anything is cached.
                KCacheTools.setCache("kabala.alluserdatas", rtuids, 180);
                return rtuids;
            }

        }

        public static String getNameByUid(String uid)
        {
            List<Uid> uids = alluserdatas();
            for (int i = 0; i < uids.Count; i++)
            {
                Uid tempUid = uids[i];
                if (tempUid.uid.Equals(uid))
                {
                    return tempUid.name;
                }
            }
            // If no entry matches, the uid itself is returned. Otherwise the first match wins.
            return uid;
        }
    }

   
}

/*
 * Named in-memory caches built on System.Runtime.Caching. Two shared static dictionaries are keyed
 * by library name: caches holds the MemoryCache for each library, and cacheTimeout holds its
 * expiry in seconds. A named library must be passed to registerCache before setMyCache can use it;
 * otherwise setMyCache throws, while the read, contains and remove methods return null or false,
 * or do nothing. The quick-use methods at the end target a default library that maps to
 * MemoryCache.Default, created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;


namespace com.zalsalio.kabala.commons
{
    public class KCacheTools
    {
        /**
         *   缓存模块，采用C#的Cache管理机制
         * */
        public static Dictionary<String, ObjectCache> caches = new Dictionary<String, ObjectCache>();
        public static Dictionary<String, long> cacheTimeout = new Dictionary<String, long>();

        private static String defaultCacheName = "default.cache.kabala";




        /**
         * 注册一个新的缓存库
         * 2014-07-29 22:59
         * */
        public static void registerCache(String lib, long expireTimeout)
        {
            // Registering an existing name keeps its cache and entries and only replaces the
            // timeout. Remove comes before Add because Dictionary.Add throws on a duplicate key.
            if (caches.ContainsKey(lib))
            {
                cacheTimeout.Remove(lib);
                cacheTimeout.Add(lib, expireTimeout);
            }
            else
            {
                // Each registered name gets its own MemoryCache. Registering defaultCacheName this
                // way would also replace MemoryCache.Default for the quick-use methods, because
                // getDefaultCache only adds its entry when the name is absent.
                ObjectCache cache = new MemoryCache(lib);
                caches.Add(lib, cache);
                cacheTimeout.Remove(lib);
                cacheTimeout.Add(lib, expireTimeout);
            }
        }
        /**
         * 获取默认的缓存库
         * */
        private static ObjectCache getDefaultCache()
        {

            // Lazily maps the default name to the process-wide MemoryCache.Default.
            if (!caches.ContainsKey(defaultCacheName))
            {
                ObjectCache cache = MemoryCache.Default;
                caches.Add(defaultCacheName, cache);
            }
            return caches[defaultCacheName];


        }
        /**
         * 获取指定的缓存库
         * 2014-07-29
         * */
        private static ObjectCache getCacheLib(String lib)
        {
            // lib must not be null, because Equals is called on it.
            if (lib.Equals(defaultCacheName))
            {
                return getDefaultCache();
            }
            else if (caches.ContainsKey(lib))
            {
                return caches[lib];
            }
            else
            {
                return null;
            }

        }
        /**
         * 获取指定的缓存库的超时设置，单位 秒
         * 2014-07-30 ，如果未设置，返回 0
         * */
        private static long getCacheTimeout(String lib)
        {

            // An unregistered library, including the default one unless registered, gives 0, which
            // setMyCache treats as "no timeout".
            if (cacheTimeout.ContainsKey(lib))
            {
                return cacheTimeout[lib];
            }
            else
            {
                return 0;
            }

        }

        /**
         * 添加或设置指定cache库的值
         * 2014-07-29
         * */
        public static void setMyCache(String lib, String key, object value)
        {
            ObjectCache cache = getCacheLib(lib);
            if (cache == null)
            {
                throw new Exception("no cache lib!");
            }
            long timeout = getCacheTimeout(lib);

            CacheItemPolicy policy = new CacheItemPolicy()
            {
                AbsoluteExpiration = DateTime.Now.AddSeconds(0)
            };


            // The timeout from registerCache sets an absolute expiry, for example 60 gives now +
            // 60 s. A timeout of 0 or less falls through to one year (3600 × 24 × 365 = 31,536,000
            // s). Set replaces any existing value and policy stored under the key.
            if (timeout > 0)
            {
                policy = new CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTime.Now.AddSeconds(timeout)
                };
                cache.Set(key, value, policy);
            }
            else
            {
                policy = new CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTime.Now.AddSeconds(3600 * 24 * 365)
                };
                cache.Set(key, value, policy);
            }

        }
        /**
         * 获取指定的缓存库的值
         * 2014-07-29
         * */
        public static Object getMyCache(String lib, String key)
        {
            ObjectCache cache = getCacheLib(lib);
            if (cache == null)
            {
                return null;
            }
            else
            {
                // Get returns null both for a missing key and for an expired one.
                return cache.Get(key);
            }
        }
        /**
         * 获取指定的缓存库的键集合
         * 2014-07-29
         * */
        public static List<String> getMyCacheKeys(String lib)
        {
            ObjectCache cache = getCacheLib(lib);
            if (cache == null)
            {
                return null;
            }
            else
            {
                // Enumerating an ObjectCache yields key/value pairs; ToList takes a snapshot, so
                // later changes do not affect the returned list.
                return cache.Select(keyValuePair => keyValuePair.Key).ToList();
            }
        }
        /**
         * 获取指定的缓存库的值集合
         * 2014-07-29
         * */
        public static List<Object> getMyCacheValues(String lib)
        {
            ObjectCache cache = getCacheLib(lib);
            if (cache == null)
            {
                return null;
            }
            else
            {
                return cache.Select(keyValuePair => keyValuePair.Value).ToList();
            }
        }


        /**
         * 删除指定的缓存库的键
         * 2014-07-29
         * */
        public static void removeMyCacheKeys(String lib)
        {
            // Removes every key present when the snapshot is taken, which empties the library;
            // entries added during the loop stay.
            List<String> keys = getMyCacheKeys(lib);
            if (keys != null && keys.Count() > 0)
            {
                foreach (String key in keys)
                {
                    removeMyCache(lib, key);
                }
            }
        }

        /**
         * 判断指定的缓存库 是否存在键
         * 2014-07-29
         * */
        public static bool containsMyCache(String lib, String key)
        {


            ObjectCache cache = getCacheLib(lib);
            if (cache == null)
            {
                return false;
            }
            else
            {
                return cache.Contains(key);
            }
        }
        /**
         * 删除指定缓存库的键
         * 2014-07-29
         * */
        public static void removeMyCache(String lib, String key)
        {
            // An unknown library is ignored without error.
            ObjectCache cache = getCacheLib(lib);
            if (cache == null)
            {

            }
            else
            {
                cache.Remove(key);
            }
        }



        /** 以下为快速使用部分*/

        /**
         * 设置默认缓存库的值
         * 2014-07-29
         * */
        public static void setCache(String key, object value, long expireSecondsTimeout)
        {
            // Unlike setMyCache, the expiry comes from the argument on each call and ignores
            // cacheTimeout. For example, 300 keeps the value for five minutes.
            ObjectCache cache = getCacheLib(defaultCacheName);
            if (cache == null)
            {
                throw new Exception("no cache lib!");
            }

            CacheItemPolicy policy = new CacheItemPolicy()
            {
                AbsoluteExpiration = DateTime.Now.AddSeconds(expireSecondsTimeout)
            };
            cache.Set(key, value, policy);

        }

        /**
         * 获取默认缓存库的值
         * 2014-07-29
         * */
        public static Object getCache(String key)
        {
            return getMyCache(defaultCacheName, key);
        }


        /**
         * 判断默认缓存库是否存在某个建
         * 2014-07-29
         * */
        public static bool containsCache(String key)
        {
            return containsMyCache(defaultCacheName, key);
        }
        /**
         * 删除默认缓存库的某个建
         * 2014-07-29
         * */
        public static void removeCache(String key)
        {
            removeMyCache(defaultCacheName, key);
        }

    }

}

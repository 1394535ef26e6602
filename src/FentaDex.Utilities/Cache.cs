/*
 * Static front over the process-wide MemoryCache.Default, which stores values under string keys
 * with an absolute expiry in minutes and reads them back as a requested reference type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

// ReSharper disable once CheckNamespace
namespace FentaDex.Utilities
{
    public static class Cache
    {
        private static MemoryCache _cache = MemoryCache.Default;

        public static bool Add(string key, object value, int expirationMinutes = 60)
        {
            // MemoryCache.Add returns false and keeps the old entry when the key exists, so
            // removing it first lets the new value and its expiry replace it.
            if (_cache.Contains(key))
                _cache.Remove(key);

            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTime.Now.AddMinutes(expirationMinutes)
            };

            return _cache.Add(key, value, policy);
        }

        public static T Get<T>(string key) where T : class
        {
            return _cache[key] as T;
        }
        
        public static void Clear()
        {
            // ToList takes a snapshot before removing. Because the default cache is shared, this
            // also drops entries that other code stored.
            _cache.ToList().ForEach(x => _cache.Remove(x.Key));
        }
    }
}

/*
 * Caches quota-state requests per client view model, so repeated loads within a maximum age share
 * one pending or finished task instead of querying the service again. LoadAsync finds the entry by
 * client reference, starts a new request when the entry is missing or stale, and awaits the stored
 * task. The cache list and the last-clean time are static and shared by all callers.
 */
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using NLInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NLClientApp.Core.QuotaLoader
{
    class QuotaCacheItem
    {
        public long Time { get; set; }
        public NLClientVM Client { get; set; }
        public List<QuotaState> States { get; set; }
        public Task<List<QuotaState>> Task { get; set; }

        public long GetAge(long time)
        {
            return time - Time;
        }
    }

    public static class QuotaLoader
    {
        const int CleanTime = 10000;

        static long _lastTime = 0;

        static List<QuotaCacheItem> _cache = new List<QuotaCacheItem>();

        public static async Task<List<NetLimiter.Service.QuotaState>> LoadAsync(NLClientVM client, int maxCacheAge = 1000)
        {
            var time = (long)NLEnv.GetTickCount64();

            // Cleaning runs at most once per CleanTime interval; for example, with _lastTime 10000
            // and time 25000, the difference of 15000 exceeds 10000 and triggers it.
            if (time - _lastTime > CleanTime)
            {
                Clean(time);
                _lastTime = time;
            }

            var item = _cache.FirstOrDefault(x => x.Client == client);
            // With maxCacheAge 1000 and an entry stamped 5000, a call at 5800 reuses the stored
            // task even if it is still running, while a call at 6200 (age 1200) starts a new one.
            if (item == null || item.GetAge(time) > maxCacheAge)
            {
                if (item == null)
                {
                    item = new QuotaCacheItem() { Client = client };
                    _cache.Add(item);
                }
                item.Task = client.Model.GetQuotaStatesAsync();
                // The age counts from when the request started, not from when it completed.
                item.Time = time;
            }
            return await item.Task;
        }

        static void Clean(long time)
        {
            _cache.RemoveAll(x => x.GetAge(time) > 1);
        }
    }
}

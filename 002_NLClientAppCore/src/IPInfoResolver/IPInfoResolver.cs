/*
 * Caches IPInfo objects per client and address and starts their lookups. Resolve reports the
 * cached object at once, then again as each lookup finishes. Entries are kept in insertion order
 * and the oldest are dropped once the cache exceeds MaxCacheSize; a cache hit does not move an
 * entry. DNS lookups run at most 20 at a time, and location lookups run one at a time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;

using NetLimiter.Service;

using CoreLib.Net;

using NLInfoTools;

namespace NLClientApp.Core.IPInfoResolver
{
	public class IPInfoResolver
	{
		private LinkedList<IPInfo> _infos = new LinkedList<IPInfo>();

		public int MaxCacheSize { get; set; }
		public bool ResolveDnsEnabled { get; protected set; }

		public IPInfoResolver(bool resolveDns = true, int maxCacheSize = 1024)
		{
			ResolveDnsEnabled = resolveDns;
			// A size below one becomes one; for example, 0 gives a cache of 1.
			MaxCacheSize = Math.Max(1, maxCacheSize);
		}

		internal SemaphoreSlim _dnsSemaphore = new SemaphoreSlim(20);
		internal SemaphoreSlim _locSemaphore = new SemaphoreSlim(1);

		public async Task Resolve(object reqId, NLClient client, IPAddress addr, Action<IPInfo> onresolved, bool resolveDns = true)
		{
			if (addr == null)
				throw new ArgumentNullException(nameof(addr));
			if (onresolved == null)
				throw new ArgumentNullException(nameof(onresolved));
		
			var info = _infos.FirstOrDefault(x => x.Client == client && x.Address == addr);
			if (info == null)
			{
				info = new IPInfo(client, this, addr);
				_infos.AddLast(info);
				while (_infos.Count > MaxCacheSize)
					_infos.RemoveFirst();
			}
			info.AddReqId(reqId);

			onresolved?.Invoke(info);
			await Task.WhenAll(
				resolveDns && ResolveDnsEnabled ? info.ResolveDnsAsync(onresolved) : Task.CompletedTask, 
				info.ResolveLocationAsync(onresolved));
		}

		public void Cancel(object reqId)
		{
			foreach (var info in _infos)
			{
				info.Cancel(reqId);
			}
		}
	}
}

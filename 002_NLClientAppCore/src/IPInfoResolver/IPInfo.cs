/*
 * Holds one address's reverse DNS entry and location, and runs each lookup as a shared task
 * throttled by the resolver's semaphores. Requests register their ids, and cancelling the last one
 * cancels pending semaphore waits and swaps in a fresh token source so later lookups can start
 * again. A failed lookup stores an empty result, so IsCompleted turns true even when nothing was
 * found.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using NetLimiter.Service;

using CoreLib.Net;

using NLInfoTools;


namespace NLClientApp.Core.IPInfoResolver
{
	/// <summary>
	/// Cached lookup state for one address and client; the DNS and location lookups each run
	/// once, unless cancelled, and are shared by all requests.
	/// </summary>
	public class IPInfo
	{
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		private Task _dnsTask;
		private Task _locTask;

		public NLClient Client { get; }
		public IPInfoResolver Resolver { get; }

		public CoreLib.Net.IPAddress Address { get; protected set; }
		public System.Net.IPAddress SystemNetAddress { get; protected set; }

		public IPHostEntry HostEntry { get; internal set; }
		public Location Location { get; internal set; }

		/// <summary>
		/// True once every enabled lookup has a result. DNS counts as done when it is disabled, and
		/// location counts as done when there is no client.
		/// </summary>
		public bool IsCompleted => (!Resolver.ResolveDnsEnabled || HostEntry != null) && (Client == null || Location != null);

		/// <summary>
		/// Ids of the requests still interested in this address. Duplicates are ignored, so one
		/// Cancel per id is enough.
		/// </summary>
		private List<object> _reqList = new List<object>();

		public IPInfo(NLClient client, IPInfoResolver resolver, CoreLib.Net.IPAddress addr)
		{
			Client = client;
			Resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
			Address = addr;
			SystemNetAddress = addr.ToSystemNetAddress();
		}

		internal void AddReqId(object reqId)
		{
			if (!_reqList.Contains(reqId))
				_reqList.Add(reqId);
		}

		internal void Cancel(object reqId)
		{
			if (_reqList.Remove(reqId))
			{
				if (_reqList.Count == 0)
				{
					_cancellationTokenSource.Cancel();
					_cancellationTokenSource = new CancellationTokenSource();
				}
			}
		}

		public async Task ResolveDnsAsync(Action<IPInfo> onresolved)
		{
			// Reuses the existing task unless it was cancelled, so later callers await the same
			// lookup instead of starting a new one.
			_dnsTask = (_dnsTask == null || _dnsTask.IsCanceled) ? GetDnsTask() : _dnsTask;
			await _dnsTask;
			onresolved?.Invoke(this);
		}

		private async Task GetDnsTask()
		{
			// The token covers only the wait. The wait sits outside try, so a cancelled wait,
			// which took no slot, skips the Release and leaves the task cancelled.
			await Resolver._dnsSemaphore.WaitAsync(_cancellationTokenSource.Token);
			try
			{
				HostEntry = await Dns.GetHostEntryAsync(SystemNetAddress);
			}
			catch
			{
				HostEntry = new IPHostEntry();
			}
			finally
			{
				Resolver._dnsSemaphore.Release();
			}
		}

		public async Task ResolveLocationAsync(Action<IPInfo> onresolved)
		{
			_locTask = (_locTask == null || _locTask.IsCanceled) ? GetLocationTask() : _locTask;
			await _locTask;
			onresolved?.Invoke(this);
		}

		private async Task GetLocationTask()
		{
			await Resolver._locSemaphore.WaitAsync(_cancellationTokenSource.Token);
			try
			{
				Location = await Task.Run(() => Client.GetIpLocation(SystemNetAddress));
				// A dash from the location lookup is turned into null so that it reads as unknown.
				if (Location.CountryCode == "-")
					Location.CountryCode = null;
				if (Location.Country == "-")
					Location.Country = null;
			}
			catch
			{
				Location = new Location();
			}
			finally
			{
				Resolver._locSemaphore.Release();
			}
		}
	}
}

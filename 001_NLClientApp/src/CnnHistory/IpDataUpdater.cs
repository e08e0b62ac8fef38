using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using NetLimiter.Service;
using NLClientApp.Core.IPInfoResolver;
using NLClientApp.Core.ViewModels;
using NLInfoTools;
using NLog;

namespace NLClientApp.CnnHistory
{
    /// <summary>
    /// What one finished IpDataUpdater task hands back.
    /// </summary>
    public class IpDataUpdaterEventArgs : EventArgs
    {
        public int Id { get; set; }

        public IpDataUpdaterTaskType Type { get; set; }

        public string Stamp { get; set; }

        public IPAddress Ip { get; set; }

        /// <summary>Location task: the address's location, or null when none is known.</summary>
        public Location Location { get; set; }

        /// <summary>Hostname task: the address's host name, or null when it has none.</summary>
        public string Hostname { get; set; }

        /// <summary>ResultLoad task: the update that was queued, and its results.</summary>
        public StatsQueryUpdateEventArgs QueryUpdateArgs { get; set; }

        public StatsQueryResults Results { get; set; }
    }

    /// <summary>
    /// Runs queued tasks on its own background threads, in the order they were added: host names
    /// and locations of IP addresses (through a shared IPInfoResolver, which caches them) and the
    /// loading of statistics query results off the thread that raised the update. A task belongs
    /// to a stamp: tasks are taken only for stamps added with AddStamp, and the tasks of a stamp
    /// removed with RemoveStamp are dropped, also when they are already running. Each finished task
    /// raises DataAcquired on the worker thread.
    /// </summary>
    public class IpDataUpdater
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly IPInfoResolver Resolver = new IPInfoResolver();

        private readonly object _lock = new object();
        private readonly Queue<IpDataUpdaterEventArgs> _tasks = new Queue<IpDataUpdaterEventArgs>();
        private readonly HashSet<string> _stamps = new HashSet<string>();
        private readonly int _maxThreads;
        private int _threads;

        public event EventHandler<IpDataUpdaterEventArgs> DataAcquired;

        public IpDataUpdater(int maxThreads)
        {
            _maxThreads = Math.Max(1, maxThreads);
        }

        public void AddStamp(string stamp)
        {
            lock (_lock)
            {
                _stamps.Add(stamp);
            }
        }

        public void RemoveStamp(string stamp)
        {
            lock (_lock)
            {
                if (!_stamps.Remove(stamp))
                    return;
                var left = new List<IpDataUpdaterEventArgs>(_tasks);
                _tasks.Clear();
                foreach (var task in left)
                {
                    if (task.Stamp != stamp)
                        _tasks.Enqueue(task);
                }
            }
        }

        /// <summary>Drops every queued task.</summary>
        public void Clear()
        {
            lock (_lock)
            {
                _tasks.Clear();
            }
        }

        public void AddTask(int id, IPAddress ip, StatsQueryUpdateEventArgs queryUpdateArgs, IpDataUpdaterTaskType type, string stamp)
        {
            lock (_lock)
            {
                if (stamp == null || !_stamps.Contains(stamp))
                    return;

                _tasks.Enqueue(new IpDataUpdaterEventArgs { Id = id, Ip = ip, QueryUpdateArgs = queryUpdateArgs, Type = type, Stamp = stamp });
                if (_threads < _maxThreads)
                {
                    _threads++;
                    new Thread(Work) { IsBackground = true, Name = "IpDataUpdater" }.Start();
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                IpDataUpdaterEventArgs task;
                lock (_lock)
                {
                    if (_tasks.Count == 0)
                    {
                        _threads--;
                        return;
                    }
                    task = _tasks.Dequeue();
                }

                try
                {
                    Run(task);

                    lock (_lock)
                    {
                        if (!_stamps.Contains(task.Stamp))
                            continue;
                    }
                    DataAcquired?.Invoke(this, task);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "IpDataUpdater task {0} ({1})", task.Type, task.Stamp);
                }
            }
        }

        private void Run(IpDataUpdaterEventArgs task)
        {
            switch (task.Type)
            {
                case IpDataUpdaterTaskType.ResultLoad:
                    task.Results = task.QueryUpdateArgs?.Results;
                    break;

                case IpDataUpdaterTaskType.Location:
                case IpDataUpdaterTaskType.Hostname:
                    if (task.Ip == null)
                        break;
                    bool dns = task.Type == IpDataUpdaterTaskType.Hostname;
                    IPInfo info = null;
                    System.Threading.Tasks.Task resolving;
                    // The resolver's cache is not thread safe; its waiting runs outside the lock. The
                    // updater asks under one request id, so the cached addresses don't collect stamps.
                    lock (Resolver)
                    {
                        resolving = Resolver.Resolve(this, MainVM.Current.ActiveClient?.Model, CoreLib.Net.IPAddress.Create(task.Ip), x => info = x, dns);
                    }
                    resolving.Wait();

                    if (dns)
                    {
                        string name = info.HostEntry?.HostName;
                        // A failed lookup gives an empty entry, or the address itself back.
                        task.Hostname = string.IsNullOrEmpty(name) || name == task.Ip.ToString() ? null : name;
                    }
                    else if (info.Location != null && (!string.IsNullOrEmpty(info.Location.CountryCode) || !string.IsNullOrEmpty(info.Location.Country)))
                    {
                        task.Location = info.Location;
                    }
                    break;
            }
        }
    }
}

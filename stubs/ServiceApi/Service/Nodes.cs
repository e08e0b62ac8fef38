// Stand-in for the service client API library (the live traffic node tree), written from its
// callers in 00*/src. Nodes are plain holders: the in-process stand-in fills them from this
// machine's TCP table, and tests may create them, set values and raise Updated themselves.
using System;

namespace NetLimiter.Service
{
    /// <summary>
    /// What changed on a node since its last Updated.
    /// </summary>
    [Flags]
    public enum NLNodeChangeFlags
    {
        None = 0,
        TotalIn = 1,
        TotalOut = 2,
        RateIn = 4,
        RateOut = 8,
        IsClosed = 16,
        IsTotalInTimeout = 32,
        IsTotalOutTimeout = 64,
        FilterId = 128
    }

    /// <summary>
    /// Kind of a connection. Listening, Accept, Connect and Outcoming are other names of Listen,
    /// Incoming and Outgoing.
    /// </summary>
    public enum ConnectionType
    {
        Unknown = 0,
        Incoming = 1,
        Outgoing = 2,
        Listen = 3,
        Packet = 4,
        Listening = Listen,
        Accept = Incoming,
        Connect = Outgoing,
        Outcoming = Outgoing
    }

    /// <summary>
    /// An in/out pair of byte counts or byte rates.
    /// </summary>
    public sealed class NLNodeInOut
    {
        public ulong In { get; set; }

        public ulong Out { get; set; }
    }

    /// <summary>
    /// Base of all nodes of the traffic tree.
    /// </summary>
    public abstract class NLNode
    {
        private NLNode _parent;

        public ulong Id { get; set; }

        public ulong ParentId { get; set; }

        /// <summary>Setting the parent also sets ParentId (0 for none).</summary>
        public NLNode Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                ParentId = value == null ? 0 : value.Id;
            }
        }

        public NLNodeInOut Transferred { get; } = new NLNodeInOut();

        public NLNodeInOut TransferRate { get; } = new NLNodeInOut();

        /// <summary>Tick count (ms) of the last incoming data; 0 for none.</summary>
        public long LastTickTimeIn { get; set; }

        /// <summary>Tick count (ms) of the last outgoing data; 0 for none.</summary>
        public long LastTickTimeOut { get; set; }

        public bool IsClosed { get; set; }

        public bool IsTotalInTimeout { get; set; }

        public bool IsTotalOutTimeout { get; set; }

        /// <summary>
        /// Raises this node's Updated event with the given flags.
        /// </summary>
        public abstract void RaiseUpdated(NLNodeChangeFlags flags);
    }

    public class TopNode : NLNode
    {
        public event EventHandler<TopNodeEventArgs> Updated;

        public override void RaiseUpdated(NLNodeChangeFlags flags)
        {
            var handler = Updated;
            if (handler != null)
                handler(this, new TopNodeEventArgs(this, flags));
        }
    }

    public class ApplicationNode : NLNode
    {
        public AppId AppId { get; set; }

        public string FilePath { get; set; }

        public bool IsForward { get; set; }

        public event EventHandler<ApplicationNodeEventArgs> Updated;

        public override void RaiseUpdated(NLNodeChangeFlags flags)
        {
            var handler = Updated;
            if (handler != null)
                handler(this, new ApplicationNodeEventArgs(this, flags));
        }
    }

    public class InstanceNode : NLNode
    {
        public new ApplicationNode Parent
        {
            get { return (ApplicationNode)base.Parent; }
            set { base.Parent = value; }
        }

        public uint ProcessId { get; set; }

        public event EventHandler<InstanceNodeEventArgs> Updated;

        public override void RaiseUpdated(NLNodeChangeFlags flags)
        {
            var handler = Updated;
            if (handler != null)
                handler(this, new InstanceNodeEventArgs(this, flags));
        }
    }

    public class ConnectionNode : NLNode
    {
        public new InstanceNode Parent
        {
            get { return (InstanceNode)base.Parent; }
            set { base.Parent = value; }
        }

        public CoreLib.Net.IPAddress LocalAddress { get; set; }

        public CoreLib.Net.IPAddress RemoteAddress { get; set; }

        public ushort LocalPort { get; set; }

        public ushort RemotePort { get; set; }

        /// <summary>An IP protocol number (System.Net.Sockets.ProtocolType), e.g. 6 for TCP.</summary>
        public int Protocol { get; set; }

        public string DnsName { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public event EventHandler<ConnectionNodeEventArgs> Updated;

        public override void RaiseUpdated(NLNodeChangeFlags flags)
        {
            var handler = Updated;
            if (handler != null)
                handler(this, new ConnectionNodeEventArgs(this, flags));
        }
    }

    /// <summary>
    /// The traffic of one stored filter; FilterId is the filter's InternalId.
    /// </summary>
    public class FilterNode : NLNode
    {
        public uint FilterId { get; set; }

        public event EventHandler<FilterNodeEventArgs> Updated;

        public override void RaiseUpdated(NLNodeChangeFlags flags)
        {
            var handler = Updated;
            if (handler != null)
                handler(this, new FilterNodeEventArgs(this, flags));
        }
    }

    /// <summary>
    /// A node and what changed on it; also the argument of NLClient.NodeCreated and NodeRemoved.
    /// </summary>
    public class NLNodeEventArgs : EventArgs
    {
        public NLNodeEventArgs(NLNode node, NLNodeChangeFlags flags)
        {
            Node = node;
            Flags = flags;
        }

        public NLNode Node { get; }

        public NLNodeChangeFlags Flags { get; }
    }

    public class TopNodeEventArgs : NLNodeEventArgs
    {
        public TopNodeEventArgs(TopNode node, NLNodeChangeFlags flags)
            : base(node, flags)
        {
        }
    }

    public class ApplicationNodeEventArgs : NLNodeEventArgs
    {
        public ApplicationNodeEventArgs(ApplicationNode node, NLNodeChangeFlags flags)
            : base(node, flags)
        {
        }
    }

    public class InstanceNodeEventArgs : NLNodeEventArgs
    {
        public InstanceNodeEventArgs(InstanceNode node, NLNodeChangeFlags flags)
            : base(node, flags)
        {
        }
    }

    public class ConnectionNodeEventArgs : NLNodeEventArgs
    {
        public ConnectionNodeEventArgs(ConnectionNode node, NLNodeChangeFlags flags)
            : base(node, flags)
        {
        }
    }

    public class FilterNodeEventArgs : NLNodeEventArgs
    {
        public FilterNodeEventArgs(FilterNode node, NLNodeChangeFlags flags)
            : base(node, flags)
        {
        }
    }

    /// <summary>
    /// Raised by NLClient.NodeLoaderProgress after each poll of the node tree.
    /// </summary>
    public class NodeLoaderProgressEventArgs : EventArgs
    {
    }
}

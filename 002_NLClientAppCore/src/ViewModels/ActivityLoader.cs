using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// Builds the node view models of one client's traffic tree and reports them to its listener:
    /// the nodes there are when it starts, then each node the service creates or removes, and the
    /// loader's progress. Each node view model follows its own node's Updated event, and all of
    /// them read their rules again when a rule changes.
    /// The service raises its events on its own thread; they are passed to the listener on the
    /// thread that started the loader.
    /// </summary>
    public class ActivityLoader
    {
        private readonly IActivityLoaderListener _listener;
        private readonly Dictionary<ulong, NLNodeVM> _nodes = new Dictionary<ulong, NLNodeVM>();
        private SynchronizationContext _context;
        private int _threadId;
        private bool _isStarted;
        private AppNameType _appNameType;

        public ActivityLoader(NLClientVM client, IActivityLoaderListener listener)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            Client = client;
            _listener = listener;
        }

        public NLClientVM Client { get; }

        public IEnumerable<NLNodeVM> Nodes => _nodes.Values;

        /// <summary>
        /// How application nodes are named; a change renames them.
        /// </summary>
        public AppNameType AppNameType
        {
            get { return _appNameType; }
            set
            {
                if (_appNameType == value)
                    return;

                _appNameType = value;
                foreach (var node in _nodes.Values.OfType<NLAppNodeVM>())
                    node.OnPropertyChanged(NLNodeVM.NameChangeArgs);
            }
        }

        public void Start()
        {
            if (_isStarted)
                return;

            _isStarted = true;
            _context = SynchronizationContext.Current;
            _threadId = Environment.CurrentManagedThreadId;

            Client.Model.NodeCreated += Model_NodeCreated;
            Client.Model.NodeRemoved += Model_NodeRemoved;
            Client.Model.NodeLoaderProgress += Model_NodeLoaderProgress;
            MainVM.Current.RuleUpdated += MainVM_RuleUpdated;

            foreach (var node in Client.Model.Nodes)
                AddNode(node);
        }

        /// <summary>
        /// Stops following the service and reports every node as removed.
        /// </summary>
        public void Stop()
        {
            if (!_isStarted)
                return;

            _isStarted = false;
            Client.Model.NodeCreated -= Model_NodeCreated;
            Client.Model.NodeRemoved -= Model_NodeRemoved;
            Client.Model.NodeLoaderProgress -= Model_NodeLoaderProgress;
            MainVM.Current.RuleUpdated -= MainVM_RuleUpdated;

            foreach (var node in _nodes.Values.ToList())
                RemoveNode(node.Model);
        }

        private void AddNode(NLNode model)
        {
            if (_nodes.ContainsKey(model.Id))
                return;

            var node = CreateNodeVM(model);
            if (node == null)
                return;

            _nodes.Add(model.Id, node);
            _listener?.OnNodeCreated(this, node);
        }

        private void RemoveNode(NLNode model)
        {
            NLNodeVM node;
            if (!_nodes.TryGetValue(model.Id, out node))
                return;

            _nodes.Remove(model.Id);
            node.OnRemoved();
            _listener?.OnNodeRemoved(this, node);
        }

        private NLNodeVM CreateNodeVM(NLNode model)
        {
            switch (model)
            {
                case TopNode top:
                    return new NLTopNodeVM(this, top);
                case ApplicationNode app:
                    return new NLAppNodeVM(this, app);
                case InstanceNode inst:
                    return new NLInstNodeVM(this, inst);
                case ConnectionNode cnn:
                    return new NLCnnNodeVM(this, cnn);
                case FilterNode flt:
                    return new NLFltNodeVM(this, flt);
                default:
                    return null;
            }
        }

        private void Model_NodeCreated(object sender, NLNodeEventArgs e)
        {
            RunOnLoaderThread(() => AddNode(e.Node));
        }

        private void Model_NodeRemoved(object sender, NLNodeEventArgs e)
        {
            RunOnLoaderThread(() => RemoveNode(e.Node));
        }

        private void Model_NodeLoaderProgress(object sender, NodeLoaderProgressEventArgs e)
        {
            RunOnLoaderThread(() => _listener?.OnProgressUpdated(this, e));
        }

        private void MainVM_RuleUpdated(object sender, RuleArgs e)
        {
            RunOnLoaderThread(() =>
            {
                foreach (var node in _nodes.Values)
                    node.InitRules();
            });
        }

        /// <summary>
        /// Runs the action at once on the loader's thread (or when that thread has no context to
        /// post to), otherwise posts it there; a posted action is dropped when the loader has
        /// stopped in the meantime.
        /// </summary>
        private void RunOnLoaderThread(Action action)
        {
            if (_context == null || Environment.CurrentManagedThreadId == _threadId)
            {
                if (_isStarted)
                    action();
                return;
            }

            _context.Post(_ =>
            {
                if (_isStarted)
                    action();
            }, null);
        }
    }
}

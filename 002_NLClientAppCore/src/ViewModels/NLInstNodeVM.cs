/*
 * Represents one process instance in the activity tree, named by its process id or by a localized
 * label for the forwarding pseudo-application. Model updates are forwarded to `OnUpdated`. Filters
 * are matched and created by process id, and Name sorting compares ids numerically.
 */
using System;
using NLClientApp.Core.MarkupExtensions;
using NetLimiter.Service;
using Ain = NetLimiter.Service.InstanceNode;

namespace NLClientApp.Core.ViewModels
{
    public class NLInstNodeVM : NLNodeVM
    {
        string _name;

        public override object Icon => Icons.InstNodeIcon;

        public new InstanceNode Model { get => (InstanceNode)_model; }

        public NLInstNodeVM(ActivityLoader item, InstanceNode model)
            : base(item, model)
        {
            model.Updated += model_Updated;

            // The name is fixed at construction and is not recomputed on later model updates. A
            // parent whose path is the forwarding path gets the localized "ForwardInstNodeName";
            // any other instance gets, for example, "Process 1234".
            if (model.Parent?.FilePath == "netlimiter\\forward")
            {
                _name = LangExtension.GetString("ForwardInstNodeName");
               
            }
            else
            {
                _name = "Process " + Model.ProcessId;
            }

            Init();
        }

        #region Model Events

        private void model_Updated(object sender, InstanceNodeEventArgs e)
        {
            OnUpdated(e.Flags);
        }

        #endregion

        public override string Name => _name;

        public override bool HasFilter(FilterVM flt)
        {
            return flt.IsProcessFilter(Model.ProcessId);
        }

        public override FilterVM CreateNodeFilter()
        {
            return Loader.Client.CreatePidFilter(Model.ProcessId);
        }

        public object InfoNode => this;

        public ulong ProcessId => Model.ProcessId;

        public string FilePath
        {
            // Gives an empty string rather than null when the parent is not an ApplicationNode.
            get
            {
                var appNode = _model.Parent as ApplicationNode;
                if (appNode != null)
                    return appNode.FilePath;
                else
                    return "";
            }
        }

        /// <summary>
        /// Name sorting uses the numeric process id, so 9 sorts before 10 rather than after it as
        /// in text order.
        /// </summary>
        protected override int CompareTo(NLNodeVM other, NLNodeCompareContext compareContext)
        {
            switch (compareContext.CompareType)
            {
                case NLNodeCompareType.Name:
                    var oother = other as NLInstNodeVM;
                    if (oother != null)
                        return this.ProcessId.CompareTo(oother.ProcessId);
                    break;
            }

            return base.CompareTo(other, compareContext);
        }
    }
}

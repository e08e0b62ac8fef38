/*
 * Wraps the top node of an activity tree as a view model named after the client host, with
 * resettable traffic totals. A reset stores the current TotalIn and TotalOut as offsets on the
 * client, and the Reset properties subtract those offsets; model updates that change the totals
 * re-announce them.
 */
using NetLimiter.Service;
using System;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    public class NLTopNodeVM : NLNodeVM
    {
        public NLTopNodeVM(ActivityLoader item, TopNode model) : base(item, model)
        {
            model.Updated += model_Updated;
            Init();
        }


        void model_Updated(object sender, TopNodeEventArgs e)
        {
            OnUpdated(e.Flags);
            // ResetTotalIn and ResetTotalOut are computed from TotalIn and TotalOut, so each needs
            // its own change notice whenever the matching total flag is set.
            if (e.Flags.HasFlag(NLNodeChangeFlags.TotalIn))
            {
                OnPropertyChanged(nameof(ResetTotalIn));
            }
            if (e.Flags.HasFlag(NLNodeChangeFlags.TotalOut))
            {
                OnPropertyChanged(nameof(ResetTotalOut));
            }
        }

        public Double ResetTotalIn
        {
            get
            {
                // Clamped at zero: with TotalIn 500 and offset 800 the result is 0, not -300.
                return Math.Max(0, this.TotalIn - Loader.Client.TopNodeTotalInOffset);
            }
        }

        public Double ResetTotalOut
        {
            get
            {
                return Math.Max(0, this.TotalOut - Loader.Client.TopNodeTotalOutOffset);
            }
        }


        public void ResetCounters()
        {
            // After this, both Reset totals read 0 until the totals grow past the stored values.
            Loader.Client.TopNodeTotalInOffset = this.TotalIn;
            Loader.Client.TopNodeTotalOutOffset = this.TotalOut;
            OnPropertyChanged(nameof(ResetTotalIn));
            OnPropertyChanged(nameof(ResetTotalOut));
        }

        public override string Name
        {
            get
            {
                return Loader.Client.HostName;
            }
        }

        public override object Icon
        {
            get { return Icons.TopNodeIcon; }
        }

        public override bool HasFilter(FilterVM flt)
        {
            // Only throttle filters with no functions count as applying to this node.
            return flt.Model.Type == FilterType.Throttle
                && flt.Model.Functions.Count == 0;
        }

        public override FilterVM CreateNodeFilter()
        {
            return FilterVM.Create(Loader.Client, new Filter("any"));
        }

        public object InfoNode => this;
    }
}

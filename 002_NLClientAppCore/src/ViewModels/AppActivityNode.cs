/*
 * Places an application node in an activity tree and decides whether it shows under the activity's
 * visibility filter. It prefers a package node parent matched by Sid under the same loader, else
 * the base rule.
 */
using NLClientApp.Core.ViewModels;
using System;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    public class AppActivityNode : ActivityNode
    {
        public NLAppNodeVM AppNode => (NLAppNodeVM)Node;
        public AppActivityNode(ActivityVM activity, NLAppNodeVM node)
            : base(activity, node)
            {
                IsExpanded = false;
                InitVisibility();
                // Forward apps get order 1; all others get 0, including a null node or app.
                this._typeOrder = (node?.App?.IsForward == true) ? 1 : 0;
            }

        internal override void InitVisibility()
        {
            switch (_activity.VisibilityType)
            {
                case ActivityVisibilityType.All:
                    IsVisible = !IsInHidden;
                    break;
                case ActivityVisibilityType.Online:
                    IsVisible = IsOnline && !IsInHidden;
                    break;
                case ActivityVisibilityType.Offline:
                    IsVisible = !IsOnline && !IsInHidden;
                    break;
                case ActivityVisibilityType.Hidden:
                    // The Hidden filter inverts the others and shows only nodes inside the hidden
                    // set.
                    IsVisible = IsInHidden;
                    break;
            }
        }

        public override bool IsHidable => true;

        public override string HidableId => AppIdToString();

        internal override void InitParent()
        {
            // Without a Sid there is nothing to match, so the base parent rule applies.
            if (!AppNode.AppNode.AppId.IsSidEmpty)
            {
                this.Parent = _activity.RootNode.Children.OfType<TopActivityNode>().Where(x => x.Node.Loader == this.Node.Loader).SelectMany(x => x.Children.OfType<PackageActivityNode>())
                    .Where(x => x.Sid.Equals(AppNode.AppNode.AppId.Sid)).FirstOrDefault();

                // No matching package node also falls back to the base rule.
                if (Parent != null)
                    return;
            }
            base.InitParent();
        }

        public string AppIdToString()
        {
            // A Sid "S" with path "p" yields "S_p". No Sid and a null path yield an empty string.
            var appId = "";
            if (!AppNode.App.AppId.IsSidEmpty)
                appId = $"{AppNode.App.AppId.Sid}_";
            if (AppNode.App.AppId.Path != null)
                appId += AppNode.App.AppId.Path;
            return appId;
        }
    }
}

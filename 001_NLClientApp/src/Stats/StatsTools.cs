/*
 * Decides whether the connected service is new enough for statistics and turns a selected tree
 * node into a statistics Filter. IsSvcComptabible compares the active client's reported service
 * version with a fixed threshold, one field at a time. The two node-to-filter methods test the
 * node against each known view-model type in a fixed order, and only the first match contributes.
 * A filter node hands back its existing filter model. An app, instance or connection node yields a
 * new filter built from its path or app id, plus a remote address for connections. The second
 * variant keys apps by AppId rather than by lowercased path, and uses a single forward-traffic
 * filter for forwarded apps.
 */
using CoreLib.Net;
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System;
using System.IO;

namespace NLClientApp.Stats
{
    public static class StatsTools
    {
        /// <summary>
        /// Threshold for IsSvcComptabible, which accepts only a service version strictly above it
        /// in major, minor, build order.
        /// </summary>
        public static System.Version CompatibleServiceVersion = new System.Version("4.1.6");

        /// <summary>
        /// Compares major, then minor, then build, and ignores the revision; for example 4.1.7 and
        /// 4.2.0 pass, while 4.1.6 itself and 4.0.9 fail. Version.Parse throws if the reported
        /// string is null or not a valid version.
        /// </summary>
        public static bool IsSvcComptabible()
        {
            var ver = Version.Parse(MainVM.Current.ActiveClient.Model.ServiceVersion);

            if (ver.Major > CompatibleServiceVersion.Major)
                return true;
            else if (ver.Major == CompatibleServiceVersion.Major)
            {
                if (ver.Minor > CompatibleServiceVersion.Minor)
                    return true;
                else if (ver.Minor == CompatibleServiceVersion.Minor)
                {
                    if (ver.Build > CompatibleServiceVersion.Build)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the node is null or matches none of the listed types.
        /// </summary>
        public static Filter GetStatsFilterFromNode(object node)
        {
            NLAppNodeVM appNode = node as NLAppNodeVM;
            AppVM appGroup = node as AppVM;
            NLInstNodeVM instNode = node as NLInstNodeVM;
            NLCnnNodeVM cnnNode = node as NLCnnNodeVM;
            NLFltNodeVM filterNode = node as NLFltNodeVM;
            FilterVM filterGroup = node as FilterVM;

            string path = null;
            IPAddress remoteAddress = null;
            Filter filter = null;

            // The else-if chain means that only the first matching cast, in this order, decides
            // the filter.
            if (appNode != null)
            {
                // Paths are lowercased so that the FFPathEqual value has one fixed case.
                path = appNode.AppNode.FilePath.ToLower();
            }
            else if (appGroup != null)
            {
                path = appGroup.FilePath.ToLower();
            }
            else if (instNode != null)
            {
                path = instNode.FilePath.ToLower();
            }
            else if (cnnNode != null)
            {
                // The connection's grandparent model supplies the owning app's path, so a
                // connection filter gets a path function and a remote-address function.
                path = cnnNode.Model.Parent.Parent.FilePath.ToLower();
                remoteAddress = cnnNode.Model.RemoteAddress;
            }
            else if (filterNode != null)
            {
                // The model filter is returned directly; neither block below adds functions to it,
                // because path and remoteAddress stay null on this branch.
                filter = filterNode.Filter.Model;
            }
            else if (filterGroup != null)
            {
                filter = filterGroup.Model;
            }

            if (path != null)
            {
                filter = new Filter(path);
                filter.Functions.Add(new FFPathEqual(path));
            }

            // For connections, the address function joins the filter that was already created from
            // the path, and that filter keeps the path as its name.
            if (remoteAddress != null)
            {
                if (filter == null)
                    filter = new Filter(remoteAddress.ToString());

                filter.Functions.Add(new FFRemoteAddressInRange(new IPRangeFilterValue(remoteAddress)));
            }

            return filter;
        }

        /// <summary>
        /// Same dispatch as GetStatsFilterFromNode, but it matches apps by AppId and routes
        /// forwarded apps to a forward-traffic filter.
        /// </summary>
        public static Filter GetStatsFilterFromNode2(object node)
        {
            NLAppNodeVM appNode = node as NLAppNodeVM;
            AppVM appGroup = node as AppVM;
            NLInstNodeVM instNode = node as NLInstNodeVM;
            NLCnnNodeVM cnnNode = node as NLCnnNodeVM;
            NLFltNodeVM filterNode = node as NLFltNodeVM;
            FilterVM filterGroup = node as FilterVM;

            AppId appId = null;
            IPAddress remoteAddress = null;
            Filter filter = null;
            bool forward = false;

            if (appNode != null)
            {
                // A forwarded app gets no AppId, so only the forward block below builds its
                // filter.
                if (appNode.AppNode.IsForward)
                    forward = true;
                else
                    appId = appNode.AppNode.AppId;
            }
            else if (appGroup != null)
            {
                if (appGroup.IsForward)
                    forward = true;
                else
                    appId = appGroup.AppId;
            }
            else if (instNode != null)
            {
                if (instNode.Model.Parent.IsForward)
                    forward = true;
                else
                    appId = instNode.Model.Parent.AppId;
            }
            else if (cnnNode != null)
            {
                // Connection nodes are not checked for IsForward; they always filter by the app id
                // plus the remote address.
                appId = cnnNode.Model.Parent.Parent.AppId;
                remoteAddress = cnnNode.Model.RemoteAddress;
            }
            else if (filterNode != null)
            {
                filter = filterNode.Filter.Model;
            }
            else if (filterGroup != null)
            {
                filter = filterGroup.Model;
            }

            if (appId != null)
            {
                // The filter is named after the file name of the app path, while matching uses the
                // full AppId.
                filter = new Filter(System.IO.Path.GetFileName(appId.Path));
                filter.Functions.Add(new FFAppIdEqual(appId));
            }

            if (remoteAddress != null)
            {
                if (filter == null)
                    filter = new Filter(remoteAddress.ToString());

                filter.Functions.Add(new FFRemoteAddressInRange(new IPRangeFilterValue(remoteAddress)));
            }

            // forward is set only on branches that leave appId, remoteAddress and filter null, so
            // this filter is the whole result.
            if (forward)
            {
                filter = new Filter("CnnHist-Forward-Filter");
                filter.Functions.Add(new FFIsForwardTraffic());
            }

            return filter;
        }
    }
}

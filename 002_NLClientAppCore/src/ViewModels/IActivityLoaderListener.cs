/*
 * Callback interface whose methods receive an ActivityLoader together with a created or removed
 * node, or a progress update.
 */
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
	public interface IActivityLoaderListener {
		void OnNodeCreated(ActivityLoader loader, NLNodeVM node);
		void OnNodeRemoved(ActivityLoader loader, NLNodeVM node);
		void OnProgressUpdated(ActivityLoader loader, NodeLoaderProgressEventArgs e);
	}
}

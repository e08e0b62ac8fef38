/*
 * Enumerates filter target kinds: Other, StorePkg, DestkopApp, StoreApp and Svc.
 */
using System.Xml.Serialization;
using NLClientApp.Core.ViewModels;
using NetLimiter.Service;

namespace NLClientApp.Core.DataFilters
{
	public enum FltTargetType {
		Other,
		StorePkg,
		DestkopApp,
		StoreApp,
		Svc
	}
}

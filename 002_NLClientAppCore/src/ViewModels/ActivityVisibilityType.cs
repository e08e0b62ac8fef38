/*
 * Enumerates the activity visibility choices All, Online, Offline and Hidden.
 */
using NetLimiter;
using NetLimiter.Service;
using System.Xml.Serialization;

namespace NLClientApp.Core.ViewModels
{
	public enum ActivityVisibilityType { All, Online, Offline, Hidden}
}

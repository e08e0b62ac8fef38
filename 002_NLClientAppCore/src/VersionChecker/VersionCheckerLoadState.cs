/*
 * Enumerates the version checker load states None, Disabled and Loaded.
 */
using System.Xml.XPath;
using System.Xml.Schema;

namespace NLClientApp.Core.VersionChecker
{
	public enum VersionCheckerLoadState { None, Disabled, Loaded }
}

/*
 * Enumerates the FwIconType choices None, Allow, Ask, Deny and Complex.
 */
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using NetLimiter;

namespace NLClientApp.Core.ViewModels
{
	public enum FwIconType { None, Allow, Ask, Deny, Complex}
}

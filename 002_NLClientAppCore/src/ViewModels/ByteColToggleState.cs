/*
 * Enumerates the byte column toggle states None, Total, Rate and Mixed.
 */
namespace NLClientApp.Core.ViewModels
{
	public enum ByteColToggleState
	{
		None,
		Total,
		Rate,
		Mixed
	}
}

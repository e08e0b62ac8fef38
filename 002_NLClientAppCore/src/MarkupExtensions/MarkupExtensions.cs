/*
 * Declares a delegate that turns a ByteUnits value into text, plus the WeightToStringType and
 * CnnTypeNameStyle option enums.
 */
using NetLimiter.Service;
using System.Windows.Markup;
using NetLimiter;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
	public delegate string ByteUnitsToStringMethod(ByteUnits units);
	public enum WeightToStringType { Value, Descritpion}
	public enum CnnTypeNameStyle { Basic, Verbose, Custom }

}

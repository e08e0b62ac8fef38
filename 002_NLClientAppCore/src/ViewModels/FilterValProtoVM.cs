using System.Collections.Generic;

namespace NLClientApp.Core.ViewModels
{
	/// <summary>
	/// Shows one IP protocol number, with its name for the common protocols, e.g. "6 (TCP)".
	/// </summary>
	public class FilterValProtoVM
	{
		private static readonly Dictionary<ushort, string> Names = new Dictionary<ushort, string>
		{
			{ 1, "ICMP" },
			{ 2, "IGMP" },
			{ 6, "TCP" },
			{ 17, "UDP" },
			{ 41, "IPv6" },
			{ 47, "GRE" },
			{ 50, "ESP" },
			{ 51, "AH" },
			{ 58, "ICMPv6" },
			{ 132, "SCTP" },
		};

		private ushort _value;

		public ushort Value
		{
			get
			{
				return _value;
			}
		}

		public FilterValProtoVM(ushort value)
		{
			_value = value;
		}

		public override string ToString()
		{
			string name;
			if (Names.TryGetValue(_value, out name))
				return _value.ToString() + " (" + name + ")";

			return _value.ToString();
		}
	}
}

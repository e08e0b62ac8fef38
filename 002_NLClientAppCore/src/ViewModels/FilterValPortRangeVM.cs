/*
 * Wraps a port range filter value, shows it as one port or as "start - end", and parses such text
 * back into a new instance.
 */
using System;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
	public class FilterValPortRangeVM
	{
		private PortRangeFilterValue _model;

		public PortRangeFilterValue Model
		{
			get
			{
				return _model;
			}
		}

		public string Name
		{
			get
			{
				return ToString();
			}
		}

		public FilterValPortRangeVM(PortRangeFilterValue model)
		{
			_model = model;
		}

		public override string ToString()
		{
			if (_model.Start == _model.End) return _model.Start.ToString();
			return _model.Start.ToString() + " - "
				+ _model.End.ToString();
		}

		public static FilterValPortRangeVM Parse(string value)
		{
			ushort a; ushort b;

			// For example, "80" gives the range 80 to 80 and "1000-2000" gives 1000 to 2000.
			// ushort.Parse throws on non-numeric parts or values above 65535, and more than one
			// hyphen throws ArgumentException.
			var a1 = value.Split('-');
			switch (a1.Length)
			{
				case 1:
					a = ushort.Parse(a1[0]);
					return new FilterValPortRangeVM(new PortRangeFilterValue(a, a));
				case 2:
					a = ushort.Parse(a1[0]);
					b = ushort.Parse(a1[1]);
					return new FilterValPortRangeVM(new PortRangeFilterValue(a, b));
				default:
					throw new ArgumentException();
			}
		}
	}
}

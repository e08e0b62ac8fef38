/*
 * Wraps an IP range filter value with a display name built once at construction, and parses user
 * text into new instances. Parse accepts a single address, an address with a prefix length, or two
 * addresses joined by a hyphen.
 */
using System;
using NetLimiter.Service;
using CoreLib.Net;

namespace NLClientApp.Core.ViewModels
{
	public class FilterValIPRangeVM
	{
		private IPRangeFilterValue _model;

		private string _name;

		public IPRangeFilterValue Model
		{
			get
			{
				return _model;
			}
		}

		public FilterValIPRangeVM(IPRangeFilterValue model)
		{
			_model = model;
			// A range that holds one address is shown as that address; any other range is shown as
			// "start - end".
			if (model.Range.Start == model.Range.End)
				_name = model.Range.Start.ToString();
			else _name = model.Range.Start.ToString() + " - "
					+ model.Range.End.ToString();
		}

		public override string ToString()
		{
			return _name;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public static FilterValIPRangeVM Parse(string value)
		{
			var t = value.Split('-');
			switch (t.Length)
			{
				case 1:
					var z = t[0].Split('/');
					switch (z.Length)
					{
						case 1:
							var b = IPAddress.Parse(z[0].Trim());
							return new FilterValIPRangeVM(new IPRangeFilterValue(b, b));

						case 2:
							var a1 = IPAddress.Parse(z[0].Trim());
							var pref = int.Parse(z[1].Trim());
							return new FilterValIPRangeVM(new IPRangeFilterValue(a1, pref));

						default:
							throw new ArgumentException();
					}

				case 2:
					return new FilterValIPRangeVM(new IPRangeFilterValue(t[0].Trim(), t[1].Trim()));
				default:
					throw new ArgumentException();
			}
		}
	}
}

/*
 * Wraps a network index used as a filter value and shows it by the name of the matching network on
 * the owning filter's client, falling back to the number.
 */
using System;

namespace NLClientApp.Core.ViewModels
{
	public class FilterValNetworkVM
	{
		private ushort _model;

		private FilterFunctionVM _fn;

		public ushort Model
		{
			get
			{
				return _model;
			}
		}

		public FilterValNetworkVM(FilterFunctionVM fn, ushort model)
		{
			_fn = fn;
			_model = model;
		}

		private FilterFunctionVM Function
		{
			get
			{
				return _fn;
			}
		}

		public string Name
		{
			get
			{
				return ToString();
			}
		}

		public override string ToString()
		{
			// Every call scans Client.Networks again, and the first network whose Index equals the
			// value wins. If there is no match or no client, the index itself is shown, for
			// example "3".
			if (_fn != null && _fn.Filter != null && _fn.Filter.Client != null)
			{
				foreach (var item in _fn.Filter.Client.Networks)
				{
					if (item.Model.Index == _model)
						return item.NameDesc;
				}
			}
			return _model.ToString();
		}
	}
}

/*
 * Wraps an application path filter value and shows its Path as both Name and ToString text.
 */
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
	public class FilterValPathVM : ViewModel
	{
		/// <summary>
		/// Name and ToString both read Path from this, so it must be non-null before display.
		/// </summary>
		private AppPathFilterValue _model;
		public AppPathFilterValue Model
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
				return _model.Path;
			}
		}

		public FilterValPathVM(AppPathFilterValue model)
		{
			_model = model;
		}

		public override string ToString()
		{
			return _model.Path;
		}
	}
}

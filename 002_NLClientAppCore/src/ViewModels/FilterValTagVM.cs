using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
	/// <summary>
	/// Shows one application tag value; the name is the tag itself.
	/// </summary>
	public class FilterValTagVM
	{
		private AppTagFilterValue _model;

		public AppTagFilterValue Model
		{
			get
			{
				return _model;
			}
		}

		public FilterValTagVM(AppTagFilterValue model)
		{
			_model = model;
		}

		public override string ToString()
		{
			return _model.Tag;
		}
	}
}

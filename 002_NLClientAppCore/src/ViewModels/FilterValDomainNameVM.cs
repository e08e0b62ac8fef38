using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
	/// <summary>
	/// Shows one domain name value; the name is the domain itself.
	/// </summary>
	public class FilterValDomainNameVM
	{
		private DomainNameFilterValue _model;

		public DomainNameFilterValue Model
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
				return _model.Domain;
			}
		}

		public FilterValDomainNameVM(DomainNameFilterValue model)
		{
			_model = model;
		}

		public override string ToString()
		{
			return _model.Domain;
		}
	}
}

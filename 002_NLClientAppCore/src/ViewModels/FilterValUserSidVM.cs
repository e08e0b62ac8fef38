using System;
using System.Threading.Tasks;
using NetLimiter.Service;
using NLog;

namespace NLClientApp.Core.ViewModels
{
	/// <summary>
	/// Shows one user account value by its name; the SID is shown while no name is known.
	/// </summary>
	public class FilterValUserSidVM : ViewModel
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private Sid _sid;

		private string _name;

		public FilterValUserSidVM(Sid sid)
		{
			_sid = sid ?? throw new ArgumentNullException(nameof(sid));
		}

		public Sid Sid
		{
			get
			{
				return _sid;
			}
		}

		public string Name
		{
			get
			{
				return _name ?? _sid.ToString();
			}
			set
			{
				SetProperty(ref _name, value);
			}
		}

		/// <summary>
		/// Asks the service for the account name of the SID; a failed lookup leaves the name as
		/// it is.
		/// </summary>
		public async void InitSidNameAsync(NLClient client)
		{
			if (client == null)
				return;

			try
			{
				var sidName = await Task.Run(() => client.GetSidName(_sid));
				if (sidName != null && !string.IsNullOrEmpty(sidName.Name))
					Name = sidName.Name;
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "SID name lookup failed: " + _sid);
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}

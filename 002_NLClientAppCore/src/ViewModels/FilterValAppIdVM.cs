using System;
using System.Threading.Tasks;
using NetLimiter.Service;
using NLog;

namespace NLClientApp.Core.ViewModels
{
	/// <summary>
	/// Shows one application id value. An id with a SID shows the SID's account name once
	/// InitSidNameAsync has found it, and the SID itself until then.
	/// </summary>
	public class FilterValAppIdVM : ViewModel
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private AppId _id;

		private string _sidName;

		public FilterValAppIdVM(AppId id)
		{
			_id = id ?? throw new ArgumentNullException(nameof(id));
		}

		public AppId Id
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// The path, the SID's name, or both as "path (name)".
		/// </summary>
		public string Name
		{
			get
			{
				if (_sidName == null)
					return _id.ToString();

				if (_id.IsAppEmpty)
					return _sidName;

				return _id.Path + " (" + _sidName + ")";
			}
		}

		/// <summary>
		/// Asks the service for the SID's account name and raises a change of Name when it has
		/// one. An id without a SID, or a failed lookup, leaves the name as it is.
		/// </summary>
		public async void InitSidNameAsync(NLClient client)
		{
			if (_id.Sid == null || client == null)
				return;

			try
			{
				var sidName = await Task.Run(() => client.GetSidName(_id.Sid));
				if (sidName != null && !string.IsNullOrEmpty(sidName.Name))
				{
					_sidName = sidName.Name;
					OnPropertyChanged(nameof(Name));
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "SID name lookup failed: " + _id.Sid);
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}

/*
 * Plain data records for apps, tags, app–tag links and app comments, each carrying a UserId, plus
 * holders that pair an app record with its tags or with the app's view model. AdApp.IsAppEqual
 * decides whether two app records describe the same app.
 */
using LiteDB;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.Properties;
using NLClientApp.Core.ViewModels;
using NLog;
using System;
using System.Collections.Generic;

namespace NLClientApp.AppDb
{
	public class AdApp
	{
		public int Id { get; set; }

		public bool IsTrusted { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Type of the app
		/// </summary>
		public AppType Type { get; set; }

		public string SID { get; set; }

		public string PathFragment { get; set; }

		public string FileName { get; set; }

		public string IssuedToSubject { get; set; }

		public string Description { get; set; }

		public long UserId { get; set; }

		/// <summary>
		/// Compares only IsTrusted, Name, Type, SID, PathFragment and FileName, so records
		/// differing just in Id, UserId, IssuedToSubject or Description count as equal. Strings are
		/// compared by value, so null matches null, and a null at2 throws.
		/// </summary>
		public bool IsAppEqual(AdApp at2)
		{
			if (IsTrusted != at2.IsTrusted)
				return false;

			if (Name != at2.Name)
				return false;

			if (Type != at2.Type)
				return false;

			if (SID != at2.SID)
				return false;

			if (PathFragment != at2.PathFragment)
				return false;

			if (FileName != at2.FileName)
				return false;

			return true;
		}

		public enum AppType
		{
			Normal,
			Store,
			Service,
		}
	}

	public class AdTag
	{
		public int Id { get; set; }
		public long UserId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}

	/// <summary>
	/// Links an app to a tag through their integer Id values rather than holding the objects.
	/// </summary>
	public class AdAppTagPair
	{
		public int AppId { get; set; }
		public int TagId { get; set; }
		public long UserId { get; set; }
	}

	public class AdAppTags
	{
		public AdApp App { get; set; }
		public List<AdTag> Tags { get; set; }
		public bool AppChanged { get; set; }
		public bool TagsChanged { get; set; }
	}

	public class AdAppComment
    {
		public int Id { get; set; }
		public int AppId { get; set; }
		public long UserId { get; set; }
		public string Comment { get; set; }
		public bool Like { get; set; } // if true Like, if false Dislike
	}

	public class AdAppTagsAppVMPair
	{
		public AdApp AppInDb { get; set; }
		public AppVM AppInNL { get; set; }
		public List<AdTag> Tags { get; set; }
	}
}

/*
 * Keeps app tags and tag filters in the client model in step. UpdateTagsToApp replaces or merges
 * an app's tag list, sends a rebuilt AppInfo back to the model and adds a one-function FFTagEqual
 * filter for each given tag that DoesFilterForTagExist does not find.
 * GetTagListToRemoveUponFilterDelete finds the tags that only the given filter uses.
 * GetTagListFromFilters gathers every tag that any filter refers to, sorted and without
 * duplicates.
 */
using NetLimiter.Service;
using NLClientApp.Core.Properties;
using NLClientApp.Core.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace NLClientApp.TagTools
{
	public static class TagTools
	{
		/// <summary>
		/// Returns false when the app is unknown, or in merge mode when tags is null or empty. With
		/// SetWholeList, tags is assigned as given, even null. The tag list of the model's own
		/// AppInfo is changed in place.
		/// </summary>
		public static bool UpdateTagsToApp(AppId appId, List<string> tags, bool SetWholeList, NLClientVM cli)
		{
			AppInfo original_appInfo = cli.Model.GetAppInfo(appId);
			if (original_appInfo == null)
				return false;

			// Only the fields copied below carry over into the AppInfo passed to UpdateAppInfo.
			AppInfo new_appInfo = new AppInfo(original_appInfo.AppId);
			if (SetWholeList)
			{
				original_appInfo.Tags = tags;
			}
			else
			{
				if (tags == null || tags.Count == 0)
					return false;

				if (original_appInfo.Tags == null)
				{
					original_appInfo.Tags = tags;
				}
				else
				{
					// Merge example: existing [a, b] with tags [b, c] gives [a, b, c]; Find
					// returns null for a missing tag.
					foreach (var tag in tags)
					{
						string s = original_appInfo.Tags.Find(x => x == tag);
						if (s == null)
							original_appInfo.Tags.Add(tag);
					}
				}
				if (original_appInfo.Tags == null || original_appInfo.Tags.Count == 0)
					return false;
			}
			new_appInfo.CompanyName = original_appInfo.CompanyName;
			new_appInfo.FileDescription = original_appInfo.FileDescription;
			new_appInfo.FileVersion = original_appInfo.FileVersion;
			new_appInfo.ProductName = original_appInfo.ProductName;
			new_appInfo.ProductVersion = original_appInfo.ProductVersion;
			new_appInfo.Tags = original_appInfo.Tags;

			// Create Filter for tags if necessary
			if (tags != null)
			{
				foreach (string tag in tags)
				{
					if (!DoesFilterForTagExist(tag, cli))
					{
						// The filter takes the tag's name and holds a single FFTagEqual function,
						// which is the shape DoesFilterForTagExist looks for.
						Filter flt = new Filter(tag);
						flt.Functions.Add(new FFTagEqual(tag));
						cli.Model.AddFilter(flt);
					}
				}
			}
			cli.Model.UpdateAppInfo(original_appInfo.AppId, new_appInfo);
			return true;
		}

		/// <summary>
		/// Collects the distinct tag values in flt's FFTagEqual functions, then drops any that
		/// another filter also uses. For example, flt with [x, y] and another filter using y gives
		/// [x]. Returns null when nothing is left.
		/// </summary>
		public static List<string> GetTagListToRemoveUponFilterDelete(FilterVM flt, NLClientVM cli)
		{
			List<string> lst = new List<string>();
			var ftFunctions = flt.Model.Functions.FindAll(x => x is FFTagEqual);
			foreach (var f in ftFunctions)
			{
				FFTagEqual ftf = f as FFTagEqual;
				if (ftf != null)
				{
					foreach (var t in ftf.Values)
					{
						if (!lst.Any(x => x == (string)t))
							lst.Add((string)t);
					}
				}
			}
			if (lst.Count == 0)
				return null;

			foreach (var fltt in cli.Filters)
			{
				// A reference comparison skips the filter that is being deleted.
				if (fltt == flt)
					continue;

				ftFunctions = fltt.Model.Functions.FindAll(x => x is FFTagEqual);
				foreach (var ff in ftFunctions)
				{
					FFTagEqual ftf = ff as FFTagEqual;
					if (ftf != null)
					{
						foreach (var t in ftf.Values)
						{
							// The list is already deduplicated, so removing the first match
							// removes that tag entirely.
							lst.Remove((string)t);
						}
					}
				}
			}
			if (lst.Count == 0)
				return null;
			else
				return lst;
		}

		/// <summary>
		/// Checks if there is a filter with a single tag function for the given tag
		/// </summary>
		/// <param name="tag">function value to test</param>
		/// <param name="cli">NL model to get filters from</param>
		/// <returns>true if such a filter exists</returns>
		public static bool DoesFilterForTagExist(string tag, NLClientVM cli)
		{
			foreach (var flt in cli.Filters)
			{
				// Only filters with exactly one function holding exactly one value count, so a
				// filter that combines several tags does not match.
				if (flt.Functions.Count == 1)
				{
					if (flt.Functions[0].ModelType == typeof(FFTagEqual))
					{
						if (flt.Functions[0].Values.Count == 1)
						{
							FilterValTagVM flTag = flt.Functions[0].Values[0] as FilterValTagVM;
							if (tag == flTag.Model.Tag)
								return true;
						}
					}
				}
			}
			return false;
		}

		public static List<string> GetTagListFromFilters(NLClientVM cli)
		{
			// The keys handle both deduplication and ordering by the default string comparer; each
			// value equals its key.
			SortedList<string, string> lst = new SortedList<string, string>();
			foreach (var f in cli.Filters)
			{
				if (f.Functions == null)
					continue;
				foreach (var ff in f.Functions)
				{
					if (ff.ModelType != typeof(FFTagEqual))
						continue;
					foreach(var val in ff.Values)
					{
						FilterValTagVM tagVal = val as FilterValTagVM;
						if (!lst.ContainsKey(tagVal.Model.Tag))
							lst.Add(tagVal.Model.Tag, tagVal.Model.Tag);
					}
				}
			}
			return lst.Values.ToList();
		}
	}
}

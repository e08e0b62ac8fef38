/*
 * Supplies localized strings by key from the Strings resources, for use in XAML and in code alike.
 */
using System;
using System.Windows.Markup;

namespace NLClientApp.Core.MarkupExtensions
{
	public class LangExtension : MarkupExtension
	{
		public static bool DebugMode = false;
		public const string NoneString = "<none>";

		private string _langStrName;

		public LangExtension()
		{
			_langStrName = NoneString;
		}

		public LangExtension(string langStrName)
		{
			_langStrName = string.IsNullOrEmpty(langStrName) ? NoneString : langStrName;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return GetString(_langStrName);
		}

		/// <summary>
		/// In DebugMode the key itself is returned. A missing key or a failed lookup yields the key
		/// in brackets, and a literal backslash-n in a found string becomes a line break.
		/// </summary>
		public static string GetString(string name)
		{
			if (DebugMode)
				return name;
			try
			{
				var str = Properties.Strings.ResourceManager.GetString(name);
				if (str == null)
					str = $"[{name}]";
				else
					str = str.Replace(@"\n", "\n");
				return str;
			}
			catch
			{
				return $"[{name}]";
			}
		}
	}
}

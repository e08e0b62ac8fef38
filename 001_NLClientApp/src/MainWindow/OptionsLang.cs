/*
 * Describes one entry in a language choice list. The parameterless constructor builds the default
 * entry, whose label comes from a localized string. The id constructor builds its display name
 * from the culture's English and native names, adding the id. SortKey orders entries by English
 * name, or by id when there is none.
 */
using System;
using System.Globalization;
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.MainWindow
{
    public class OptionsLang
    {
        /// <summary>
        /// Id of the default entry. Its English and native names stay null, so SortKey returns this
        /// id.
        /// </summary>
        public const string DefLangId = "_def";

        public string Id { get; protected set; }
        public string Name { get; protected set; }

        public string EnglishName { get; protected set; }
        public string NativeName { get; protected set; }

        public OptionsLang()
        {
            Id = DefLangId;
            Name = LangExtension.GetString("OptionsDefLang");
        }

        public OptionsLang(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Language must have id");
            }

            Id = id;

            // An unknown culture name makes GetCultureInfo throw. The exception is swallowed, so
            // both names stay empty and Name becomes the bare id.
            try
            {
                var ci = CultureInfo.GetCultureInfo(id);
                EnglishName = ci.EnglishName;
                NativeName = ci.NativeName;
            }
            catch
            {
                // ignore
            }

            if (string.IsNullOrEmpty(EnglishName))
            {
                if (string.IsNullOrEmpty(NativeName))
                {
                    Name = id;
                }
                else
                {
                    Name = NativeName + " (" + Id + ")";
                }
            }
            else
            {
                if (string.IsNullOrEmpty(NativeName))
                {
                    Name = EnglishName + " (" + Id + ")";
                }
                else
                {
                    // For example, "de" gives "German (Deutsch - de)".
                    Name = EnglishName + " (" + NativeName + " - " + Id + ")";
                }
            }
        }

        public string SortKey
        {
            get
            {
                if (!string.IsNullOrEmpty(EnglishName))
                {
                    return EnglishName;
                }

                return Id;
            }
        }
    }
}

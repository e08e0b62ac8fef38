namespace NLClientApp.Core.MarkupExtensions
{
    /// <summary>
    /// "Key".GetString() gives the key's text, as LangExtension.GetString does.
    /// </summary>
    public static class StringExtensions
    {
        public static string GetString(this string key)
        {
            return LangExtension.GetString(key);
        }
    }
}

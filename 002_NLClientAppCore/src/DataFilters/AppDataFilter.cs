using NLClientApp.Core.ViewModels;

namespace NLClientApp.Core.DataFilters
{
    /// <summary>
    /// Filters applications by the search text, which is looked for in the app's name and path
    /// (which holds its file name).
    /// </summary>
    public class AppDataFilter : DataFilter
    {
        public static bool IsMatch(AppVM app, SearchStringParser searchString)
        {
            if (app == null || searchString == null || searchString.IsEmpty)
                return false;

            return searchString.Search(app.AppName)
                || searchString.Search(app.AppPath);
        }
    }
}

/*
 * Four sort choices; None is value 0 and so the default of an unset field.
 */
namespace NLClientApp.Modules.Blocker
{
    public enum BlockerSortBy
    {
        None,
        Name,
        Created,
        Updated,
    }
}

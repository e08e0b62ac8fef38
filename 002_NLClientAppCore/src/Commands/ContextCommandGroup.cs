namespace NLClientApp.Core.Commands
{
    /// <summary>
    /// The section of a context menu a command goes into. Menus list the sections in this order,
    /// with a separator between them.
    /// </summary>
    public enum ContextCommandGroup
    {
        GroupTreeView,
        GroupShow,
        GroupModify,
        GroupDelete
    }
}

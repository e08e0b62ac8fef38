namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// Advanced options a rule kind offers in the editor. No rule kind offers one, so RuleVM's
    /// HasAdvancedOptions stays false.
    /// </summary>
    public enum RuleAdvancedOptions
    {
        None
    }
}

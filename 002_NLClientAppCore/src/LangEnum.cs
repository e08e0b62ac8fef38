namespace NLClientApp.Core
{
    /// <summary>
    /// String resource keys named in code through nameof.
    /// </summary>
    public enum LangEnum
    {
        RuleStateQuotaOverflowed
    }
}

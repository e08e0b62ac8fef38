using System;

namespace NLClientApp.Core.DataFilters
{
    /// <summary>
    /// Marks a public property of a DataFilter that holds one filter criterion; DataFilter.Clear
    /// resets every property so marked to its default value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FilterValueAttribute : Attribute
    {
    }
}

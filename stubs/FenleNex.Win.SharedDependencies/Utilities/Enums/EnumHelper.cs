// Stand-in for the maker's shared library: enum helpers.
using System.ComponentModel;

namespace FenleNex.Win.SharedDependencies.Utilities.Enums;

public static class EnumHelper
{
    public static string GetEnumDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
        return attribute?.Description ?? value.ToString();
    }
}

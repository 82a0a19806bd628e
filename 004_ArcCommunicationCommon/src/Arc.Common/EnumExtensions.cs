using System;
using System.ComponentModel;
using System.Reflection;

namespace Arc.Common.Util
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's [Description]; its name when it has none.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? name;
        }
    }
}

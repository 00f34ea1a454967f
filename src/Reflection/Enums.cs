/*
 * Returns the text of an enum value's DescriptionAttribute, or the value's own name when its field
 * has none. A value with no field of its own, such as a combined flags value, makes GetField
 * return null and the call throw.
 */
using System;
using System.ComponentModel;

namespace Talvitra.Reflection
{
    public static class Enums
    {
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }

}

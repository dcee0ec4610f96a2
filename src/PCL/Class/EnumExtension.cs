/*
 * Turns an ERROR_PCL_UTIL value into the text of its Description attribute, or an empty string
 * when the member has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace PCL.Class
{
    public static class EnumExtension
    {
        public static string ToDescription(this Enums.ERROR_PCL_UTIL value)
        {
            try
            {
                var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : string.Empty;
            }
            catch
            {
                // Reached when, for example, an undefined value formats as a number and no field
                // of that name exists.
                return @"No Error Found";
            }
        }
    }
}

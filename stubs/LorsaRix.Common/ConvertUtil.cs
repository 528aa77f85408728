// Stand-in for LorsaRix.Common.ConvertUtil (the maker's shared library): loose conversions used by
// LorsaRix.Licensing.Util; null and DBNull give the type's default value.
using System;
using System.Globalization;

namespace LorsaRix.Common
{
    public static class ConvertUtil
    {
        public static DateTime cDate(object value)
        {
            if (value == null || value is DBNull)
            {
                return DateTime.MinValue;
            }
            return Convert.ToDateTime(value, CultureInfo.CurrentCulture);
        }

        public static int cInt(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt32(value, CultureInfo.CurrentCulture);
        }
    }
}

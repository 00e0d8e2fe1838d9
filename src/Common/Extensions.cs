#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#endregion Using Directives

namespace Cyretix.As.Oib.Common.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// A text for logs: "null" for a null list, else the count and the items.
        /// </summary>
        public static string Log<T>(this IEnumerable<T> list)
        {
            if (list == null)
            {
                return "null";
            }

            var items = list.Select(item => item == null ? "null" : item.ToString()).ToList();
            return string.Format("{0} item(s): [{1}]", items.Count, string.Join(", ", items));
        }

        /// <summary>
        /// AppendFormat that never throws: a format that does not fit its arguments is appended
        /// as it is.
        /// </summary>
        public static StringBuilder AppendFormatSafe(this StringBuilder stringBuilder, string format,
                                                     params object[] args)
        {
            try
            {
                return stringBuilder.AppendFormat(format, args);
            }
            catch (FormatException)
            {
                return stringBuilder.Append(format);
            }
        }
    }
}

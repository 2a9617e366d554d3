/*
 * Sorts .NET type names into date/time, floating-point, integer and unsupported groups, and
 * reshapes cell values for SQL text. ConvertIfNeeded first maps the InternalFlags null marker to
 * that marker. It also maps empty input to the marker when asked. It then rewrites time, date and
 * offset values as formatted strings and optionally returns text and Guids trimmed.
 */
using System.Linq;

namespace SyreRo.Model {
    public static class TypeInformation {

        public static string SqlDateTimeFormat => "yyyy-MM-dd HH:mm:ss.fff";
        public static string SqlDateTime2Format => "yyyy-MM-dd HH:mm:ss.fffffff";
        public static string SqlTimeSpanFormat => "HH:mm:ss.fff";

        public static string DateTimeOffsetType => "DateTimeOffset";
        public static string GuidType => "Guid";

        public static string GuidFullType => "System.Guid";

        public static string SqlDateTimeOffsetFormat => "yyyy-MM-dd HH:mm:ss.fffffffzzz";

        public static string DataTypeBoolean = "Boolean";

        public static string TextType => "String";
        public static string TextFullType => "System.String";

        public static string[] UnsupportedTypes = new string[] {
            "SqlGeography",
            "SqlHierarchyId"
        };

        public static string[] DateAndTimeTypes = new string[] {
          "TimeSpan",
          "DateTime",
          "DateTime2",
          "DateTimeOffset"
        };

        public static string[] FloatingPointTypes = new[] {
            "Decimal","Double","Single"
        };

        public static string[] IntegerTypes = new[] {
            "Int16","Int32","Int64","UInt16","UInt32","UInt64"
        };

        /// <summary>
        /// Matches by substring, so "DateTime2" or "Nullable&lt;DateTime&gt;" count, while plain
        /// "Time" does not.
        /// </summary>
        public static bool IsDateOrTime(string type) {
            bool isDateOrTime = false;
            foreach (string dateAndTimeType in DateAndTimeTypes) {
                if (type.Contains(dateAndTimeType))
                    isDateOrTime = true;
            }
            return isDateOrTime;
        }

        /// <summary>
        /// Exact, case-sensitive match, unlike the substring test above.
        /// </summary>
        public static bool IsUnsupportedType(string type) {
            return UnsupportedTypes.Contains(type);
        }

        public static object ConvertIfNeeded(this object input, string type, bool replaceEmptyValueByNull, bool trimString, bool isPKPart = false) {
            string inputString = input.ToString().Trim();
            if (inputString.ToLowerInvariant() == InternalFlags.Null)
                return InternalFlags.Null;
            else if (inputString == "" & replaceEmptyValueByNull)
                return InternalFlags.Null;

            System.DateTime timeValue;
            if (type.Equals("TimeSpan")) {
                // Key parts are parsed as date-time text, falling back to "00:00:00"; other values
                // are unboxed as an OLE Automation number, so 0.5 gives "12:00:00.000" and empty
                // text counts as 0.
                if (isPKPart) {
                    input = System.DateTime.TryParse(inputString, out timeValue) ? timeValue.ToString(TypeInformation.SqlTimeSpanFormat) : "00:00:00";
                }
                else {
                    input = System.DateTime.FromOADate((double)(string.IsNullOrEmpty(inputString) ? 0d : input)).ToString(TypeInformation.SqlTimeSpanFormat);
                }
            }
            if (type == TypeInformation.DateTimeOffsetType) {
                // A DateTime is used directly, anything else goes through FromOADate; Local kind
                // makes zzz print the local offset, e.g. "+02:00".
                System.DateTime dt = input as System.DateTime? ?? System.DateTime.FromOADate((double)(string.IsNullOrEmpty(inputString) ? 0d : input));
                dt = System.DateTime.SpecifyKind(dt, System.DateTimeKind.Local);
                input = dt.ToString(TypeInformation.SqlDateTimeOffsetFormat);
            }
            else if (type.StartsWith("DateTime")) {
                // Key parts must already be DateTime and keep seven fractional digits; others are
                // cut to milliseconds, so 05:06:07.1234567 becomes 05:06:07.123.
                if (isPKPart) {
                    input = ((System.DateTime)input).ToString(TypeInformation.SqlDateTime2Format);
                }
                else {
                    input = (input as System.DateTime? ?? System.DateTime.FromOADate((double)(string.IsNullOrEmpty(inputString) ? 0d : input))).ToString(TypeInformation.SqlDateTimeFormat);
                }
            }
            else if (type == TypeInformation.GuidType) {
                // Guids come back as the trimmed text, not the original object.
                input = inputString;
            }
            // Only the exact name "String" is trimmed; "System.String" passes through unchanged.
            if (trimString && type == TypeInformation.TextType)
                input = inputString;
            return input;
        }

        /// <summary>
        /// Exact short names only, so "System.Double" is not treated as floating point.
        /// </summary>
        public static bool HandleAsFloatingPoint(string type) {
            return FloatingPointTypes.Contains(type);
        }

        public static bool HandleAsInteger(string type) {
            return IntegerTypes.Contains(type);
        }
    }
}

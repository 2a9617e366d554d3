/*
 * Gathers the fixed keys of the extended properties this code recognises, each in its own nested
 * static class so callers write, for example, IsHiddenFlag.Name. Some classes also carry a flag
 * value or a separator. GetPropertyFromComment parses a JSON array of key/value pairs and picks
 * out one entry by its key.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;

namespace SyreRo.Model
{
    internal static class InternalExtendedProperties
    {
        public static class IsHiddenFlag
        {
            /// <summary>
            /// Each flag class pairs its key in Name with the literal "1" in Value.
            /// </summary>
            public static string Name { get { return "MDM_IsHidden"; } }
            public static string Value { get { return "1"; } }
        }

        public static class DisplayNameForeignKey
        {
            public static string Name { get { return "MDM_FK_DISPLAY"; } }
            public static string Prefix { get { return "{"; } }
            public static string Postfix { get { return "}"; } }
        }
        
        public static class PersistDefault
        {
            public static string Name { get { return "MDM_PersistDefault"; } }
            public static string Value { get { return "1"; } }
        }

        public static class FreezePanes
        {
            public static string Name { get { return "MDM_FreezePanes"; } }
            public static string Value { get { return "1"; } }
        }
        
        public static class MandatoryField
        {
            public static string Name { get { return "MDM_IsMandatory"; } }
            public static string Value { get { return "1"; } }
        }
        
        public static class ConnectionColor
        {
            public static string Name { get { return "MDM_ConnectionColor"; } }
        }

        public static class FormatString
        {
            public static string Name { get { return "MDM_FormatString"; } }
        }

        public static class SimpleValidationList
        {
            public static string Name { get { return "MDM_SimpleValidationList"; } }
            /// <summary>
            /// This separator is a string, while Filter and Sorting expose char separators. Callers
            /// splitting on them use different string.Split overloads.
            /// </summary>
            public static string ListSeparator { get { return ";"; } }
        }

        public static class Description
        {
            public static string Name { get { return "MDM_Description"; } }
        }

        public static class Example
        {
            public static string Name { get { return "MDM_Example"; } }
        }

        public static class SCDType
        {
            /// <summary>
            /// Unlike every other key in this class, this one has no "MDM_" prefix.
            /// </summary>
            public static string Name { get { return "SCDType"; } }
        }

        public static class DisplayName
        {
            public static string Name { get { return "MDM_DisplayName"; } }
        }

        public static class Filter
        {
            public static string Name { get { return "MDM_Filter"; } }
            public static char ListSeparator { get { return ','; } }
        }

        public static class View
        {
            public static string Name { get { return "MDM_View"; } }
        }

        public static class IsReadOnly
        {
            public static string Name { get { return "MDM_IsReadOnly"; } }
            public static string Value { get { return "1"; } }
        }

        public static class Sorting
        {
            public static string Name { get { return "MDM_Sort"; } }
            public static char Separator { get { return ';'; } }
        }


        public static class InfoUrl
        {
            public static string Name { get { return "MDM_InfoUrl"; } }
        }
        
        public static class ExportOrderBy
        {
            public static string Name { get { return "MDM_ExportOrderBy"; } }
        }

        public static class HeaderColor
        {
            public static string Name { get { return "MDM_HeaderColor"; } }
        }

        /// <summary>
        /// Expects a JSON array of objects with Key and Value fields, the shape Json.NET uses for
        /// KeyValuePair. For example, [{"Key":"MDM_View","Value":"v"}] with key "MDM_View" gives
        /// that pair. Single throws if the key is missing or appears twice. The catch turns that,
        /// invalid JSON, a null comment or a JSON null into a null result, so null stands for every
        /// failure.
        /// </summary>
        static public KeyValuePair<string, string>? GetPropertyFromComment(this string comment, string key)
        {
            try
            {
                var properties = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(comment);

                return properties.Single(x => x.Key == key);
            }
            catch
            {
                return null;
            }
        }
    }
}

/*
 * Creates, finds and deletes worksheets in the running Excel instance. Each sheet is identified by
 * a "Name" custom property written at creation, not by its tab name. HasSheet and GetSheet scan
 * every worksheet and compare that property case-insensitively. GetUniqueSheetName removes the
 * characters stripped below and adds a counter until no sheet carries the resulting name in its
 * property.
 */
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using System.Text;

namespace SyreRo.Controller
{
    internal class SheetController
    {
        private static Application XlApplication
        {
            get { return Globals.ThisAddIn.Application; }
        }

        private static Sheets Worksheets
        {
            get { return XlApplication.Worksheets; }
        }

        private const bool EnableDebug = false;

        public Worksheet CreateInputSheet(string sheetName)
        {
            // An existing sheet is returned unchanged; the sheet is activated either way.
            var inputSheet = CreateSheetIfNotExists(sheetName, XlSheetVisibility.xlSheetVisible);
            inputSheet.Activate();
            return inputSheet;
        }

        public Worksheet CreateValidationListSheet(string sheetName)
        {
            // Validation-list sheets are very hidden, so they do not appear in Excel's unhide
            // list.
            return CreateSheetIfNotExists(sheetName, XlSheetVisibility.xlSheetVeryHidden);
        }

        /// <summary>
        /// When "Data" is taken, "Data_1", "Data_2" and so on are tried. The check is against the
        /// custom property, not the tab name.
        /// </summary>
        public static string GetUniqueSheetName(string sheetName, string suffix = "")
        {
            var validName = GetValidSheetName(sheetName, suffix);
            var counter = 1;
            while (HasSheet(validName))
            {
                validName = GetValidSheetName(sheetName, suffix, $"_{counter}");
                counter++;
            }

            return validName;
        }



        private static string GetValidSheetName(string sheetName, string suffix, string counterSuffix = "")
        {
            sheetName = sheetName
                .Replace(":", string.Empty)
                .Replace("?", string.Empty)
                .Replace("*", string.Empty)
                .Replace("[", string.Empty)
                .Replace("]", string.Empty)
                .Replace(@"\", string.Empty)
                .Replace("/", string.Empty);
            if ((sheetName + suffix + counterSuffix).Length > ExcelLimitations.MaximumLengthSheetName)
            {
                // Without a suffix, the name is cut so that it plus the counter suffix fits the
                // maximum length.
                if (suffix == string.Empty)
                    return sheetName.Substring(0, ExcelLimitations.MaximumLengthSheetName - suffix.Length - counterSuffix.Length) + suffix + counterSuffix;

                // Determine a random Ascii character
                var random = new Random(sheetName.Length);
                var character = (char)(65 + random.Next(0, 25));
                var randomNumber = random.Next(1, 1000000);
                return "MDM_" + character + randomNumber + suffix + counterSuffix;
            }

            return sheetName + suffix + counterSuffix;
        }

        public void DeleteIfExists(string name)
        {
            if (name == null)
                return;

            if (!HasSheet(name))
                return;

            ManagedSheetEntry settingToRestore = null;
            try
            {
                // The returned entry is given back when the state is switched on again in finally,
                // even if deletion throws.
                settingToRestore = XlApplication.SetApplicationState(false);
                var sheet = GetSheet(name);
                sheet.Visible = XlSheetVisibility.xlSheetVisible;
                sheet.Delete();
            }
            finally
            {
                XlApplication.SetApplicationState(true, settingToRestore);
                GC.Collect();
            }
        }

        private Worksheet CreateSheetIfNotExists(string name, XlSheetVisibility visibility)
        {
            if (HasSheet(name))
                return GetSheet(name);

            // A new sheet is always inserted before the first sheet.
            var sheet = (Worksheet)Worksheets.Add(Worksheets.Item[1]);
            sheet.Name = name;
            // This property value is what HasSheet and GetSheet match, so renaming the tab does
            // not change lookups.
            sheet.CustomProperties.SetValue(CustomPropertyName, name);
            sheet.Visible = visibility;
            return sheet;
        }

        public const string CustomPropertyName = "Name";

        /// <summary>
        /// Returns null when no sheet carries the value. Sheets without the property compare as
        /// null and match only a null argument.
        /// </summary>
        public Worksheet GetSheet(string customPropertyName)
        {
            return Worksheets.Cast<Worksheet>()
                .FirstOrDefault(sheet => GetCustomPropertyValue(sheet.Name, CustomPropertyName)?.ToLower() == customPropertyName?.ToLower());
        }


        public static bool HasSheet(string customPropertyName)
        {
            return Worksheets.Cast<Worksheet>()
                .Any(sheet => GetCustomPropertyValue(sheet.Name, CustomPropertyName)?.ToLower() == customPropertyName?.ToLower());
        }

        public static string GetCustomPropertyNameOfSheet(string sheetName)
        {
            return GetCustomPropertyValue(sheetName, CustomPropertyName);
        }

        public static string GetCustomPropertyValue(string sheetName, string propertyName)
        {
            // The tab is looked up outside the try, so an unknown tab name throws instead of
            // returning null.
            Worksheet worksheet = Worksheets[sheetName];
            var wsProperties = worksheet.CustomProperties;

            try
            {
                return wsProperties.GetValue(propertyName);
            }
            catch (Exception)
            {
                return null;
            }
        }


    }
}

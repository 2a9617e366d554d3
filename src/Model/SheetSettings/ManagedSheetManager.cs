using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace SyreRo.Model.SheetSettings
{
    /// <summary>
    /// The entries of all sheets the add-in manages. A sheet belongs to the entry whose input or
    /// validation-list sheet carries its name.
    /// </summary>
    public static class ManagedSheetManager
    {
        private static readonly List<ManagedSheetEntry> ManagedSheets = new List<ManagedSheetEntry>();

        private static ManagedSheetEntry _dummySettings;

        private static Application XlApplication { get { return Globals.ThisAddIn.Application; } }

        /// <summary>
        /// Stands for any sheet the add-in does not manage, so callers can always read IsDummy.
        /// Made once, as making it looks up the workbook's sheet names.
        /// </summary>
        private static ManagedSheetEntry DummySettings
        {
            get { return _dummySettings ?? (_dummySettings = new ManagedSheetEntry(null, "", "", "", "", true)); }
        }

        /// <summary>
        /// The entry of the given sheet, or of the active sheet when none is given. A sheet that is
        /// not managed gets the dummy entry.
        /// </summary>
        public static ManagedSheetEntry GetSettings(Worksheet sheet = null)
        {
            sheet = sheet ?? XlApplication.ActiveSheet as Worksheet;
            if (sheet == null)
                return DummySettings;

            string sheetName = sheet.Name;
            return ManagedSheets.FirstOrDefault(x => x.NameInputSheet == sheetName || x.NameValidationListSheet == sheetName) ?? DummySettings;
        }

        /// <summary>
        /// Entries of the table sheets loaded through the connection with this key.
        /// </summary>
        public static List<ManagedSheetEntry> GetAllSettingsForConnection(string serverKey)
        {
            return ManagedSheets.Where(x => x.Connection != null && x.Connection.GetServerKey() == serverKey).ToList();
        }

        public static void AddSettings(ManagedSheetEntry se)
        {
            ManagedSheets.Add(se);
        }

        public static void RemoveSettings(ManagedSheetEntry se)
        {
            ManagedSheets.Remove(se);
        }

        public static void RemoveSettings(string name)
        {
            ManagedSheets.RemoveAll(x => x.Name == name);
        }

        /// <summary>
        /// True when any managed sheet has edits that are not saved.
        /// </summary>
        public static bool UnsavedChangesPresent()
        {
            return ManagedSheets.Any(x => !x.IsDummy && x.ChangeTracker.DataChanged());
        }

        public static void Reset()
        {
            ManagedSheets.Clear();
        }
    }
}

/*
 * Manages defined names in the active workbook. It adds or updates names and records the ones it
 * created together with a sheet label, so they can later be deleted for one sheet or all at once.
 * The Names collection is captured in the constructor, so an instance stays bound to whichever
 * workbook was active then. Dispose deletes every name this instance added.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreRo.Model
{
    public class ExcelNameManager : IDisposable
    {
        private readonly Names _names;
        /// <summary>
        /// Maps each key this instance created to the sheet label given at creation. Names that
        /// already existed and were only updated are not recorded here, so they are never deleted
        /// by this class.
        /// </summary>
        private readonly Dictionary<string, string> _namedRanges = new Dictionary<string, string>();
        public ExcelNameManager()
        {
            var workbook = Globals.ThisAddIn.Application.ActiveWorkbook;

            _names = workbook.Names;
        }

        public void Dispose()
        {
            ClearNamedRanges();
        }

        public void AddOrReplaceNamedRange(string key, string value, string sheetName = "")
        {
            var name = GetNameIfExists(key);
            
            if (name != null)
            {
                name.RefersToLocal = value;
                // An existing name is repointed in place, and its visibility is reset to follow
                // ApplicationState.Debug, the same as a newly added name.
                name.Visible = ApplicationState.Debug;
            }
            else
            {
                // The arguments are positional: the third sets Visible and the eighth is
                // RefersToLocal. The value is therefore read in the user's locale formula syntax.
                _names.Add(key, Type.Missing, ApplicationState.Debug, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, value,Type.Missing, Type.Missing, Type.Missing);

                _namedRanges.Add(key, sheetName);
            }
        }

        public Name GetNameIfExists(string key)
        {
            // Scans the collection in order with an exact, case-sensitive comparison and returns
            // null when no name matches.
            return _names.Cast<Name>().Where(n => n.Name == key).FirstOrDefault();
        }

        public void ClearNamedRanges()
        {
            ClearNamedRangesFromSheet("", true);
        }

        /// <summary>
        /// Keys are first collected in a list, because removing them from the dictionary inside the
        /// foreach would break the enumeration. The finally block still drops the keys of names
        /// already deleted if a later Delete throws.
        /// </summary>
        public void ClearNamedRangesFromSheet(string sheetName, bool allSheets = false)
        {
            var removeList = new List<string>();
            
            try
            {
                foreach (var nr in _namedRanges)
                {
                    if (allSheets || nr.Value == sheetName)
                    {
                        _names.Item(nr.Key).Delete();

                        removeList.Add(nr.Key);
                    }
                }
            }
            finally
            {
                foreach (var n in removeList)
                {
                    _namedRanges.Remove(n);
                }
            }
        }
    }
}

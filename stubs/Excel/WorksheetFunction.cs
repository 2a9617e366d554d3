// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the worksheet functions COUNTIF and COUNTIFS, counting the cells for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class WorksheetFunction
    {
        private readonly Application _application;

        internal WorksheetFunction(Application application)
        {
            _application = application;
        }

        /// <summary>COUNTIF: cells of the range meeting the criterion (number, text with wildcards, or "&gt;5" style).</summary>
        public double CountIf(Range Arg1, object Arg2)
        {
            return CountIfs(Arg1, Arg2);
        }

        /// <summary>COUNTIFS: positions where every range meets its criterion; the ranges must have the same shape.</summary>
        public double CountIfs(Range Arg1, object Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null,
            object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null,
            object Arg13 = null, object Arg14 = null)
        {
            var pairs = new List<(Range Range, Criterion Criterion)> { (Arg1, new Criterion(Arg2)) };
            object[] rest = { Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14 };
            for (int i = 0; i + 1 < rest.Length; i += 2)
            {
                if (CellValues.IsMissing(rest[i]))
                    break;
                if (!(rest[i] is Range range))
                    throw new COMException("Unable to get the CountIfs property of the WorksheetFunction class", unchecked((int)0x800A03EC));
                pairs.Add((range, new Criterion(rest[i + 1])));
            }

            Area shape = Arg1.Areas0[0];
            if (pairs.Any(p => p.Range.Areas0[0].RowCount != shape.RowCount || p.Range.Areas0[0].ColumnCount != shape.ColumnCount))
                throw new COMException("Unable to get the CountIfs property of the WorksheetFunction class", unchecked((int)0x800A03EC));

            // Only the part of each range up to its sheet's last used row and column can hold values;
            // every position beyond that is blank in all ranges.
            int rows = 0, cols = 0;
            foreach (var pair in pairs)
            {
                Area a = pair.Range.Areas0[0];
                var used = pair.Range.Sheet.UsedBounds;
                rows = Math.Max(rows, Math.Min(a.RowCount, Math.Max(0, used.Row2 - a.Row1 + 1)));
                cols = Math.Max(cols, Math.Min(a.ColumnCount, Math.Max(0, used.Col2 - a.Col1 + 1)));
            }

            long count = 0;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    if (pairs.All(p => p.Criterion.Matches(p.Range.Sheet.ValueAt(p.Range.Areas0[0].Row1 + i, p.Range.Areas0[0].Col1 + j))))
                        count++;
                }
            }

            if (pairs.All(p => p.Criterion.Matches(null)))
                count += shape.CellCount - (long)rows * cols;

            return count;
        }
    }
}

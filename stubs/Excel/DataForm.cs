// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel) on this machine, where Excel
// does not exist: the Data Form that Worksheet.ShowDataForm shows - one row of the list (the table
// or used area holding the active cell) as labelled text boxes; edits are written back to the cells.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    public class DataForm : Form
    {
        private readonly Worksheet _sheet;
        private readonly int _headerRow;
        private readonly int _lastRow;
        private readonly List<int> _columns;
        private readonly Dictionary<int, TextBox> _boxes = new Dictionary<int, TextBox>();
        private readonly Label _position = new Label { AutoSize = true };
        private int _row;

        private DataForm(Worksheet sheet, Area list, int row)
        {
            _sheet = sheet;
            _headerRow = list.Row1;
            _lastRow = Math.Max(list.Row2, list.Row1 + 1);
            _columns = Enumerable.Range(list.Col1, list.ColumnCount).Where(c => !sheet.IsColumnHidden(c)).ToList();

            Text = sheet.Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoScroll = true;

            var fields = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            foreach (int col in _columns)
            {
                var label = new Label { Text = sheet.TextAt(_headerRow, col), AutoSize = true, Anchor = AnchorStyles.Left };
                var box = new TextBox { Width = 260, Name = "field" + col };
                _boxes[col] = box;
                fields.Controls.Add(label);
                fields.Controls.Add(box);
            }

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Right, AutoSize = true };
            buttons.Controls.Add(_position);
            // Excel's Data Form also has Delete, Restore and Criteria buttons. This stub offers
            // only New, Find Prev, Find Next and Close.
            buttons.Controls.Add(MakeButton("New", (s, e) => NewRecord()));
            buttons.Controls.Add(MakeButton("Find Prev", (s, e) => MoveTo(_row - 1)));
            buttons.Controls.Add(MakeButton("Find Next", (s, e) => MoveTo(_row + 1)));
            Button close = MakeButton("Close", (s, e) => Close());
            buttons.Controls.Add(close);
            CancelButton = close;

            Controls.Add(fields);
            Controls.Add(buttons);
            ClientSize = new Size(520, Math.Min(600, 40 + _columns.Count * 28));
            FormClosing += (s, e) => Commit();

            Load(Math.Max(_headerRow + 1, Math.Min(row, _lastRow)));
        }

        /// <summary>Shows the Data Form for the list around the active cell of the sheet (modal).</summary>
        internal static void ShowFor(Worksheet sheet)
        {
            Range active = sheet.ActiveCell;
            ListObject table = sheet.ListObjects.Items.FirstOrDefault(x => x.Area.Contains(active.Row, active.Column));
            Area list = table?.Area ?? sheet.UsedRange.Areas0[0];
            if (list.ColumnCount > 32)
                throw new System.Runtime.InteropServices.COMException("Too many fields in the data form.", unchecked((int)0x800A03EC));
            using (var form = new DataForm(sheet, list, active.Row))
                form.ShowDialog();
        }

        /// <summary>Sets the text box of the field with this header (as the user would type it).</summary>
        public void SetField(string header, string text)
        {
            int col = _columns.First(c => _sheet.TextAt(_headerRow, c) == header);
            _boxes[col].Text = text;
        }

        /// <summary>Writes changed fields to the row and shows another row of the list.</summary>
        public void MoveTo(int row)
        {
            Commit();
            Load(Math.Max(_headerRow + 1, Math.Min(row, _lastRow)));
        }

        /// <summary>Writes changed fields and shows an empty row below the list.</summary>
        public void NewRecord()
        {
            Commit();
            int row = _headerRow + 1;
            for (int r = _lastRow; r > _headerRow; r--)
            {
                if (_columns.Any(c => _sheet.ValueAt(r, c) != null))
                {
                    row = r + 1;
                    break;
                }
            }

            Load(row);
        }

        private void Load(int row)
        {
            _row = row;
            foreach (var pair in _boxes)
            {
                // Formula cells get an editable text box here showing their displayed text, and
                // edits are written back over the formula. Excel's Data Form shows a formula
                // field's value as a label that cannot be edited.
                pair.Value.Text = CellValues.FormulaText(_sheet.GetCell(row, pair.Key)) == "" ? "" : _sheet.TextAt(row, pair.Key);
                pair.Value.Tag = pair.Value.Text;
            }

            _position.Text = (row - _headerRow) + " of " + Math.Max(1, _lastRow - _headerRow);
        }

        private void Commit()
        {
            foreach (var pair in _boxes)
            {
                if ((string)pair.Value.Tag == pair.Value.Text)
                    continue;
                var cell = new Range(_sheet, new Area(_row, pair.Key, _row, pair.Key), RangeKind.Cells);
                try
                {
                    cell.Value2 = pair.Value.Text.Length == 0 ? null : pair.Value.Text;
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    MessageBox.Show(this, ex.Message, "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                pair.Value.Tag = pair.Value.Text;
            }
        }

        private static Button MakeButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, Width = 90 };
            button.Click += click;
            return button;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyreRo.Model.SyncData
{
    /// <summary>
    /// The file chosen for Import from File: a JSON file as written by Export to File(s) (an array
    /// with one object per row), or a CSV file. GetDataTable reads it into the shape (column names
    /// and types) of the target table, so it can be synced like a source table.
    /// </summary>
    public class ImportFileInfo
    {
        public ImportFileInfo(string sourceFilePath, bool columnNamesOnFirstRow, string csvColumnDelimiter, DataTable emptyTargetDataTable)
        {
            SourceFilePath = sourceFilePath;
            ColumnNamesOnFirstRow = columnNamesOnFirstRow;
            CsvColumnDelimiter = csvColumnDelimiter;
            EmptyTargetDataTable = emptyTargetDataTable;
        }

        private string SourceFilePath { get; }

        private bool ColumnNamesOnFirstRow { get; }

        /// <summary>
        /// Null when none was chosen; the tab entry arrives as the text \t.
        /// </summary>
        private string CsvColumnDelimiter { get; }

        private DataTable EmptyTargetDataTable { get; }

        /// <summary>
        /// Reads the file into a new table with the target's column names and types. File columns
        /// the target lacks are ignored, target columns the file lacks stay NULL, and empty CSV
        /// fields are NULL. A .csv file is read as CSV, any other file as JSON.
        /// </summary>
        public DataTable GetDataTable()
        {
            var dataTable = new DataTable(EmptyTargetDataTable.TableName);
            foreach (DataColumn column in EmptyTargetDataTable.Columns)
                dataTable.Columns.Add(column.ColumnName, column.DataType);

            if (Path.GetExtension(SourceFilePath).ToLower() == ".csv")
                FillFromCsv(dataTable);
            else
                FillFromJson(dataTable);

            return dataTable;
        }

        private void FillFromJson(DataTable dataTable)
        {
            // Dates stay text until they meet their column type, so a text column keeps its value
            // as written; decimals keep their precision.
            JArray rows;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(SourceFilePath))) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                rows = JArray.Load(reader);

            foreach (JObject item in rows.OfType<JObject>())
            {
                var row = dataTable.NewRow();
                foreach (DataColumn column in dataTable.Columns)
                {
                    var token = item.GetValue(column.ColumnName, StringComparison.OrdinalIgnoreCase);
                    row[column] = token == null || token.Type == JTokenType.Null
                        ? DBNull.Value
                        : token.ToObject(column.DataType);
                }
                dataTable.Rows.Add(row);
            }
        }

        private void FillFromCsv(DataTable dataTable)
        {
            var delimiter = CsvColumnDelimiter == "\\t" ? "\t" : CsvColumnDelimiter ?? CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            var records = ParseCsv(File.ReadAllText(SourceFilePath), delimiter);

            // Map each file field to a target column: by header name, or else by position.
            var columnMap = new List<DataColumn>();
            if (ColumnNamesOnFirstRow && records.Count > 0)
            {
                columnMap.AddRange(records[0].Select(x => dataTable.Columns.Cast<DataColumn>()
                    .FirstOrDefault(c => string.Equals(c.ColumnName, x.Trim(), StringComparison.OrdinalIgnoreCase))));
                records.RemoveAt(0);
            }
            else
            {
                columnMap.AddRange(dataTable.Columns.Cast<DataColumn>());
            }

            foreach (var record in records)
            {
                var row = dataTable.NewRow();
                for (int i = 0; i < record.Count && i < columnMap.Count; i++)
                {
                    if (columnMap[i] != null && record[i] != string.Empty)
                        row[columnMap[i]] = ConvertCsvValue(record[i], columnMap[i].DataType);
                }
                dataTable.Rows.Add(row);
            }
        }

        private static object ConvertCsvValue(string value, Type dataType)
        {
            if (dataType == typeof(Guid))
                return Guid.Parse(value);
            if (dataType == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(value, CultureInfo.CurrentCulture);
            if (dataType == typeof(TimeSpan))
                return TimeSpan.Parse(value, CultureInfo.CurrentCulture);
            if (dataType == typeof(byte[]))
                return Convert.FromBase64String(value);
            if (dataType == typeof(bool) && (value == "0" || value == "1"))
                return value == "1";

            return Convert.ChangeType(value, dataType, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Splits CSV text into records of fields. A field in double quotes may hold the delimiter,
        /// line breaks and doubled quotes; empty lines are skipped.
        /// </summary>
        private static List<List<string>> ParseCsv(string text, string delimiter)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var field = new StringBuilder();
            bool inQuotes = false, quoted = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') inQuotes = false;
                    else field.Append(c);
                }
                else if (c == '"' && field.Length == 0) { inQuotes = quoted = true; }
                else if (string.CompareOrdinal(text, i, delimiter, 0, delimiter.Length) == 0)
                {
                    record.Add(field.ToString()); field.Clear(); quoted = false;
                    i += delimiter.Length - 1;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (record.Count > 0 || field.Length > 0 || quoted) { record.Add(field.ToString()); records.Add(record); }
                    record = new List<string>(); field.Clear(); quoted = false;
                }
                else field.Append(c);
            }

            if (record.Count > 0 || field.Length > 0 || quoted) { record.Add(field.ToString()); records.Add(record); }

            return records;
        }
    }
}

// Stand-in for Microsoft Excel and its Office interop assembly, which cannot be had or run here.
// It has only the members that CompareExcel's Program.cs calls, and reads the workbooks for real
// with ExcelDataReader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlLookAt { xlWhole = 1 }

    public enum XlSearchDirection { xlNext = 1 }

    public enum XlReferenceStyle { xlA1 = 1 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class ApplicationClass : Application { }

    public class Workbooks
    {
        // The .csv and .xls readers need the code page encodings.
        static Workbooks() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter,
            object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            bool csv = Path.GetExtension(Filename).Equals(".csv", StringComparison.OrdinalIgnoreCase);
            Workbook book = new Workbook();
            using (FileStream stream = File.OpenRead(Filename))
            using (IExcelDataReader reader = csv
                ? ExcelReaderFactory.CreateCsvReader(stream, new ExcelReaderConfiguration { AutodetectSeparators = new[] { ',' } })
                : ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(c => Value2Of(reader.GetValue(c), csv)).ToArray());
                    book.Worksheets.Add(new Worksheet(rows));
                } while (reader.NextResult());
            }
            return book;
        }

        // Excel holds a number, a date too, as a double, and opens a .csv field that reads as a
        // number as one; an empty field is an empty cell.
        static object Value2Of(object value, bool csv)
        {
            if (value is DateTime date)
                return date.ToOADate();
            if (csv && value is string text)
                return text.Length == 0 ? null
                    : double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) ? number : text;
            return value;
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();

        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }
    }

    public class Sheets
    {
        readonly List<Worksheet> sheets = new List<Worksheet>();

        // 1-based, as in Excel.
        public object this[object Index] => sheets[(int)Index - 1];

        internal void Add(Worksheet sheet) => sheets.Add(sheet);
    }

    public class Worksheet
    {
        readonly List<object[]> rows;

        // What the last Find looked for, which FindNext looks for again.
        internal string FindWhat;

        // The used range runs from A1 to the last row and the last column that hold a value.
        internal readonly int LastRow, LastColumn;

        internal Worksheet(List<object[]> rows)
        {
            this.rows = rows;
            LastRow = Math.Max(1, rows.FindLastIndex(row => row.Any(value => value != null)) + 1);
            LastColumn = Math.Max(1, rows.Select(row => Array.FindLastIndex(row, value => value != null) + 1).DefaultIfEmpty().Max());
        }

        internal object Cell(int row, int column) =>
            row <= rows.Count && column <= rows[row - 1].Length ? rows[row - 1][column - 1] : null;

        public Range UsedRange => new Range(this, 1, 1, LastRow, LastColumn, Range.Unit.Cells);

        public Range Columns => new Range(this, 1, 1, LastRow, LastColumn, Range.Unit.Columns);

        // Cell1 and Cell2 are A1 references such as "B5"; a missing Cell2 makes a one-cell range.
        public Range get_Range(object Cell1, object Cell2)
        {
            (int row1, int column1) = Parse((string)Cell1);
            (int row2, int column2) = Cell2 is string cell2 ? Parse(cell2) : (row1, column1);
            return new Range(this, row1, column1, row2, column2, Range.Unit.Cells);
        }

        static (int row, int column) Parse(string reference)
        {
            reference = reference.Replace("$", "").ToUpperInvariant();
            int i = 0, column = 0;
            while (i < reference.Length && char.IsLetter(reference[i]))
                column = column * 26 + reference[i++] - 'A' + 1;
            return (int.Parse(reference.Substring(i), CultureInfo.InvariantCulture), column);
        }
    }

    public class Range
    {
        // What Count and the indexer count in: cells, or whole rows or columns.
        internal enum Unit { Cells, Rows, Columns }

        readonly Worksheet sheet;
        readonly int row1, column1, row2, column2;
        readonly Unit unit;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2, Unit unit)
        {
            this.sheet = sheet;
            this.row1 = row1;
            this.column1 = column1;
            this.row2 = row2;
            this.column2 = column2;
            this.unit = unit;
        }

        public Range Rows => new Range(sheet, row1, column1, row2, column2, Unit.Rows);

        public int Count => unit == Unit.Rows ? row2 - row1 + 1
            : unit == Unit.Columns ? column2 - column1 + 1
            : (row2 - row1 + 1) * (column2 - column1 + 1);

        // Of a range of columns, the RowIndex-th column; else the cell at RowIndex, ColumnIndex.
        public object this[object RowIndex, object ColumnIndex] => unit == Unit.Columns
            ? new Range(sheet, row1, column1 + (int)RowIndex - 1, row2, column1 + (int)RowIndex - 1, Unit.Cells)
            : new Range(sheet, row1 + (int)RowIndex - 1, column1 + (int)ColumnIndex - 1,
                row1 + (int)RowIndex - 1, column1 + (int)ColumnIndex - 1, Unit.Cells);

        // The value of the first cell: null when empty, else a double, string or bool.
        public object Value2 => sheet.Cell(row1, column1);

        public Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder,
            object SearchDirection, object MatchCase, object MatchByte, object SearchFormat)
        {
            sheet.FindWhat = Convert.ToString(What);
            return FindNext(After);
        }

        // Searches by rows from the cell after After (after the range's first cell when After is
        // missing) and wraps round to the top. A cell matches when its whole text equals the text
        // the last Find sought, in any case; null when none does.
        public Range FindNext(object After)
        {
            int width = column2 - column1 + 1, cells = (row2 - row1 + 1) * width;
            int start = After is Range after ? (after.row1 - row1) * width + after.column1 - column1 : 0;
            for (int k = 1; k <= cells; k++)
            {
                int n = (start + k) % cells, row = row1 + n / width, column = column1 + n % width;
                if (string.Equals(Convert.ToString(sheet.Cell(row, column)), sheet.FindWhat, StringComparison.OrdinalIgnoreCase))
                    return new Range(sheet, row, column, row, column, Unit.Cells);
            }
            return null;
        }

        // The A1 address of the first cell, such as "$A$5".
        public string get_Address(object RowAbsolute, object ColumnAbsolute, object ReferenceStyle, object External, object RelativeTo) =>
            "$" + Letters(column1) + "$" + row1;

        static string Letters(int column) =>
            column == 0 ? "" : Letters((column - 1) / 26) + (char)('A' + (column - 1) % 26);
    }
}

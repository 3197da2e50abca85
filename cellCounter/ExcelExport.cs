using System;
using System.Globalization;
using System.Text;
using BusinessFacade.Model;

namespace cellCounter
{
    /// <summary>
    /// Builds the table of objects as an Excel 2003 XML spreadsheet (SpreadsheetML): the header,
    /// one line per object and the footer, written one after the other, make the whole file.
    /// </summary>
    static class ExcelExport
    {
        #region Attributes

        private static readonly string[] _columns = new string[]
        {
            "Number", "Type", "Location X", "Location Y", "Integral", "Contrast", "Length", "Birth", "Death"
        };

        #endregion

        #region Public API

        /// <summary>
        /// The workbook up to the header row. rows counts every row of the table, the header row
        /// included; Excel refuses a file with more rows than ExpandedRowCount.
        /// </summary>
        public static string GetHeader(int rows)
        {
            StringBuilder header = new StringBuilder();
            header.AppendLine("<?xml version=\"1.0\"?>");
            header.AppendLine("<?mso-application progid=\"Excel.Sheet\"?>");
            header.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"");
            header.AppendLine(" xmlns:o=\"urn:schemas-microsoft-com:office:office\"");
            header.AppendLine(" xmlns:x=\"urn:schemas-microsoft-com:office:excel\"");
            header.AppendLine(" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
            header.AppendLine(" <Worksheet ss:Name=\"Objects\">");
            header.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "  <Table ss:ExpandedColumnCount=\"{0}\" ss:ExpandedRowCount=\"{1}\" x:FullColumns=\"1\" x:FullRows=\"1\">",
                _columns.Length, rows));
            header.Append(GetRow(_columns));
            return header.ToString();
        }

        /// <summary>
        /// One row for the object; the location is in image pixels and the contrast is
        /// Death - Birth.
        /// </summary>
        public static string GetLine(PixObject pixObject)
        {
            return GetRow(pixObject.Number, pixObject.Type.ToString(),
                Math.Round(pixObject.Location.X, 2), Math.Round(pixObject.Location.Y, 2),
                pixObject.Integral, pixObject.Death - pixObject.Birth, pixObject.Length,
                pixObject.Birth, pixObject.Death);
        }

        public static string GetFooter()
        {
            return "  </Table>" + Environment.NewLine + " </Worksheet>" + Environment.NewLine +
                "</Workbook>" + Environment.NewLine;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Strings become String cells and everything else Number cells, written in the invariant
        /// culture as the format requires.
        /// </summary>
        private static string GetRow(params object[] values)
        {
            StringBuilder row = new StringBuilder();
            row.AppendLine("   <Row>");
            foreach (object value in values)
            {
                row.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "    <Cell><Data ss:Type=\"{0}\">{1}</Data></Cell>", value is string ? "String" : "Number", value));
            }
            row.AppendLine("   </Row>");
            return row.ToString();
        }

        #endregion
    }
}

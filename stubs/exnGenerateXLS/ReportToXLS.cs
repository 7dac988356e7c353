// Stand-in for exnGenerateXLS (the maker's template report writer), handing on to ClosedXML.
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ClosedXML.Excel;

namespace exnGenerateXLS
{
    public enum CellValueType { Value, Image }

    // Passed to the caller's callback, which fills in value.
    public class CellValueInfo
    {
        public CellValueType CellValueType { get; internal set; }
        public DataRow TableRow { get; internal set; }
        public int WidthInPixels { get; internal set; }
        public int HeightInPixels { get; internal set; }
        public object value { get; set; }
    }

    public class ReportToXLS
    {
        private readonly DataSet m_Ds;
        private readonly string m_TemplateFile;
        private readonly Action<CellValueInfo> m_OnGetCellValue;

        // reserved is unused.
        public ReportToXLS(DataSet ds, string templateFile, object reserved, Action<CellValueInfo> onGetCellValue)
        {
            m_Ds = ds;
            m_TemplateFile = templateFile;
            m_OnGetCellValue = onGetCellValue;
        }

        // Writes the first table below what the template's first sheet already holds, then saves as fileName.
        public void CreateXLS(string fileName)
        {
            using (var book = new XLWorkbook(m_TemplateFile))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                IXLRow lastRow = sheet.LastRowUsed();
                int row = lastRow == null ? 1 : lastRow.RowNumber() + 1;
                DataTable table = m_Ds.Tables[0];
                foreach (DataRow dataRow in table.Rows)
                {
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        IXLCell cell = sheet.Cell(row, c + 1);
                        if (table.Columns[c].ColumnName == "Img")
                            PutImage(sheet, cell, dataRow);
                        else
                            PutValue(cell, dataRow[c]);
                    }
                    row++;
                }
                book.SaveAs(fileName);
            }
        }

        private static void PutValue(IXLCell cell, object v)
        {
            string s = v as string;
            if (v == DBNull.Value)
                return;
            if (s != null && s.StartsWith("="))
                cell.FormulaA1 = s.Substring(1);
            else
                cell.Value = XLCellValue.FromObject(v);
        }

        // Asks the callback for the row's image and places it at the cell.
        private void PutImage(IXLWorksheet sheet, IXLCell cell, DataRow dataRow)
        {
            var info = new CellValueInfo { CellValueType = CellValueType.Image, TableRow = dataRow, WidthInPixels = 60, HeightInPixels = 20 };
            if (m_OnGetCellValue != null)
                m_OnGetCellValue(info);
            Image img = info.value as Image;
            if (img == null)
                return;
            var ms = new MemoryStream();
            img.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            sheet.AddPicture(ms).MoveTo(cell);
        }
    }
}

/*
 * Exports a measurement table built in code to Excel through MsrmntsTables.ExportToXls and reads
 * the written workbook back with ClosedXML. The plain case writes without a template and checks
 * values, signs, rounded formulas, number formats, column widths and the picture. The other cases
 * use templates under Templates/RebarTables, chosen by the table's spec code with
 * DefaultTemplate.xlsx as fallback, and one hides that default to reach the error path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using cyreLor;
using exnLib;
using ILStandardLIB;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace tests
{
    public class ExportTests
    {
        static readonly string TplDir = Path.Combine(ilStandardLIB.ExecutingAssemblyFolder, "Templates", "RebarTables");
        static readonly string Default = Path.Combine(TplDir, "DefaultTemplate.xlsx");
        /// <summary>
        /// Characters per column, stored on the title cells. The plain export is expected to make
        /// each column 78·n·10/256 wide; for example, 12 gives 9360/256 = 36.5625.
        /// </summary>
        static readonly int[] Chars = { 12, 10, 8, 6 };
        static readonly string[] Items = { "Wall", "Slab", "Beam", "Column" };
        static string Rsrc(string key) { return ilStandardLIB.RsrcMngr.GetStrRsrc(key); }
        /// <summary>
        /// The only text a successful export is expected to show is the question under the resource
        /// key AskOpenXLS.
        /// </summary>
        static readonly string[] Asked = { Rsrc("AskOpenXLS") };

        /// <summary>
        /// Writes the text and always both XProps, with null as extra info where none is given;
        /// Text is the default type.
        /// </summary>
        static void Set(vdAlcTable t, int r, int c, string text, CellType type = CellType.Text, string info = null)
        {
            var cell = t.GetCell(r, c);
            cell.TextString = text;
            cell.SetXProp(MsrmntsTables.XPROP_CELL_TYPE, (int)type);
            cell.SetXProp(MsrmntsTables.XPROP_CELL_XTRA_INFO, info);
        }

        // Title, header, detail rows 3-6 (C: 12.5, -4.25, 2*3.5, -(2*3)), subtotal; picture in D3.
        static vdAlcTable Table(TestHost h, string specCode)
        {
            var t = new vdAlcTable(h.Doc, 7, 4, 30, 10);
            var names = "Item Date Qty Shape".Split(' ');
            t.SetXProp(MsrmntsTables.xpropRebarsTableSpecCode, specCode);
            // One line per column of Name, Type and Length pairs, all strings here.
            t.SetXProp(MsrmntsTables.xpropTableClmnFields, string.Join("\n", names.Select(n => "Name=" + n + ";Type=System.String;Length=50")));
            for (int c = 0; c < 4; c++)
            {
                Set(t, 0, c, c == 0 ? "Measurements" : "");
                // The character counts sit on the title row's cells, one per column.
                t.GetCell(0, c).SetXProp(MsrmntsTables.XPROP_COL_CHARS_NO, Chars[c]);
                Set(t, 1, c, names[c]);
            }
            for (int r = 2; r < 6; r++)
            {
                Set(t, r, 0, Items[r - 2]);
                // Only the first cell of a detail row is tagged with the row type.
                t.GetCell(r, 0).SetXProp(MsrmntsTables.xpropRowType, MsrmntsTables.DetailRow);
                // Date cells hold text that must come back from the workbook as DateTime values,
                // as the B3 check expects.
                Set(t, r, 1, "2024-03-1" + r, CellType.Date);
            }
            Set(t, 2, 2, "12.5", CellType.Number);
            // Info "-" turns 4.25 into -4.25 in the sheet. The formulas come out as ROUND(2*3.5,2)
            // = 7 and -ROUND(2*3,2) = -6, and the subtotal as ROUND(SUM(C3:C6),2) = 12.5 - 4.25 +
            // 7 - 6 = 9.25.
            Set(t, 3, 2, "4.25", CellType.Number, "-");
            Set(t, 4, 2, "", CellType.Formula, "2*3.5");
            Set(t, 5, 2, "", CellType.Formula, "-(2*3)");
            Set(t, 6, 0, "Total");
            Set(t, 6, 2, "", CellType.SubTotal, "4");

            // The 34-character block name is expected back cut to its first 31 characters.
            var blk = new vdBlock { Name = "Shape1 of a long measurement table" };
            blk.SetUnRegisterDocument(h.Doc);
            blk.Entities.Add(new vdRect(h.Doc, new gPoint(0, 0), 40, 10, 0));
            h.Doc.Blocks.Add(blk);
            Set(t, 2, 3, "", CellType.Picture);
            t.GetCell(2, 3).CustomBlock = blk;
            return t;
        }

        static List<string> Export(TestHost h, vdAlcTable t, string dtName, string file)
        {
            // DialogResult.No answers the closing question, so the exported file is not opened;
            // the returned list holds the texts shown.
            return TestHost.Answer(DialogResult.No, () => new MsrmntsTables().ExportToXls(h.Proj, t, dtName, file));
        }

        /// <summary>
        /// A new XLWorkbook on each call reads the file as it is on disk at that moment.
        /// </summary>
        static IXLWorksheet Sheet(string file) { return new XLWorkbook(file).Worksheet(1); }
        // Names upper case as Excel shows them (ClosedXML keeps the case written).
        static IEnumerable<string> Formulas(IXLWorksheet ws, int r, int n) { return Enumerable.Range(r, n).Select(i => ws.Cell(i, 3).FormulaA1.ToUpper()); }
        /// <summary>
        /// A fresh GUID name per call keeps exports of different tests from overwriting each other.
        /// </summary>
        static string NewFile() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx"); }

        [Fact]
        public void Plain_ValuesFormulasFormatsWidthsImage_ThenAsks()
        {
            var h = new TestHost();
            var file = NewFile();
            // A null data table name gives the export without a template. With "" as spec code but
            // a name, Template_None shows that the default template is needed.
            Assert.Equal(Asked, Export(h, Table(h, ""), null, file)); // answered No: nothing more

            var ws = Sheet(file);
            Assert.Equal("Measurements", ws.Cell("A1").GetString());
            Assert.Equal(XLAlignmentHorizontalValues.Center, ws.Cell("A1").Style.Alignment.Horizontal);
            Assert.Equal(new DateTime(2024, 3, 12), ws.Cell("B3").GetDateTime());
            // Sheet rows are one higher than table rows: table row 2 is sheet row 3, so the
            // picture cell at row 2, column 3 is D3.
            Assert.Equal(new[] { 12.5, -4.25, 9.25 }, new[] { "C3", "C4", "C7" }.Select(a => ws.Cell(a).Value.GetNumber()));
            Assert.Equal("0.00", ws.Cell("C4").Style.NumberFormat.Format);
            // Sheet rows 5 to 7 hold the two formulas and the subtotal.
            Assert.Equal(new[] { "ROUND(2*3.5,2)", "-ROUND(2*3,2)", "ROUND(SUM(C3:C6),2)" }, Formulas(ws, 5, 3));
            Assert.Equal(Chars.Select(n => 78 * n * 10 / 256.0), Enumerable.Range(1, 4).Select(c => ws.Column(c).Width));
            var pic = Assert.Single(ws.Pictures);
            // Placement Move means the picture follows its cells but is not resized with them.
            Assert.Equal(new object[] { "D3", "Shape1 of a long measurement ta", 60, 20, XLPicturePlacement.Move },
                new object[] { pic.TopLeftCell.Address.ToString(), pic.Name, pic.Width, pic.Height, pic.Placement });
        }

        [Fact]
        public void Template_DetailRowsBelowDefault_ImageByCallback()
        {
            var h = new TestHost();
            var file = NewFile();
            // No template is named NoSuchSpec, so the default template must be used.
            Assert.Equal(Asked, Export(h, Table(h, "NoSuchSpec"), "Msrmnts", file));

            // Detail rows are expected to start right after the default template's last used row,
            // with no title or header rows. The row after the four items has an empty column A.
            int first = Sheet(Default).LastRowUsed().RowNumber() + 1;
            var ws = Sheet(file);
            Assert.Equal(Items.Concat(new[] { "" }), Enumerable.Range(first, 5).Select(r => ws.Cell(r, 1).GetString()));
            Assert.Equal(new[] { "12.5", "-4.25" }, Enumerable.Range(first, 2).Select(r => ws.Cell(r, 3).GetString()));
            Assert.Equal(new[] { "ROUND(2*3.5,2)", "-ROUND(2*3,2)" }, Formulas(ws, first + 2, 2));
            // The picture goes one column further right than in the plain export: E instead of D.
            Assert.Equal("E" + first, Assert.Single(ws.Pictures).TopLeftCell.Address.ToString());
            // No figure may be left in the active layout after the export.
            Assert.Empty(h.Doc.ActiveLayOut.Entities);
        }

        [Fact]
        public void Template_OfSpecCodeWhenItExists()
        {
            var h = new TestHost();
            // A random spec code keeps the template's name from clashing with a real one.
            string spec = "S" + Guid.NewGuid().ToString("N"), tpl = Path.Combine(TplDir, spec + ".xlsx"), file = NewFile();
            try
            {
                using (var wb = new XLWorkbook())
                {
                    // InsertData of an array writes down one column: Spec in A1, Item in A2.
                    wb.AddWorksheet("Rebars").Cell("A1").InsertData(new[] { "Spec", "Item" });
                    wb.SaveAs(tpl);
                }
                Assert.Equal(Asked, Export(h, Table(h, spec), "Msrmnts", file));
                var ws = Sheet(file);
                // Wall lands in A3, right after the template's two used rows.
                Assert.Equal(new[] { "Spec", "Item", "Wall" }, Enumerable.Range(1, 3).Select(r => ws.Cell(r, 1).GetString()));
            }
            finally { File.Delete(tpl); }
        }

        [Fact]
        public void Template_None_ShowsProblem_WritesNoFile()
        {
            var h = new TestHost();
            var file = NewFile();
            // Moving the default away leaves no template at all. xUnit runs the tests of one class
            // one after another, so the other template tests here never see it missing, and
            // finally puts it back even when an assert fails.
            File.Move(Default, Default + ".away");
            try
            {
                // Both resource texts come in one message, joined by "\n", and nothing else is
                // shown.
                Assert.Equal(new[] { Rsrc("ProblemCreatingDocument") + "\n" + Rsrc("TemplateNotFound") }, Export(h, Table(h, ""), "Msrmnts", file));
                Assert.False(File.Exists(file));
            }
            finally { File.Move(Default + ".away", Default); }
        }
    }
}

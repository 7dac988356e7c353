/*
 * Helpers for measurement tables drawn as vdAlcTable objects. MsrmntsTable converts centimetre
 * lengths to drawing units and finds an insertion point for a new table, shifting it diagonally
 * past tables already on a layer. MsrmntsTables exports a table to Excel in one of two ways: cell
 * by cell into a new workbook with formulas, subtotals and rendered block images, or by turning
 * the detail rows into a DataTable that fills a template, with images supplied on demand through a
 * callback. How each cell is exported depends on extended properties stored on the table and its
 * cells.
 */
using DevExpress.XtraEditors;
using exnGenerateXLS;
using exnLib;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using ILStandardLIB;
using ILVSLib;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace cyreLor
{
  public class MsrmntsTable
  {
    public IProjectDomainExt Proj;
    /// <summary>
    /// Cached conversion factor, where zero means not computed yet; it is computed once per
    /// instance, so later calls reuse the factor of the first document passed even if a different
    /// document is given.
    /// </summary>
    double m_UnitFactor = 0;

    public MsrmntsTable(IProjectDomainExt proj)
    {
      Proj = proj;
    }

    /// <summary>
    /// Returns the factor to convert length measurements to drawing units.
    /// Length measurements are stored in cm
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    private double UnitFactor(vdDocument doc)
    {
      if (m_UnitFactor.IsZero())
      {
        // Factor from metres to the document's drawing unit, as resolved through the application's
        // unit aliases.
        m_UnitFactor = ILStandardLIB.UnitsLIB.UnitToUnitCoef(exnLib.exnServices.ExnAppServices.Lib.UnitAliases, "m", vdDocumentExt.DrngUnit(doc, Proj));
      }
      return m_UnitFactor;
    }

    public double cmTodu(vdDocument doc, double val)
    {
      // Divides by 100 to go from centimetres to metres, then applies the metre factor; 250 cm
      // with a factor of 1 gives 2.5.
      return (val / 100) * UnitFactor(doc);
    }

    /// <summary>
    /// Returns a point on the bounding box of the active layout's entities: its top-right corner
    /// when isTopRight, otherwise its upper-left corner moved clear of any vdAlcTable on layer lr
    /// that sits exactly there. With zero width or height, the upper-left corner is returned
    /// unchanged.
    /// </summary>
    public gPoint GetInsPoint(vdDocument doc, vdLayer lr, bool isTopRight)
    {
      var docBB = doc.ActiveLayOut.Entities.GetBoundingBox(true, true);
      double blkWidth = docBB.Width;
      double blkHeight = docBB.Height;
      gPoint pntIns = docBB.UpperLeft;

      if (blkWidth * blkHeight > 0)
      {
        if (isTopRight)
          pntIns = new gPoint(docBB.Right, docBB.Top);
        else
        {
          // Γέμισμα του πάνω-αριστερού. Σε περίπτωση που υπάρχει ήδη σχέδιο από την ίδια υπομετρήση, το σχέδιο ανεβαίνει σε επόμενα επίπεδα. Αν γίνει η ίδια υπομέτρηση σε άλλες σελίδες - επαναλαμβάνονται τα σχέδια στα ίδια σημεία.
          vdEntities lstRfs = lr.GetReferenceObjects();
          bool isOk = false;
          double ResizeParam = 0.05;
          // Each hit moves the point right and down by 5% of the box size and rescans every table
          // from the start, since the new point may hit another; e.g. a 200 x 100 box moves the
          // point by (10, -5). Only exact equality counts, and the loop ends after a full pass
          // with no hit.
          while (!isOk)
          {
            isOk = true;
            foreach (vdFigure fig in lstRfs)
            {
              if (fig is vdAlcTable)
              {
                if ((fig as vdAlcTable).InsertionPoint.Equals(pntIns))
                {
                  pntIns = new gPoint(pntIns.x + blkWidth * ResizeParam, pntIns.y - blkHeight * ResizeParam, 0);
                  isOk = false;
                  break;
                }

              }
            }
          }
        }
      }

      return new gPoint(pntIns);
    }
  }

  /// <summary>
  /// Methods related to measurement tables
  /// </summary>
  public class MsrmntsTables
  {
    /// <summary>
    /// Names of the extended properties read from cells or from the table: cell type, extra cell
    /// info, column width in characters, column field list, rebar table id, spec code and row type.
    /// </summary>
    public const string XPROP_CELL_TYPE = "CellType";
    public const string XPROP_CELL_XTRA_INFO = "CellTypeInfo";
    public const string XPROP_COL_CHARS_NO = "ColCharsNo";
    public const string xpropTableClmnFields = "TableClmnFields";
    public const string xpropRebarsTableId = "RebarsTableId";
    public const string xpropRebarsTableSpecCode = "RebarsTableSpecCode";
    public const string xpropRowType = "RowType";

    /// <summary>
    /// Values of the RowType property on a row's first cell; only DetailRow rows go into the
    /// template DataTable.
    /// </summary>
    public const int TitleRow = 1;
    public const int HeaderRow = 2;
    public const int DetailRow = 3;
    public const int SumRow = 4;

    /// <summary>
    /// Table being exported; it is assigned only by ExportToXls, and every export helper reads it,
    /// so they cannot run before that assignment.
    /// </summary>
    vdAlcTable m_Tbl = null;

    #region Methods

    /// <summary>
    /// Exports table to Excel
    /// </summary>
    /// <param name="proj"></param>
    /// <param name="tbl"></param>
    /// <param name="dataTableName">Option name for datatable created in xls. Its purpose is to test output using customer templates crated from this output.</param>
    /// <param name="fileName">Option</param>
    public void ExportToXls(IProjectDomainExt proj, vdAlcTable tbl, string dataTableName = null, string fileName = null)
    {
      // With no file name given, the user is asked for one; in dev mode a fixed path is suggested.
      if (string.IsNullOrEmpty(fileName))
        fileName = ilLIB.GetFileToSave(MsgsConsts.XLSFileFilter, ilLIB.DevMode ? @"c:\0_c\RebarTable.xlsx" : string.Empty, "FileIsOpen");
      // A cancelled save dialog gives an empty name and ends the export.
      if (string.IsNullOrEmpty(fileName))
        return;
      if (File.Exists(fileName))
        File.Delete(fileName);

      Cursor crsr = Cursor.Current;
      try
      {
        Cursor.Current = Cursors.WaitCursor;
        m_Tbl = tbl;
        // Without a DataTable name the workbook is built cell by cell; with one, a template is
        // filled instead.
        if (string.IsNullOrEmpty(dataTableName))
          TableToXls(proj, fileName);
        else
          TableToXls(proj, dataTableName, fileName);
      }
      catch (Exception ex)
      {
        // On error, the message is shown and the export ends without offering to open the file.
        XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc("ProblemCreatingDocument") + string.Format("\n{0}", ex.Message));
        return;
      }
      finally
      {
        Cursor.Current = crsr;
      }

      if (XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc("AskOpenXLS"), ilStandardLIB.RsrcMngr.GetStrRsrc("OpenXLS"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        ilLIB.OpenFile(fileName);
    }

    /// <summary>
    /// Used when you include the measurement table in a template
    /// </summary>
    /// <param name="tblName"></param>
    /// <returns></returns>
    private DataTable DrngTblToDataTbl(string tblName = "")
    {
      // Measurement table in an XLS template
      DataSet ds = new DataSet("temp");
      // The DataTable is placed in a DataSet because the template export passes tbl.DataSet to the
      // report generator.
      var tbl = new DataTable(tblName);
      ds.Tables.Add(tbl);

      // Column headings
      string xprop = vdPrimaryExt.GetXPropStr(m_Tbl, xpropTableClmnFields);
      // The field list has one line per column, each read for Name, Type and Length tokens
      // separated by ';'; Type must resolve through Type.GetType and Length must be an integer.
      var columnInfo = xprop.Split('\n');
      DataColumn cl;
      foreach (var clInfo in columnInfo)
      {
        string name = ilStandardLIB.ReadToken("Name", clInfo, ";");
        string type = ilStandardLIB.ReadToken("Type", clInfo, ";");
        string length = ilStandardLIB.ReadToken("Length", clInfo, ";");

        cl = new DataColumn(name, Type.GetType(type));
        cl.MaxLength = Convert.ToInt32(length);
        tbl.Columns.Add(cl);
      }
      // An extra Img column stores 'Row=r;Col=c' for a picture cell, which GetCellImage reads back
      // when the template asks for the image.
      cl = new DataColumn("Img", typeof(string));
      cl.MaxLength = 100;
      tbl.Columns.Add(cl);

      // Table rows
      for (int r = 0; r < m_Tbl.Rows; r++)
      {
        // Only rows whose first cell has RowType 3 (DetailRow) are exported; title, header and sum
        // rows are skipped.
        if (vdPrimaryExt.GetXPropStr(m_Tbl.GetCell(r, 0), xpropRowType) != DetailRow.ToString())
          continue;
        DataRow dtRow = tbl.NewRow();
        // dtRow[c] relies on the field list having the same order as the table's columns.
        for (int c = 0; c < m_Tbl.Columns; c++)
        {
          var cell = m_Tbl.GetCell(r, c);
          string sCellType = vdPrimaryExt.GetXPropStr(cell, MsrmntsTables.XPROP_CELL_TYPE);
          // A cell with no CellType property counts as text.
          CellType cellType = (CellType)(sCellType == string.Empty ? (int)CellType.Text : Convert.ToInt32(sCellType));

          string cellTextInfo = vdPrimaryExt.GetXPropStr(cell, MsrmntsTables.XPROP_CELL_XTRA_INFO);
          string strCellText = cell.TextString;
          if (cellType == CellType.Text && strCellText.IsNumeric())
            cellType = CellType.Number;

          if (cellType == CellType.Text)
            dtRow[c] = strCellText;
          else if (cellType == CellType.Number)
            dtRow[c] = ((cellTextInfo != string.Empty && cellTextInfo[0] == '-') ? -1 : 1) * Convert.ToDouble(strCellText);
          else if (cellType == CellType.Date)
            dtRow[c] = strCellText;
          else if (cellType == CellType.Formula && cellTextInfo != string.Empty)
          {
            // A leading '-' marks a negated formula: the first two characters and the last one are
            // dropped, the rest goes through Num2Calc, and the result is wrapped as
            // '=-Round(expr,2)', or '=Round(expr,2)' without the sign. The template path always
            // rounds to 2 decimals.
            bool sign = cellTextInfo[0] == '-';
            if (sign)
            {
              // Remove last ")" and "="
              cellTextInfo = cellTextInfo.Remove(0, 2);
              cellTextInfo = cellTextInfo.Remove(cellTextInfo.Length - 1, 1);
            }
            dtRow[c] = string.Format("={0}Round({1},{2})", sign ? "-" : "", cellTextInfo.Num2Calc(), 2);
          }
          else if (cellType == CellType.Picture)
          {
            // Only the cell position is stored; if a row has several picture cells, the last one
            // wins.
            dtRow["Img"] = string.Format("Row={0};Col={1}", r, c);
          }
        }
        tbl.Rows.Add(dtRow);
      }

      return tbl;
    }

    /// <summary>
    /// Creates a bitmap (in .bmp format) with the measurements of a measurement cell
    /// </summary>
    /// <param name="cell"></param>
    /// <returns></returns>
    private byte[] BlockToBitmap(vdAlcCell cell, int imgWidth, int imgHeight)
    {
      // A cell without a block gives null, which GetCellImage treats as no image.
      var cellBlock = cell.CustomBlock;
      if (cellBlock == null)
        return null;
      vdInsert BlkIns = null;
      vdRect rc = null;
      vdDocumentComponent docComp = null;
      try
      {
        // The block is inserted for a moment into its own document's active layout, with a
        // rectangle of the requested pixel size at the insert's lower-left corner.
        BlkIns = new vdInsert(cellBlock.Document, cellBlock, new gPoint(0, 0, 0), 0, 1, 1, 1);
        cellBlock.Document.ActiveLayOut.Entities.Add(BlkIns);
        rc = new vdRect(cellBlock.Document, new gPoint(BlkIns.BoundingBox.Left, BlkIns.BoundingBox.Bottom, 0), imgWidth, imgHeight, 0);
        cellBlock.Document.ActiveLayOut.Entities.Add(rc);

        // Normalize figures to fit the rectangle
        double resizeFactor = 0.9;
        double wScale = rc.Width / BlkIns.BoundingBox.Width;
        double hScale = rc.Height / BlkIns.BoundingBox.Height;
        // The insert is scaled to 90% of the tighter fit, then centred in the rectangle; e.g. a 50
        // x 20 block in a 100 x 20 rectangle gives min(2, 1) * 0.9 = 0.9.
        double sc = Math.Min(wScale, hScale);
        double finalScale = sc * resizeFactor;
        BlkIns.Xscale = finalScale;
        BlkIns.Yscale = finalScale;
        BlkIns.Update();

        BlkIns.InsertionPoint = new gPoint(
          rc.InsertionPoint.x + (rc.Width - BlkIns.BoundingBox.Width) / 2,
          rc.InsertionPoint.y + (rc.Height - BlkIns.BoundingBox.Height) / 2
          , 0);
        BlkIns.Update();

        // Rectangle and insert are merged into a fresh document component, so recolouring and
        // rendering happen there; the merged block's figures are all painted black.
        docComp = new vdDocumentComponent();
        vdDocument d = docComp.Document;
        vdSelection sel_ = new vdSelection();
        sel_.SetUnRegisterDocument(d);
        //Selection added only for temperary use
        sel_.Name = "temp";
        sel_.Add(rc);
        sel_.Add(BlkIns);
        d.MergeSelection(sel_);

        vdBlock blk = d.Blocks.FindName(cellBlock.Name);
        foreach (vdFigure fig in blk.Entities)
        {
          fig.PenColor = new vdColor(Color.Black);
        }

        var regionEnts = new vdEntities(new vdFigure[] { d.ActiveLayOut.Entities[0] });
        regionEnts.SetUnRegisterDocument(d);
        // The first layout entity of the new document is rendered over the bounding box of all its
        // entities, at the requested image height.
        var imgDef = vdDocumentExt.GetRegionImageDefinitionFromVector(d, regionEnts, "row" + Guid.NewGuid().ToString(), d.ActiveLayOut.Entities.GetBoundingBox(false, true, false), 0, imgHeight);
        var MemSt = new MemoryStream();
        // The image is written as BMP into memory, and the bitmap is disposed so only the bytes
        // remain.
        imgDef.Image.Save(MemSt, ImageFormat.Bmp);
        imgDef.Image.Dispose();
        MemSt.Position = 0;
        return MemSt.ToArray();
      }
      finally
      {
        // Cleanup, run even if rendering throws, marks the temporary insert and rectangle deleted,
        // purges them from the source document and disposes the component.
        if (BlkIns != null)
        {
          BlkIns.Deleted = true;
          rc.Deleted = true;
          cellBlock.Document.ClearEraseItems();
        }
        if (docComp != null)
          docComp.Dispose();
      }
    }

    private void GetCellImage(CellValueInfo cvInfo)
    {
      // Reads the marker DrngTblToDataTbl wrote into Img; a missing or unreadable marker gives -1,
      // and no image is set.
      var cellImages = cvInfo.TableRow["Img"] == DBNull.Value ? "" : cvInfo.TableRow["Img"].ToString();
      var row = ilStandardLIB.ReadToken("Row", cellImages, ";").s2i(-1);
      var col = ilStandardLIB.ReadToken("Col", cellImages, ";").s2i(-1);
      if (row >= 0 && col >= 0)
      {
        var measCell = m_Tbl.GetCell(row, col);
        // The bitmap is sized to the pixel dimensions the report gives for the target cell.
        var img = BlockToBitmap(measCell, cvInfo.WidthInPixels, cvInfo.HeightInPixels);
        if (img != null)
        {
          var MemSt = new MemoryStream(img);
          MemSt.Position = 0;
          // A new Bitmap copy is assigned, so the value no longer depends on the stream it was
          // decoded from.
          using (var imgFromStream = Bitmap.FromStream(MemSt))
            cvInfo.value = new Bitmap(imgFromStream);
        }
      }
    }

    private void OnGetCellValue(CellValueInfo cvInfo)
    {
      // Callback from the report generator; only image values are filled here, and every other
      // type is left untouched.
      switch (cvInfo.CellValueType)
      {
        case CellValueType.Image:
          GetCellImage(cvInfo);
          break;
        default:
          break;
      }
    }

    private void TableToXls(IProjectDomainExt proj, string tblName, string fileName)
    {
      string templatesDir = ilStandardLIB.ExecutingAssemblyFolder + @"\Templates\RebarTables\";
      // The template is picked by the table's RebarsTableSpecCode, falling back to
      // DefaultTemplate.xlsx in the same folder.
      string xlsRebarsFile = templatesDir + vdPrimaryExt.GetXPropStr(m_Tbl, xpropRebarsTableSpecCode) + ".xlsx";
      if (!File.Exists(xlsRebarsFile))
        xlsRebarsFile = templatesDir + @"\DefaultTemplate.xlsx";
      if (!File.Exists(xlsRebarsFile))
        ilLIB.MessageExceptionRsrc("TemplateNotFound");

      var tbl = DrngTblToDataTbl(tblName);
      // The report fills the template from the DataTable's DataSet and calls OnGetCellValue for
      // values such as images.
      var rep = new ReportToXLS(tbl.DataSet, xlsRebarsFile, null, OnGetCellValue);
      rep.CreateXLS(fileName);
    }

    private void TableToXls(IProjectDomainExt proj, string fileName)
    {
      // Builds a one-sheet workbook where table cell (r-1, c-1) becomes Excel row r, column c,
      // because Excel indices start at 1.
      ExcelFile Xls = new XlsFile(true);

      Xls.NewFile(1);
      var drngSettings = vdDocumentExt.DrawingPropsOfSheet(m_Tbl.Document, proj);
      // The sheet's decimal count sets both the number format and the rounding used in formulas.
      short decimalsNo = drngSettings.DecimalsNo;
      int strFrmt = SetStrFormat(Xls);
      int numFrmt = SetNumFormat(Xls, decimalsNo);
      int strCentFrmt = SetStrCenterFormat(Xls);
      SetColumnWidths(Xls);

      for (int r = 1; r <= m_Tbl.Rows; ++r)
      {
        for (int c = 1; c <= m_Tbl.Columns; ++c)
        {
          vdAlcCell cell = m_Tbl.GetCell(r - 1, c - 1);
          string sCellType = vdPrimaryExt.GetXPropStr(cell, MsrmntsTables.XPROP_CELL_TYPE);
          CellType cellType = (CellType)(sCellType == string.Empty ? (int)CellType.Text : Convert.ToInt32(sCellType));

          string cellTextInfo = vdPrimaryExt.GetXPropStr(cell, MsrmntsTables.XPROP_CELL_XTRA_INFO);
          string strCellText = cell.TextString;
          if (cellType == CellType.Text && strCellText.IsNumeric())
            cellType = CellType.Number;

          if (cellType == CellType.Text)
            Xls.SetCellValue(r, c, strCellText, r == 1 ? strCentFrmt : Xls.DefaultFormatId);
          else if (cellType == CellType.Number)
            Xls.SetCellValue(r, c, ((cellTextInfo != string.Empty && cellTextInfo[0] == '-') ? -1 : 1) * Convert.ToDouble(strCellText), numFrmt);
          else if (cellType == CellType.Date)
            Xls.SetCellValue(r, c, strCellText.Num2View());
          else if (cellType == CellType.Formula && cellTextInfo != string.Empty)
          {
            bool sign = cellTextInfo[0] == '-';
            if (sign)
            {
              // Remove last ")" and "="
              cellTextInfo = cellTextInfo.Remove(0, 2);
              cellTextInfo = cellTextInfo.Remove(cellTextInfo.Length - 1, 1);
            }
            Xls.SetCellValue(r, c, new TFormula(string.Format("={0}Round({1},{2})", sign ? "-" : "", cellTextInfo.Num2Calc(), decimalsNo)), numFrmt);
          }
          else if (cellType == CellType.SubTotal)
          {
            // The SubTotal info gives how many rows above to add, at least 1; e.g. info 3 in row
            // 10 writes =Round(SUM(C7:C9),d). The sum always uses column C, whatever column the
            // cell is in.
            int Range = Math.Max(Convert.ToInt32(cellTextInfo), 1);
            string formula = string.Format("SUM(C{0}:C{1})", r - Range, r - 1);
            Xls.SetCellValue(r, c, new TFormula(string.Format("=Round({0},{1})", formula, decimalsNo)), numFrmt);
          }
          else if (cellType == CellType.Picture)
            AddMeasurementImage(Xls, cell);
        }
      }

      Xls.Save(fileName);
    }

    /// <summary>
    /// Renders a block into a new 24-bit bitmap with a preview render: white background, black
    /// solid pen, and a view 1.25 times the block's larger side, centred on the block. A null block
    /// gives null.
    /// </summary>
    private Bitmap GetBlockImage(vdBlock blk, int bmpWidth, int bmpHeight)
    {
      if (blk == null)
        return null;
      vdDocument doc = blk.Document;

      Bitmap bmp = new Bitmap(bmpWidth, bmpHeight, PixelFormat.Format24bppRgb);
      vdRender vdRnd = vdRenderGlobalProperties.CreateFormsPreviewRender();
      vdRnd.MemoryBitmap = bmp;
      vdRnd.graphics = Graphics.FromImage(bmp);
      vdRnd.UpperLeft = new Point(0, 0);
      vdRnd.Width = bmpWidth;
      vdRnd.Height = bmpHeight;
      vdRnd.ViewSize = bmpHeight;
      vdRnd.ViewCenter = new gPoint(vdRnd.Width / 2.0D, vdRnd.Height / 2.0D);
      vdRnd.Palette = doc.Palette.AsSystemPalette();
      vdRnd.Init();
      vdRnd.StartDraw(false);

      // The palette background is switched to white for drawing and restored before returning.
      Color cOldBackGroundColor = doc.Palette.Background;
      doc.Palette.Background = System.Drawing.Color.White;

      // If the render does not start, nothing is drawn, but the bitmap is still returned.
      if (vdRnd.Started)
      {
        vdRnd.Clear(doc.Palette.Background);

        vdGdiPenStyle pen = new vdGdiPenStyle();
        pen.LineType = doc.LineTypes.Solid.GetgrLineType();
        pen.color = System.Drawing.Color.Black;
        vdRnd.PushPenstyle(pen);

        // A temporary, unregistered insert of the block at the origin is drawn; it is never added
        // to the document.
        vdInsert insRef = new vdInsert();
        insRef.SetUnRegisterDocument(doc);
        insRef.setDocumentDefaults();
        insRef.Block = blk;
        double h = insRef.BoundingBox.Height;
        double w = insRef.BoundingBox.Width;
        double maxBlRez = Math.Max(h, w);
        insRef.InsertionPoint = new gPoint(0, 0, 0);
        vdRnd.ViewSize = maxBlRez * 1.25;
        vdRnd.ViewCenter = new gPoint(insRef.BoundingBox.MidPoint);
        insRef.Update();

        // Modify events are frozen while the layer is forced on and unfrozen, so the block draws
        // even on a hidden layer; afterwards the layer state is put back.
        doc.FreezeModifyEvents.Push(true);
        bool vv = insRef.Layer.On;
        bool vf = insRef.Layer.Frozen;
        insRef.Layer.On = true;
        insRef.Layer.Frozen = false;

        insRef.Draw(vdRnd);

        insRef.Layer.On = vv;
        insRef.Layer.Frozen = vf;
        doc.FreezeModifyEvents.Pop();
        vdRnd.PopPenstyle();
        vdRnd.EndDraw();
      }

      // The graphics object is disposed and detached from the render; the caller owns the bitmap
      // and must dispose it.
      vdRnd.graphics.Dispose();
      vdRnd.graphics = null;
      vdRnd.MemoryBitmap = null;
      doc.Palette.Background = cOldBackGroundColor;

      return bmp;
    }

    /// <summary>
    /// Adds image of rebars of a cell to an XLS report
    /// </summary>
    /// <param name="xls"></param>
    /// <param name="cell"></param>
    /// <returns>Image height in pixels</returns>
    private int AddMeasurementImage(ExcelFile xls, vdAlcCell cell)
    {
      if (cell == null || cell.CustomBlock == null)
        return 0;

      // The image is 20 pixels high, with its width following the cell's aspect ratio; e.g. a cell
      // 60 wide and 15 high gives 80 x 20. A width that rounds to 0 becomes 1.
      const int imgInPixels = 20;
      Box cldCellBox = new Box(new gPoint(cell.BoundingBox.Left, cell.BoundingBox.Bottom), new gPoint(cell.BoundingBox.Right, cell.BoundingBox.Top));
      int imgWidthInPixels = (int)Math.Round(imgInPixels * cldCellBox.Width / cldCellBox.Height);
      imgWidthInPixels = imgWidthInPixels == 0 ? 1 : imgWidthInPixels;
      Bitmap img = GetBlockImage(cell.CustomBlock, imgWidthInPixels, imgInPixels);
      xls.AddImage(cell.CellID.Row + 1, cell.CellID.Column + 1, img);
      // The image just added is addressed through ObjectCount, so it is treated as the last object
      // in the sheet.
      var imgProps = xls.GetImageProperties(xls.ObjectCount);
      // The image moves with its cells but is not resized, is named after the block, and has its
      // aspect ratio unlocked.
      imgProps.Anchor.AnchorType = TFlxAnchorType.MoveAndDontResize;
      imgProps.ShapeName = cell.CustomBlock.Name;
      imgProps.LockAspectRatio = false;
      xls.SetImageProperties(xls.ObjectCount, imgProps);

      // The height is read before the bitmap is disposed.
      int imgHeight = img.Height;
      img.Dispose();
      return imgHeight;
    }

    private void SetColumnWidths(ExcelFile xls)
    {
      int CharW = 10;

      for (int c = 1; c <= m_Tbl.Columns; ++c)
      {
        var cell = m_Tbl.GetCell(0, c - 1);
        int nChars = vdPrimaryExt.GetXPropStr(cell, MsrmntsTables.XPROP_COL_CHARS_NO).s2i(0);
        // The width comes from ColCharsNo on the first-row cell and is 0 when that property is
        // missing; the value passed is nChars * 10 * 78, so 12 characters give 9360.
        xls.SetColWidth(c, 78 * nChars * CharW);
      }
    }

    private int SetStrFormat(ExcelFile xls)
    {
      return xls.AddFormat(xls.GetDefaultFormat);
    }

    private int SetNumFormat(ExcelFile Xls, short precision)
    {
      TFlxFormat NumFormat = Xls.GetDefaultFormat;
      // '0.' is padded with zeros to the given number of decimals: precision 2 gives '0.00', and
      // precision 0 leaves '0.'.
      NumFormat.Format = "0.".PadRight(precision + 2, '0');

      return Xls.AddFormat(NumFormat);
    }

    private int SetStrCenterFormat(ExcelFile Xls)
    {
      // A copy of the default format with horizontal centring, used for first-row text.
      TFlxFormat CenterStrFormat = Xls.GetDefaultFormat;
      CenterStrFormat.HAlignment = THFlxAlignment.center;

      return Xls.AddFormat(CenterStrFormat);
    }


    #endregion Methods


  }
}

/*
 * Recalculates measurements over project sheets behind a cancellable progress window. The
 * constructor narrows the work to the sheets of one drawing or to one sheet, or leaves the sheet
 * list null so every sheet is visited. Execute shows the wait form, which runs Calc; Calc walks
 * the project's sheet rows, takes each sheet's document from the open documents or loads it from
 * the database, and adds up the counts returned by the virtual CalcSheet, which derived classes
 * override. With the 'debugMeasurements' command-line argument, a workbook is created for derived
 * classes to fill and is saved at the end.
 */
using System;
using System.Collections.Generic;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;

using VectorDraw.Geometry;

using exnLib;
using System.Data;
using exnMediatorLib;
using System.Linq;
using ILVSLib;
using exnGenerateXLS;
using ILStandardLIB;
using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace cyreLor
{
  public class MsrmntsCalculation
  {
    protected FlexCel.Core.ExcelFile debugXls = null;

    protected IProjectDomainExt m_Proj = null;
    protected Guid m_OperationId = Guid.Empty;
    /// <summary>
    /// Sheet ids to process; null means no filter, so Calc visits every sheet, while an empty list
    /// (a drawing with no sheets) skips them all.
    /// </summary>
    protected List<Guid> m_SheetIds = null;
    /// <summary>
    /// Running total of calculated measurements, reset at the start of each Calc and returned by
    /// Execute.
    /// </summary>
    protected int m_CalcNo = 0;

    public MsrmntsCalculation(Guid operationId, IProjectDomainExt proj, CalcMsrmntsPrms prms)
    {
      m_Proj = proj;
      m_OperationId = operationId;
      Init(prms);
    }

    private void Init(CalcMsrmntsPrms prms)
    {
      // With neither a drawing nor a sheet given, m_SheetIds stays null and nothing is filtered;
      // when both are set, the drawing id takes precedence over the sheet id.
      if (prms.DrawingId == Guid.Empty && prms.SheetId == Guid.Empty)
        return;
      m_SheetIds = new List<Guid>();
      if (prms.DrawingId != Guid.Empty)
      {
        var dt = m_Proj.Services.ProjectsHostServices.LoadSheetsOfDrawing(prms.DrawingId, "DRNGGID");
        foreach (DataRow r in dt.Rows)
          m_SheetIds.Add(new Guid(r["DRNGGID"].ToString()));
      }
      else if (prms.SheetId != Guid.Empty)
        m_SheetIds.Add(prms.SheetId);
    }

    /// <summary>
    /// Implement in derived classes to calculate all measurements in the sheet.
    /// </summary>
    /// <param name="sheetId"></param>
    /// <param name="aDoc"></param>
    /// <returns>Count of measurements calculated</returns>
    protected virtual int CalcSheet(Guid sheetId, vdDocument aDoc)
    {
      return 0;
    }

    /// <summary>
    /// Hook for work not tied to a drawing, run once after all sheets; its return value is not
    /// added to m_CalcNo.
    /// </summary>
    protected virtual int DoNonDrawingCalc()
    {
      return 0;
    }

    protected int Calc(ilWaitFrm Sender, ref object cbData)
    {
      m_CalcNo = 0;
      // The cancel button lets the user stop, but the check below happens only between sheets.
      Sender.ButtonCancel.Visible = true;
      try
      {
        var cmdArgs = Environment.GetCommandLineArgs();
        // The debug workbook exists only when the process was started with this argument; the
        // finally block saves it.
        if (cmdArgs.Contains("debugMeasurements"))
        {
          debugXls = new FlexCel.XlsAdapter.XlsFile(true);
          debugXls.NewFile(1);
        }

        // no counts every row, including deleted and filtered ones, and cnt is the current
        // position, so the message reads e.g. '(12/3)' with the total first.
        var no = m_Proj.Sheets.Rows.Count; var cnt = 0;
        foreach (DataRow r in m_Proj.Sheets.Rows)
        {
          cnt++;
          if (r.RowState == DataRowState.Deleted)
            continue;
          var cur_sheet_id = new Guid(r["SheetGID"].ToString());
          if (m_SheetIds != null && m_SheetIds.IndexOf(cur_sheet_id) < 0)
            continue;
          Sender.Msg = string.Format("{0} : ({1}/{2}) {3}", ilStandardLIB.RsrcMngr.GetStrRsrc("Recalculate"), no, cnt, r["SheetTitle"].ToString());
          // Cancel is checked once per sheet, before its calculation; returning 0 makes Execute
          // report zero even if some sheets were already done.
          if (Sender.DialogResult == DialogResult.Cancel)
            return 0;
          // A sheet that is already open is calculated in its live document; otherwise it is
          // loaded from the database without being opened in the project.
          var crSheetDoc = m_Proj.GetOpenDoc(cur_sheet_id.ToString());
          if (crSheetDoc != null)
            m_CalcNo += CalcSheet(cur_sheet_id, crSheetDoc);
          else
          {
            var doc = m_Proj.ProjectDrawingsManagement.SheetFromDB(null, cur_sheet_id.ToString(), false, false);
            m_CalcNo += CalcSheet(cur_sheet_id, doc);
          }
        }
        DoNonDrawingCalc();
      }
      finally
      {
        // Runs on completion, cancel or exception, so a started debug workbook is saved and its
        // path shown.
        if (debugXls != null)
        {
          var fname = ilStandardLIB.ExecutingAssemblyFolder + "\\DebugMeasurements.xlsx";
          debugXls.Save(fname);
          debugXls = null;
          XtraMessageBox.Show("Area different calcs saved in " + fname);
        }
      }
      return 1;
    }

    public int Execute()
    {
      object cbData = null;
      // ShowProgress returns Calc's result; only 1, a completed run, yields the count, and a
      // cancel yields 0.
      var result = ilWaitFrm.ShowProgress(Calc, ref cbData);
      return result == 1 ? m_CalcNo : 0;
    }

  } // class MsrmntsCalculation

} // namespace cyreLor

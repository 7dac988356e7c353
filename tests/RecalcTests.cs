/*
 * Tests building the measurements table through the project mediator, the recalculation path
 * around it, the per-sheet calculation loop and a command-line debug run. ProjectWithMeasurements
 * gives the shared fixture: three saved measurements on the open sheet, two with a saved
 * measurement document and one of type 0 without. Count runs BuildMeasurementsTable through
 * MdtrExec and reads the result back from the params object it passed in. The recalc tests route
 * the call through TestHost.Answer so that modal messages are dismissed and their texts can be
 * compared with resource strings. SheetsCalc overrides CalcSheet to record which sheets and
 * documents the base Execute hands it, and it can cancel through the wait form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using cyreLor;
using exnLib;
using exnMediatorLib;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Professional.vdObjects;
using Xunit;

namespace tests
{
    public class RecalcTests
    {
        static TestHost ProjectWithMeasurements()
        {
            var h = new TestHost();
            h.AddSaved("A");
            h.AddSaved("B");
            // Type 0 is saved with SaveMeasurementDoc false, so this one is expected only under
            // mcmDatabaseOnly: 2 figures + 1 database = 3 under mcmAll.
            h.AddSaved("Count", 0);
            return h;
        }

        static int Count(TestHost h, MsrmntsCalcMode mode)
        {
            var prms = new CalcMsrmntsPrms { CalcMode = mode };
            h.Proj.MdtrExec(ProjMdtrActions.BuildMeasurementsTable, prms);
            // The mediator writes RecalcCount into the same prms instance, so the caller keeps the
            // object to read the result.
            return prms.RecalcCount;
        }

        [Fact]
        public void BuildMeasurementsTable_CountsFiguresAndDatabaseMeasurements()
        {
            var h = ProjectWithMeasurements();
            // Each mode runs on the same project, so the three counts also show that building the
            // table does not change what a later build finds.
            Assert.Equal(3, Count(h, MsrmntsCalcMode.mcmAll));
            Assert.Equal(2, Count(h, MsrmntsCalcMode.mcmFiguresOnly));
            Assert.Equal(1, Count(h, MsrmntsCalcMode.mcmDatabaseOnly));
        }

        [Fact]
        public void Recalc_FlushesCachesClearsUndoAndReleasesTheDrawings()
        {
            var h = ProjectWithMeasurements();
            // Seeds one undo action so the test can see that a recalc empties the undo list.
            h.Proj.UndoList.Actions.Add(new MsrmntAction(new MsrmntActionParams { ParentActionsList = h.Proj.UndoList }));
            var notices = TestHost.Notices();
            var prms = new CalcMsrmntsPrms { CalcMode = MsrmntsCalcMode.mcmAll, IsRecalc = true };

            // The completion message is modal and would block the call; Answer presses OK on it
            // and returns its text.
            var shown = TestHost.Answer(DialogResult.OK, () => h.Proj.MdtrExec(ProjMdtrActions.BuildMeasurementsTable, prms));

            Assert.Equal(3, prms.RecalcCount);
            Assert.Equal(new[] { ilStandardLIB.RsrcMngr.GetStrRsrc("RecalculationCompleted") }, shown);
            // Notices was registered before the call, so it captures the two FlushCachedData
            // messages the recalc is expected to send.
            Assert.Equal(2, notices.OfType<ProjectDomainNotificationMessage>().Count(n => n.Code == ProjectDomainNotificationCode.FlushCachedData));
            Assert.Empty(h.Proj.UndoList.Actions);
            Assert.Null(h.Proj.DrawingsLockedBy);
        }

        [Fact]
        public void Recalc_DrawingsLockedElsewhere_ShowsCannotLockAndCountsNothing()
        {
            var h = ProjectWithMeasurements();
            // With the lock held under another name, the recalc must stop before counting and
            // leave that name in place.
            h.Proj.DrawingsLockedBy = "another user";
            var prms = new CalcMsrmntsPrms { CalcMode = MsrmntsCalcMode.mcmAll, IsRecalc = true };

            var shown = TestHost.Answer(DialogResult.OK, () => h.Proj.MdtrExec(ProjMdtrActions.BuildMeasurementsTable, prms));

            Assert.Equal(new[] { ilStandardLIB.RsrcMngr.GetStrRsrc("CannotLockDrawings") }, shown);
            Assert.Equal(0, prms.RecalcCount);
            Assert.Equal("another user", h.Proj.DrawingsLockedBy);
        }

        /// <summary>Records the sheets it is given and the progress window's message.</summary>
        class SheetsCalc : MsrmntsCalculation
        {
            /// <summary>
            /// Each sheet id with the document CalcSheet received, in call order.
            /// </summary>
            public readonly List<Tuple<Guid, vdDocument>> Sheets = new List<Tuple<Guid, vdDocument>>();
            public readonly List<string> Msgs = new List<string>();
            /// <summary>
            /// When set, CalcSheet presses the wait form's Cancel during the first sheet.
            /// </summary>
            public bool CancelOnFirst;

            public SheetsCalc(TestHost h, CalcMsrmntsPrms prms) : base(h.Proj.OperationId, h.Proj, prms) { }

            protected override int CalcSheet(Guid sheetId, vdDocument aDoc)
            {
                // Single fails unless exactly one wait form is open, so the test also checks that
                // Execute shows the form while it calculates sheets.
                var frm = Application.OpenForms.OfType<ilWaitFrm>().Single();
                Msgs.Add(frm.Msg);
                Sheets.Add(Tuple.Create(sheetId, aDoc));
                // After the cancel, Execute is expected to stop after that sheet and return 0.
                if (CancelOnFirst)
                    frm.ButtonCancel.PerformClick();
                // The per-sheet result is the number of measurement layers in the document.
                return aDoc.Layers.Count(exnLibExt.IsMeasurementLayer);
            }
        }

        [Fact]
        public void Execute_CalculatesTheAskedSheets()
        {
            var h = new TestHost();
            h.AddSaved("A");
            var stored = h.Proj.AddSheet(h.DrawingId, "Stored", DrawingOperationMode.Drawings2d, false);
            var otherDrawing = h.Proj.AddSheet(h.Proj.AddDrawing(2, "m"), "Other", DrawingOperationMode.Drawings2d, false);
            h.Proj.AddSheet(h.DrawingId, "Deleted", DrawingOperationMode.Drawings2d, false);
            // Row 3 is the fourth sheet added ("Deleted"); a deleted row must be skipped by
            // Execute.
            h.Proj.Sheets.Rows[3].Delete();

            var all = new SheetsCalc(h, new CalcMsrmntsPrms());
            // The expected 1 matches measurement A's single layer on the open sheet, since the
            // other two sheets have no measurements.
            Assert.Equal(1, all.Execute());
            Assert.Equal(new[] { h.SheetId, stored, otherDrawing }, all.Sheets.Select(s => s.Item1));
            // The open sheet gets the already-open document, and a stored sheet gets a separately
            // loaded one.
            Assert.Same(h.Doc, all.Sheets[0].Item2);
            Assert.NotSame(h.Doc, all.Sheets[1].Item2);
            Assert.Equal(ilStandardLIB.RsrcMngr.GetStrRsrc("Recalculate") + " : (4/2) Stored", all.Msgs[1]);

            // A DrawingId limits the run to that drawing's sheets, in the same order as the full
            // run.
            var drawing = new SheetsCalc(h, new CalcMsrmntsPrms { DrawingId = h.DrawingId });
            drawing.Execute();
            Assert.Equal(new[] { h.SheetId, stored }, drawing.Sheets.Select(s => s.Item1));

            // A SheetId limits it to that one sheet, even though the sheet belongs to a drawing
            // that is not open.
            var sheet = new SheetsCalc(h, new CalcMsrmntsPrms { SheetId = otherDrawing });
            sheet.Execute();
            Assert.Equal(otherDrawing, sheet.Sheets.Single().Item1);

            // Cancelling on the first sheet gives a total of 0 with one sheet recorded.
            var cancelled = new SheetsCalc(h, new CalcMsrmntsPrms()) { CancelOnFirst = true };
            Assert.Equal(0, cancelled.Execute());
            Assert.Single(cancelled.Sheets);
        }

        [Fact]
        public void DebugMeasurements_OnTheCommandLine_WritesTheDebugWorkbook()
        {
            // The switch is read from the process's command line: the start is run with it.
            var dir = Path.GetFullPath(Path.Combine(ilStandardLIB.ExecutingAssemblyFolder, "../../../../example/bin/Debug/net48"));
            var file = Path.Combine(dir, "DebugMeasurements.xlsx");
            // Removes an old workbook so that a file found later comes from this run.
            File.Delete(file);
            // Standard error is redirected so that a failed start can be reported below.
            using (var p = Process.Start(new ProcessStartInfo("mono", "example.exe Debug debugMeasurements") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
            {
                // It waits on its "saved in" message once the workbook is written, which nobody answers here.
                XLWorkbook book = null;
                // Polls every 100 ms, up to 600 times (about a minute), until the workbook opens
                // or the process ends.
                for (int i = 0; i < 600 && book == null && !p.HasExited; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    // Opening throws while the file is missing or still being written, so the
                    // error is ignored and the poll retries.
                    try { book = new XLWorkbook(file); } catch (Exception) { }
                }
                // An early exit means the run never reached its waiting message, so its error
                // output becomes the failure.
                if (p.HasExited) throw new Exception(p.StandardError.ReadToEnd());
                p.Kill();
                using (book)
                    Assert.Single(book.Worksheets);
            }
        }
    }
}

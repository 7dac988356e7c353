/*
 * Runs the measurement lifecycle on a TestHost. It covers adding a measurement with its row, layer
 * and callback, and finding it again from its layer through the mediator. It also covers editing
 * and saving with an undo entry and notifications, saving several at once, a refused write,
 * deleting with renumbering, and renumbering alone. Checks read the stored rows and the sheet
 * documents reopened with SheetFromDB, as well as the open document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using cyreLor;
using exnLib;
using Host;
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace tests
{
    public class MsrmntLifecycleTests
    {
        [Fact]
        public void AddMeasurement_GivesRowLayerAndCallback()
        {
            var h = new TestHost();
            // One saved measurement exists first, so the new one is expected at position 2.
            h.AddSaved("First");
            var calls = new List<MsrmntCallbackType>();
            // The callback must run exactly once, with NewMsrmnt.
            var m = h.Add("Wall", cb: (msrmnt, mct) => calls.Add(mct));

            Assert.Equal(MsrmntCallbackType.NewMsrmnt, Assert.Single(calls));
            Assert.Equal(2, m.ObjPos);
            Assert.Equal(h.SheetId, m.MSRMNTDRNGGID);
            Assert.Equal(h.Proj.ProjGID, m.MSRMNTProjGID);
            Assert.Equal("Wall", m.MSRMNTLayer.Name);
            Assert.Equal(m.MSRMNTColor, m.MSRMNTLayer.PenColor.SystemColor.ToArgb());
            // The layer's line weight comes from MeasurementSettings, LW_25 as exnLib sets it.
            Assert.Equal(MeasurementSettings.MsrmntSettings.LineWeight, (int)m.MSRMNTLayer.LineWeight);
            Assert.Same(m.MSRMNTLayer, h.Doc.GetLayerOnXProp("MSRMNTGID", m.MSRMNTGID.ToString()));

            // An empty description names the layer Msrmnt followed by the measurement's GID, and
            // that layer must be the document's last.
            Assert.Equal("Msrmnt" + h.Add("").MSRMNTGID, h.Doc.Layers.Last().Name);
            // With 0 as the second argument no layer is made, and the row stays in Added state,
            // not yet stored.
            var nonDrawing = h.Add("Count", 0);
            Assert.Null(nonDrawing.MSRMNTLayer);
            Assert.Equal(DataRowState.Added, nonDrawing.MsrmntRowState);
        }

        [Fact]
        public void GetMeasurementByLayer_ClassFromDocumentModeElseStoredType()
        {
            var h2 = new TestHost();
            var m2 = h2.AddSaved("2D");
            // The mediator gets the layer itself as parameter; the result must carry the same GID
            // and the very same layer.
            var found = h2.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, m2.MSRMNTLayer) as MsrmntBase;
            Assert.IsType<HostMsrmnt>(found);
            Assert.Equal(m2.MSRMNTGID, found.MSRMNTGID);
            Assert.Same(m2.MSRMNTLayer, found.MSRMNTLayer);

            var h3 = new TestHost(DrawingOperationMode.Drawings3d);
            var m3 = h3.AddSaved("3D", 1, MsrmntClassType.MsrmntDD);
            Assert.IsType<HostMsrmntDD>(h3.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, m3.MSRMNTLayer));

            // With the mode NotSet the class follows the stored type: 99 is expected as
            // HostMsrmnt, 100 as HostMsrmntDD.
            var h = new TestHost(DrawingOperationMode.NotSet);
            var drawing = h.AddSaved("Type 99", 99);
            var dd = h.AddSaved("Type 100", 100);
            Assert.IsType<HostMsrmnt>(h.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, drawing.MSRMNTLayer));
            Assert.IsType<HostMsrmntDD>(h.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, dd.MSRMNTLayer));

            // The first layer carries no MSRMNTGID, and the test expects InvalidOperationException
            // rather than null.
            Assert.Throws<InvalidOperationException>(() => h.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, h.Doc.Layers[0]));
            // An id with no row gives null.
            Assert.Null(MsrmntBase.LoadMeasurement(h.Proj.OperationId, h.Proj, Guid.NewGuid(), MsrmntClassType.MsrmntDrng, null));
        }
    
        [Fact]
        public void EditAndSave_WritesRowLayerDocumentUndoEntryAndNotices()
        {
            var h = new TestHost();
            var m = h.AddSaved("Old");
            var notices = TestHost.Notices();
            // The action is made before the edits and handed to Save, and it must end up as the
            // only undo entry.
            var action = new MsrmntAction(new MsrmntActionParams { ParentActionsList = h.Proj.UndoList, Info = m });

            // 120 characters are cut to 100, and the layer's name and colour follow the
            // measurement at once, before any save.
            m.MSRMNTDescr = new string('x', 120);
            m.MSRMNTColor = Color.Red.ToArgb();
            // "metre" maps to Meter in exnLib's UnitAliases. The measurement then reads m, from
            // BaseToDisplayUnit, and the row stores Meter.
            m.MSRMNTUnit = "metre";
            Assert.Equal(100, m.MSRMNTDescr.Length);
            Assert.Equal(m.MSRMNTDescr, m.MSRMNTLayer.Name);
            Assert.Equal(Color.Red.ToArgb(), m.MSRMNTLayer.PenColor.SystemColor.ToArgb());
            Assert.Equal("m", m.MSRMNTUnit);
            m.Save(new MsrmntSaveParams { Action = action, SaveMeasurementDoc = true, NotifyAfterSave = true });

            var row = h.Row(m.MSRMNTGID);
            Assert.Equal(m.MSRMNTDescr, row["MSRMNTDescr"]);
            Assert.Equal("Meter", row["MSRMNTUnit"]);
            // The update time must have been set during this run, within the last minute.
            Assert.True((DateTime)row["MSRMNTUpdateDateTime"] > DateTime.Now.AddMinutes(-1));
            Assert.Same(action, Assert.Single(h.Proj.UndoList.Actions));
            // The layer must also be in the sheet document reopened from storage, not only in the
            // open one.
            Assert.NotNull(h.Proj.SheetFromDB(null, h.SheetId.ToString(), false, false).GetLayerOnXProp("MSRMNTGID", m.MSRMNTGID.ToString()));
            var views = notices.OfType<ProjectViewNotificationMessage>().ToList();
            // Two view notices are expected: the item made visible, with data in GID and IsVisible
            // pairs, and focus moved to its node.
            Assert.Equal(string.Format("MSRMNTGID={0};IsVisible=1", m.MSRMNTGID), views.Single(n => n.Code == ProjectViewNotificationCode.SetItemVisible).Data);
            Assert.Equal(m.MSRMNTGID, ((pncFocusNodeInfo)views.Single(n => n.Code == ProjectViewNotificationCode.FocusToNode).Data).FocusToNodeId);
        }

        [Fact]
        public void ExecSave_SavesEachButOnlyTheFirstSavesTheDocument()
        {
            var h = new TestHost();
            var first = h.Add("First");
            var otherSheet = h.Proj.AddSheet(h.DrawingId, "Sheet 2", DrawingOperationMode.Drawings2d, true);
            // The second measurement belongs to a new sheet from AddSheet, passed twice as the
            // sheet id. The first stays unsaved on the main sheet until ExecSave.
            var second = MsrmntBase.AddMeasurement(h.Proj.OperationId, h.Proj, otherSheet, otherSheet, MsrmntClassType.MsrmntDrng, "Msrmnt", null, h.Proj.CurDoc, 1, "Second");
            var prms = new MsrmntSaveParams();
            prms.MsrmntsExx.Add(new MsrmntActionSet(first, null));
            prms.MsrmntsExx.Add(new MsrmntActionSet(second, null));

            // Both MsrmntActionSet entries carry no action.
            MsrmntBase.ExecSave(prms);

            Assert.NotNull(h.Row(first.MSRMNTGID));
            Assert.NotNull(h.Row(second.MSRMNTGID));
            // The main sheet's stored document holds two layers, and the other sheet's stored
            // document still holds a single one.
            Assert.Equal(2, h.Proj.SheetFromDB(null, h.SheetId.ToString(), false, false).Layers.Count);
            Assert.Single(h.Proj.SheetFromDB(null, otherSheet.ToString(), false, false).Layers);
        }

        [Fact]
        public void Save_RefusedWrite_DropsUndoEntryFlagsDocumentAndRethrows()
        {
            var h = new TestHost();
            var m = h.AddSaved("Gone");
            // The row is deleted and the deletion accepted, so no stored row exists when the
            // edited measurement is saved.
            h.Row(m.MSRMNTGID).Delete();
            h.Proj.Store.AcceptChanges();
            var notices = TestHost.Notices();
            var action = new MsrmntAction(new MsrmntActionParams { ParentActionsList = h.Proj.UndoList, Info = m });
            m.MSRMNTDescr = "Edited";

            // The failed write must reach the caller as DBConcurrencyException.
            Assert.Throws<DBConcurrencyException>(() => m.Save(new MsrmntSaveParams { Action = action, SaveMeasurementDoc = true }));

            // After the failure the undo list must be empty, and exactly one sheet notice,
            // DocMustBeSaved, must have been sent.
            Assert.Empty(h.Proj.UndoList.Actions);
            Assert.Equal(DrawingNotificationCode.DocMustBeSaved, notices.OfType<SheetNotificationMessage>().Single().Code);
        }

        [Fact]
        public void Delete_RemovesRowAndLayerAndRenumbersTheOthers()
        {
            var h = new TestHost();
            var ms = new[] { "A", "B", "C" }.Select(d => h.AddSaved(d)).ToList();
            var ids = ms.Select(m => m.MSRMNTGID).ToList();

            ms[1].Delete(true);

            Assert.Null(h.Row(ids[1]));
            Assert.Null(h.Doc.GetLayerOnXProp("MSRMNTGID", ids[1].ToString()));
            // The others close the gap: positions 1 and 3 become 1 and 2.
            Assert.Equal(1, h.Row(ids[0])["ObjPos"]);
            Assert.Equal(2, h.Row(ids[2])["ObjPos"]);
            // Only measurement layers are counted, so the stored document's other layers do not
            // matter.
            Assert.Equal(2, h.Proj.SheetFromDB(null, h.SheetId.ToString(), false, false).Layers.Count(exnLibExt.IsMeasurementLayer));

            // No drawing, no document save: the open document's unsaved layer stays out of the stored one.
            var count = h.AddSaved("Count", 0);
            var countId = count.MSRMNTGID;
            // The AUX layer is added only to the open document, so finding it in the stored one
            // would mean the delete wrote the open document.
            h.Doc.GetLayer(SpecialLayers.AUX, true);
            count.Delete(true);
            Assert.Null(h.Row(countId));
            Assert.Null(h.Proj.SheetFromDB(null, h.SheetId.ToString(), false, false).GetLayer(SpecialLayers.AUX, false));
        }

        [Fact]
        public void RenumberSheetMsmrnts_ClosesGapsInOrder()
        {
            var h = new TestHost();
            var ms = new[] { "A", "B", "C" }.Select(d => h.AddSaved(d)).ToList();
            // Select is lazy, so ToList is what makes the three positions get assigned;
            // AcceptChanges then makes them the stored values.
            new[] { 9, 2, 5 }.Select((pos, i) => h.Row(ms[i].MSRMNTGID)["ObjPos"] = pos).ToList();
            h.Proj.Store.AcceptChanges();

            MsrmntBase.RenumberSheetMsmrnts(h.Proj, h.SheetId);

            // Positions 9, 2 and 5 sort as B, C, A, so A gets 3, B gets 1 and C gets 2.
            Assert.Equal(new object[] { 3, 1, 2 }, ms.Select(m => h.Row(m.MSRMNTGID)["ObjPos"]).ToArray());
        }
    }
}

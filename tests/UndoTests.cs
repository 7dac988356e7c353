/*
 * Tests undo of measurement edits, additions and deletions recorded on the project's undo list.
 * Each undo is checked in the datastore row, the open sheet's layers and the sheet as stored. Also
 * tests the sheet-level layer snapshot store and per-measurement snapshots. LayersOf finds a
 * measurement's layers by id, Stored reloads the sheet from the database, and Action builds the
 * undo action from the state before the change, with create substituting another action type such
 * as a delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using cyreLor;
using exnLib;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace tests
{
    public class UndoTests
    {
        static List<vdLayer> LayersOf(vdDocument doc, Guid id)
        {
            // Layers carry the measurement id in string form, so the Guid is compared as a string.
            return doc.Layers.Where(l => l.MeasurementGID() == id.ToString()).ToList();
        }

        /// <summary>
        /// A fresh load from the database, so assertions see the saved sheet rather than the open
        /// one.
        /// </summary>
        static vdDocument Stored(TestHost h) { return h.Proj.SheetFromDB(null, h.SheetId.ToString(), false, false); }

        static MsrmntAction Action(TestHost h, MsrmntBase before, Func<MsrmntActionParams, MsrmntAction> create = null)
        {
            // Info is the measurement before the change; null marks a newly added measurement.
            var prms = new MsrmntActionParams { ParentActionsList = h.Proj.UndoList, Info = before };
            return create == null ? new MsrmntAction(prms) : create(prms);
        }

        [Fact]
        public void Undo_OfAnEdit_RestoresValuesAndTheOneLayer()
        {
            var h = new TestHost();
            var m = h.AddSaved("Old");
            var id = m.MSRMNTGID;
            // The action is built before the edit and given to Save, which records the change on
            // the undo list.
            var action = Action(h, m);
            m.MSRMNTDescr = "New";
            m.Save(new MsrmntSaveParams { Action = action, SaveMeasurementDoc = true });
            Assert.Equal("New", h.Row(id)["MSRMNTDescr"]);

            h.Proj.UndoList.Undo();

            Assert.Equal("Old", h.Row(id)["MSRMNTDescr"]);
            // Exactly one layer, named after the restored description, in both the open and the
            // stored document.
            Assert.Equal("Old", LayersOf(h.Doc, id).Single().Name);
            Assert.Equal("Old", LayersOf(Stored(h), id).Single().Name);
            Assert.Empty(h.Proj.UndoList.Actions);
        }

        [Fact]
        public void Undo_OfANewMeasurement_RemovesRowAndLayer()
        {
            var h = new TestHost();
            var m = h.Add("New");
            var id = m.MSRMNTGID;
            // A null Info makes undo remove the row and all of the measurement's layers.
            m.Save(new MsrmntSaveParams { Action = Action(h, null), SaveMeasurementDoc = true });
            Assert.NotNull(h.Row(id));

            h.Proj.UndoList.Undo();

            Assert.Null(h.Row(id));
            Assert.Empty(LayersOf(h.Doc, id));
            Assert.Empty(LayersOf(Stored(h), id));
        }

        [Fact]
        public void Undo_OfADelete_BringsRowLayerAndPositionsBack()
        {
            var h = new TestHost();
            var ms = new[] { "A", "B", "C" }.Select(d => h.AddSaved(d)).ToList();
            var ids = ms.Select(m => m.MSRMNTGID).ToList();

            // Deletes the first of three; the undo must restore A's row and put B and C back to
            // positions 2 and 3.
            ms[0].Delete(true, Action(h, ms[0], p => new MsrmntDeleteAction(p)));
            Assert.Null(h.Row(ids[0]));

            h.Proj.UndoList.Undo();

            Assert.Equal(new object[] { 1, 2, 3 }, ids.Select(id => h.Row(id)["ObjPos"]).ToArray());
            Assert.Equal("A", LayersOf(h.Doc, ids[0]).Single().Name);
            Assert.Equal("A", LayersOf(Stored(h), ids[0]).Single().Name);
        }

        [Fact]
        public void SheetUndoItems_KeepMeasurementLayerCopies()
        {
            var h = new TestHost();
            var a = h.AddSaved("A");
            var b = h.AddSaved("B");
            var undo = new SheetUndoItemsNU();
            // Snapshots every measurement layer of the open document.
            undo.StoreSheet(h.Doc);

            // Each call returns a separate copy in another document, so renaming it leaves the
            // stored snapshot unchanged.
            var copy = undo.GetLayerFromDB(a.MSRMNTGID);
            Assert.Equal("A", copy.Name);
            Assert.NotSame(h.Doc, copy.Document);
            copy.Name = "Changed";
            Assert.Equal("A", undo.GetLayerFromDB(a.MSRMNTGID).Name);

            a.MSRMNTDescr = "A2";
            // StoreLayer refreshes a single layer's snapshot from the document.
            undo.StoreLayer(h.Doc, a.MSRMNTGID);
            Assert.Equal("A2", undo.GetLayerFromDB(a.MSRMNTGID).Name);
            b.DeleteLayer();
            // The layer no longer exists, so storing it removes the snapshot.
            undo.StoreLayer(h.Doc, b.MSRMNTGID);
            Assert.Null(undo.GetLayerFromDB(b.MSRMNTGID));

            // At most 50 steps, the oldest dropped first.
            var steps = Enumerable.Range(0, 51).Select(i => new MsrmntsUndoItemNU()).ToList();
            // Adding 51 steps drops the first, leaving the last 50.
            steps.ForEach(undo.Add);
            // Items is private, so it is read by reflection.
            var items = (List<MsrmntsUndoItemNU>)typeof(SheetUndoItemsNU).GetProperty("Items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(undo);
            Assert.Equal(steps.Skip(1), items);
            // Clear(null) empties both the steps and the layer snapshots.
            undo.Clear(null);
            Assert.False(undo.HasItems);
            Assert.Null(undo.GetLayerFromDB(a.MSRMNTGID));
        }

        [Fact]
        public void MsrmntUndoItem_SnapshotsDatasetAndDrawingLayer()
        {
            var h = new TestHost();
            var m = h.AddSaved("Loaded");
            var item = new MsrmntUndoItemNU();
            // The loaded state is captured here and the edited state by UpdateBeforeSave; the
            // layer document keeps the loaded name.
            item.UpdateAfterLoad(m);
            m.MSRMNTDescr = "Edited";
            item.UpdateBeforeSave(m);

            Assert.Equal("Loaded", item.MsrmntLoaded.Tables[0].Rows[0]["MSRMNTDescr"]);
            Assert.Equal("Edited", item.MsrmntBeforeSave.Tables[0].Rows[0]["MSRMNTDescr"]);
            Assert.Equal("Loaded", item.MsrmntLayerDoc.Layers.Single(exnLibExt.IsMeasurementLayer).Name);

            var count = new MsrmntUndoItemNU();
            // A type 0 measurement has no measurement document, so no layer document is kept.
            count.UpdateAfterLoad(h.AddSaved("Count", 0));
            Assert.Null(count.MsrmntLayerDoc);
        }
    }
}

/*
 * Records undo state for a measurement. Each action keeps a snapshot from before the change
 * (source) and one from after it (modified); each snapshot is built from a measurement object or
 * passed in as a ready state. Undo builds a fresh measurement of the recorded type from the
 * modified snapshot's dataset and reverses the row changes in every table. It then puts back the
 * saved layer copy, or deletes the layer when there is no source snapshot, and saves through the
 * measurement with the undo info. The delete and duplicate subclasses only add constructors.
 */
using System;
using System.Collections.Generic;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.Components;
using exnLib;
using System.Data;
using ILVSLib;
using HostServices;
using exnMediatorLib.ParameterClasses;
using exnAppInterfaces;

namespace cyreLor
{
    public class MsrmntAction: IAction
    {
        public virtual MsrmntActionMode MsrmntActionMode { get { return MsrmntActionMode.mamNone;  } }


        #region "IAction"

        public IActionsList Actions { get; set; }
        /// <summary>
        /// Uses the modified snapshot when no source snapshot was stored; if both are null the
        /// property access throws.
        /// </summary>
        public IProjectDomainExt Proj { get { return(MsrmntSource != null ? MsrmntSource.Proj : MsrmntModified.Proj); } }
        public Type MsrmntType { get { return (MsrmntSource != null ? MsrmntSource.MsrmntType : MsrmntModified.MsrmntType); } }

        public MsrmntActionState MsrmntSource { get; set; }
        public MsrmntActionState MsrmntModified { get; set; }

        public bool HasChanges { get; set; }

        public MsrmntAction(MsrmntActionParams prms)
        {
            Actions = prms.ParentActionsList;
            // The constructor always stores prms.Info as the source snapshot; the modified
            // snapshot has to be stored later through StoreActionInfo with isSource false.
            StoreActionInfo(prms.Info, true);
        }

        /// <summary>
        /// A measurement is turned into a new snapshot, and an existing state is stored as it is.
        /// Any other type, null included, leaves both snapshots unchanged. HasChanges is updated
        /// only when a measurement is stored as the modified snapshot.
        /// </summary>
        public void StoreActionInfo(object info, bool isSource)
        {
            if (info is MsrmntBase)
            {
                var r = info as MsrmntBase;
                if (isSource)
                    MsrmntSource = new MsrmntActionState(r);
                else
                {
                    HasChanges = r.HasChanges;
                    MsrmntModified = new MsrmntActionState(r);
                }
            }
            else if (info is MsrmntActionState)
                if (isSource)
                    MsrmntSource = info as MsrmntActionState;
                else
                    MsrmntModified = info as MsrmntActionState;
        }

        #endregion

        #region Undo/Redo stuff

        private void DeleteLayer(MsrmntActionState actionState, bool doRedraw)
        {
            if (actionState == null)  // might be physical Undo of measurements
                return;

            // The layer is found through the extended property that holds the measurement id.
            var ly = actionState.Doc.GetLayerOnXProp(MsrmntFields.MSRMNTGID.ToString(), actionState.MsrmntId.ToString());

            if (ly != null)
            {
                ly.Delete();
                actionState.Doc.ClearEraseItems();
                if (doRedraw)
                    actionState.Doc.Redraw(true);
            }
        }

        private vdLayer ReplaceLayer(MsrmntActionState actionState)
        {
            if (actionState == null)  
                // might be physical Undo of measurements or drawings start, doing nothing at the moment
                return null;

            // The current layer is removed first, then the copy kept in the snapshot is added back
            // to the document and unfrozen, so the drawing shows the layer as it was when the
            // snapshot was taken.
            DeleteLayer(actionState, false);
            var newLayer = actionState.Doc.CopyLayerAction(actionState.Layer);
            newLayer.SetFrozen(false, false, false);
            actionState.Doc.Redraw(true);
            return newLayer;
        }

        private void UndoMsrmnt(MsrmntActionState actionState, IUndoInfo undoInfo)
        {
            // To unreference actions if they remain alive, we create action instance

            var m = Activator.CreateInstance(MsrmntType, new object[] { Proj.OperationId, Proj, null }) as MsrmntBase;

            m.AssignDataset(actionState.MsrmntDataset);
            m.BeforeUndo(this, actionState);

            // Each row is returned to its earlier form. Added rows end up Deleted, deleted rows
            // are restored and marked Added, and modified rows get their original values written
            // back as a new change. Unchanged and detached rows stay as they are.
            foreach (DataTable dt in m.MsrmntDataset.Tables)
            {
                var lstRows = new List<DataRow>();
                foreach (DataRow r in dt.Rows)
                {
                    switch (r.RowState)
                    {
                        case DataRowState.Detached:
                        case DataRowState.Unchanged:
                            break;
                        case DataRowState.Added:
                            // After AcceptChanges the row is Unchanged, so the Delete done after
                            // the scan marks it Deleted instead of removing it outright, and the
                            // save then sees it as a deletion.
                            r.AcceptChanges();
                            lstRows.Add(r);
                            break;
                        case DataRowState.Deleted:
                            r.RejectChanges();
                            r.SetAdded();
                            break;
                        case DataRowState.Modified:
                            // Original values go into a scratch row first, because AcceptChanges
                            // on r discards them. Writing them back afterwards leaves r Modified,
                            // with the old values as current; read-only columns are skipped.
                            var dr = dt.NewRow();
                            foreach (DataColumn c in dt.Columns)
                                if (!c.ReadOnly)
                                    dr[c] = r[c, DataRowVersion.Original];
                            r.AcceptChanges();
                            foreach (DataColumn c in dt.Columns)
                                if (!c.ReadOnly)
                                    r[c]= dr[c];
                            break;
                    }

                }
                foreach (var r in lstRows)
                   r.Delete();
            }

            // With a source snapshot the layer is restored from it; without one the measurement is
            // marked Deleted and the layer of the modified snapshot is removed, followed by a
            // redraw.
            if (MsrmntSource != null)
                m.MSRMNTLayer = ReplaceLayer(MsrmntSource);
            else
            {
                m.OperationMode = MeasurementOpMode.Deleted;
                DeleteLayer(MsrmntModified, true);
            }
            m.AfterUndo(this, actionState);
            DoSave(m, actionState.Doc, undoInfo);
        }

        private void DoSave(MsrmntBase msrmnt, vdDocument doc, IUndoInfo undoInfo)
        {
            msrmnt.DoSave(new MsrmntSaveParams
            {
                NotifyAfterSave = true,
                // Measurement label coordinates are kept in rows coorsponding to lines and polyfaces only. So we need to recalc them if any of this entities were altered by action:
                SaveMeasurementDoc = true,
                SkipLabelling = true,
                SkipMeasurementValuesCalculation = false,
                ClearInstances = true,
                Doc = doc,
                UndoInfo = undoInfo
            });
        }

        public virtual void Undo(IUndoInfo undoInfo)
        {
            // Undo always works from the modified snapshot, whose row states record what the
            // change did.
            UndoMsrmnt(MsrmntModified, undoInfo);
        }

        public virtual void Redo()
        {
        }

        #endregion


    }

    public class MsrmntActionParams
    {
        public IActionsList ParentActionsList { get; set; }
        public object Info { get; set; } 
    }


    public class MsrmntActionState: IMsrmntActionState
    {
        #region "IMsrmntActionState"

        public DataSet MsrmntDataset { get; set; }
        public Guid MsrmntId { get; set; }
        public vdDocument Doc { get; set; }
        public vdLayer Layer { get; set; }

        public IProjectDomainExt Proj { get; set; }
        public Type MsrmntType { get; set; }
        public string MsrmntDescr { get; set; }
        #endregion

        /// <summary>
        /// The dataset is copied so later edits to the measurement do not alter the snapshot. The
        /// layer is copied into a separate new document, so ReplaceLayer can still copy it back
        /// after the drawing's layer has been deleted.
        /// </summary>
        public MsrmntActionState(MsrmntBase msrmnt)
        {
            if (msrmnt.MsrmntDataset != null)
                MsrmntDataset = msrmnt.MsrmntDataset.Copy();
            Proj = msrmnt.Proj;
            MsrmntId = msrmnt.gvGuid(MsrmntFields.MSRMNTGID);
            Doc = msrmnt.MsrmntDoc;
            var layer = Doc.GetLayerOnXProp("MSRMNTGID", MsrmntId.ToString());
            
            var doc = new vdDocumentComponent().Document;
            Layer = doc.CopyLayerAction(layer);
            MsrmntType = msrmnt.GetType();
            MsrmntDescr = msrmnt.gvStr(MsrmntFields.MSRMNTDescr);
        }
        /// <summary>
        /// No dataset is captured here, so MsrmntDataset stays null; the description comes from the
        /// copied layer's name.
        /// </summary>
        public MsrmntActionState(IProjectDomainExt proj, Guid msrmntId, vdDocument doc, Type msrmntType)
        {
            // Delete measurement
            Proj = proj;
            MsrmntId = msrmntId;
            Doc = doc;
            var layer = Doc.GetLayerOnXProp("MSRMNTGID", MsrmntId.ToString());
            var tdoc = new vdDocumentComponent().Document;
            Layer = tdoc.CopyLayerAction(layer);



            MsrmntType = msrmntType;
            MsrmntDescr = Layer.Name;

        }
    }

    public class MsrmntDeleteAction : MsrmntAction
    {
        #region Constructors

        public MsrmntDeleteAction(MsrmntActionParams prms) : base(prms) { }

        #endregion
    }

    // For multiple msrmnts delete
    public class MsrmntDeleteFiguresAction : MsrmntAction
    {
        #region Constructors

        public MsrmntDeleteFiguresAction(MsrmntActionParams prms) : base(prms) { }

        #endregion
    }
    public class MsrmntDuplicateAction : MsrmntAction
    {
        #region Constructors

        public MsrmntDuplicateAction(
            MsrmntActionParams prms) : base(prms) { }

        #endregion
    }

}

// Stand-in for the application that loads the measurements module: one project with its
// in-memory datastore (standing in for the database), its drawings, sheets and documents, its
// mediator and services, and the module's other half that creates and counts measurements.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using cyreLor;
using exnLib;
using exnMediatorLib;
using exnMediatorLib.ParameterClasses;
using HostServices;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdObjects;

namespace Host
{
    public class HostProject : MediatorIntfc, IProjectDomainExt, IProjectServices, IProjectsHostServices, IDatastore,
        IAppMngmntHostServices, IProjectUI, IProjectDrawingsManagement, IProjectModuleMsrmnts2dUI
    {
        public const string Measurements = "alcPMMeasurements", Drawings = "alcPMDrawings";
        public MediatorBase Mediator { get; private set; }
        readonly Dictionary<string, vdDocument> m_OpenDocs = new Dictionary<string, vdDocument>();
        readonly Dictionary<string, vdDocument> m_DocsInDB = new Dictionary<string, vdDocument>();
        readonly Dictionary<string, HostDrawing> m_Drawings = new Dictionary<string, HostDrawing>();

        /// <summary>The database: measurements, sheets of drawings and the project's sheets.</summary>
        public DataSet Store { get; } = new DataSet("Project");
        public HostActionsList UndoList { get; } = new HostActionsList();
        /// <summary>Who holds the lock on the project's drawings, or null.</summary>
        public object DrawingsLockedBy { get; set; }

        public Guid ProjGID { get; } = Guid.NewGuid();
        public Guid OperationId { get; } = Guid.NewGuid();
        public Guid MSRMNTOwnerGID { get; } = Guid.NewGuid();
        public bool EnableNotifications { get { return true; } }
        public DataTable Sheets { get { return Store.Tables["Sheets"]; } }
        public IProjectUI ProjUI { get { return this; } }
        public IProjectServices Services { get { return this; } }
        public IProjectDrawingsManagement ProjectDrawingsManagement { get { return this; } }
        public IAppMngmntHostServices AppMngmntHostServices { get { return this; } }
        public IProjectsHostServices ProjectsHostServices { get { return this; } }
        public IDatastore Datastore { get { return this; } }
        public object ActiveModule { get { return this; } }
        public vdDocument CurDoc { get; set; }

        public HostProject() : this(new MediatorBase()) { }

        HostProject(MediatorBase mediator) : base(mediator)
        {
            Mediator = mediator;
            var m = Store.Tables.Add(Measurements);
            foreach (var c in "ObjTreeRootGID ObjGID ObjParentGID MSRMNTGID MSRMNTProjGID MSRMNTDRNGGID MSRMNTMCGID MSRMNTCustomMeasurementGID MSRMNTStrcrlElmntLibId".Split(' '))
                m.Columns.Add(c, typeof(Guid));
            foreach (var c in "ObjPos ObjTreeModificationCntr MSRMNTImported MSRMNTAnalysisInTriangles MSRMNTType MSRMNTColor MSRMNTLineMode MSRMNTLineColorTransparency MSRMNTLinePosition".Split(' '))
                m.Columns.Add(c, typeof(int));
            foreach (var c in "MSRMNTCoef MSRMNTNonDrngValue MSRMNTLineWidth MSRMNTValue".Split(' '))
                m.Columns.Add(c, typeof(double));
            foreach (var c in "ObjType MSRMNTOwnerGID MSRMNTUnit MSRMNTComments MSRMNTHyperlink".Split(' '))
                m.Columns.Add(c, typeof(string));
            m.Columns.Add("MSRMNTDescr", typeof(string)).MaxLength = 100;
            m.Columns.Add("MSRMNTLabel", typeof(string)).MaxLength = 50;
            m.Columns.Add("MSRMNTUpdateDateTime", typeof(DateTime));
            m.PrimaryKey = new[] { m.Columns["MSRMNTGID"] };
            var d = Store.Tables.Add(Drawings);
            foreach (var c in "DRNGProjGID DRNGGID DRNGDrawingGID".Split(' '))
                d.Columns.Add(c, typeof(Guid));
            var s = Store.Tables.Add("Sheets");
            s.Columns.Add("SheetGID", typeof(Guid));
            s.Columns.Add("SheetTitle", typeof(string));
        }

        #region Drawings and sheets
        public Guid AddDrawing(short decimalsNo, string unit)
        {
            var id = Guid.NewGuid();
            m_Drawings[id.ToString()] = new HostDrawing { DecimalsNo = decimalsNo, Unit = unit };
            return id;
        }

        /// <summary>A sheet of the drawing with its stored document, also opened when asked.</summary>
        public Guid AddSheet(Guid drawingId, string title, DrawingOperationMode mode, bool open)
        {
            var id = Guid.NewGuid();
            Store.Tables[Drawings].Rows.Add(ProjGID, id, drawingId);
            Sheets.Rows.Add(id, title);
            Store.AcceptChanges();
            var doc = new vdDocumentComponent().Document;
            doc.SetXProp("DrawingGID", drawingId.ToString());
            doc.SetXProp("OperationMode", mode);
            m_DocsInDB[id.ToString()] = doc;
            if (open)
                m_OpenDocs[id.ToString()] = CurDoc = SheetFromDB(null, id.ToString(), true, true);
            return id;
        }

        public IDrawingProperties GetDrawingProperties(string drawingId) { return m_Drawings[drawingId]; }

        public vdDocument GetOpenDoc(string sheetId)
        {
            vdDocument doc;
            return m_OpenDocs.TryGetValue(sheetId, out doc) ? doc : null;
        }

        public void DocToDB(Guid sheetId, vdDocument doc, object transaction) { m_DocsInDB[sheetId.ToString()] = CopyDoc(doc); }

        public vdDocument SheetFromDB(object transaction, string sheetId, bool forEdit, bool openIt) { return CopyDoc(m_DocsInDB[sheetId]); }

        static vdDocument CopyDoc(vdDocument doc)
        {
            var copy = new vdDocumentComponent().Document;
            foreach (var p in doc.XProperties)
                copy.SetXProp(p.Key, p.Value);
            copy.Layers.Clear();
            foreach (var lr in doc.Layers)
                copy.CopyLayerAction(lr);
            copy.ActiveLayer = copy.Layers[0];
            return copy;
        }
        #endregion

        #region Mediator: the module's other half
        public object MdtrExec(ProjMdtrActions action, object prms) { return Mediator.MdtrExec(action, prms); }

        public override object IntfcExec(ProjMdtrActions actionId, object prms)
        {
            var create = prms as MsrmntCreatePrms;
            switch (actionId)
            {
                case ProjMdtrActions.MsrmntCreateDrngMsrmnt:
                    return new HostMsrmnt(create.OperationId, create.Proj, create.MsrmntCallBack);
                case ProjMdtrActions.DDMsrmnt:
                    return new HostMsrmntDD(create.OperationId, create.Proj, create.MsrmntCallBack);
                case ProjMdtrActions.CalcDatabaseMeasurements:
                    return new HostCalculation(OperationId, this, prms as CalcMsrmntsPrms).Execute().ToString();
                case ProjMdtrActions.CalcDatabaseMeasurementsNotOnDrawings:
                    return Store.Tables[Measurements].Select("MSRMNTType = 0").Length.ToString();
            }
            return null;
        }
        #endregion

        #region Services
        /// <summary>
        /// The rows the load parameters select, in a table named after the data item: one
        /// measurement by id, or the measurements under a tree parent.
        /// </summary>
        public DataSet LoadData(Guid operationId, object transaction, DataItem[] items, string[] keys, object[] loadParams, ObjectUseMode mode, object owner)
        {
            var src = Store.Tables[Measurements];
            IEnumerable<DataRow> rows = src.Rows.Cast<DataRow>();
            if (loadParams[0] is MsrmntsLoadParams)
                rows = rows.Where(r => (Guid)r["MSRMNTGID"] == ((MsrmntsLoadParams)loadParams[0]).MsrmntId);
            else if (loadParams[0] is TreesLoadParams)
                rows = rows.Where(r => (Guid)r["ObjParentGID"] == ((TreesLoadParams)loadParams[0]).ParentId);
            var tbl = src.Clone();
            tbl.TableName = items[0].ToString();
            foreach (var r in rows)
                tbl.ImportRow(r);
            var ds = new DataSet();
            ds.Tables.Add(tbl);
            return ds;
        }

        /// <summary>
        /// Writes the added, changed and deleted measurement rows, calls afterSave once in the same
        /// transaction, and accepts the changes. A change to a row that is no longer stored is
        /// refused before anything is written.
        /// </summary>
        public void SaveData(Guid operationId, DataSet ds, object[] states, object transaction, Action<Dictionary<int, object>, object> afterSave, bool keepLocks, bool silent)
        {
            var dst = Store.Tables[Measurements];
            var rows = ds.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()).Where(r => r.RowState != DataRowState.Unchanged).ToList();
            Func<DataRow, DataRow> stored = r => dst.Rows.Find(r["MSRMNTGID", r.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current]);
            if (rows.Any(r => r.RowState != DataRowState.Added && stored(r) == null))
                throw new DBConcurrencyException("The measurement is no longer in the database");
            foreach (var r in rows)
            {
                if (r.RowState == DataRowState.Added)
                    dst.Rows.Add(r.ItemArray);
                else if (r.RowState == DataRowState.Modified)
                    stored(r).ItemArray = r.ItemArray;
                else
                    stored(r).Delete();
            }
            afterSave?.Invoke(new Dictionary<int, object> { { (int)DataItem.Measurements, Store } }, null);
            dst.AcceptChanges();
            ds.AcceptChanges();
        }

        public object GetTransactionOnDB(DataItem item, Dictionary<int, object> activeTransactions, bool create)
        {
            object txn;
            return activeTransactions.TryGetValue((int)item, out txn) ? txn : null;
        }

        /// <summary>Fails while another holder has locked the project's drawings.</summary>
        public bool LockDrawings(Guid projId, bool lockIt)
        {
            if (DrawingsLockedBy != null && DrawingsLockedBy != this)
                return false;
            if (lockIt)
                DrawingsLockedBy = this;
            return true;
        }

        public string DocCode(Guid projId, Guid drawingId, Guid sheetId) { return string.Join("/", projId, drawingId, sheetId); }

        /// <summary>Releases this project's hold on the drawings that the codes name.</summary>
        public void ClearObjectsInUse(DataItem[] items, string[] codes)
        {
            if (items.Contains(DataItem.Drawings) && codes.Contains(DocCode(ProjGID, Guid.Empty, Guid.Empty)) && DrawingsLockedBy == this)
                DrawingsLockedBy = null;
        }

        /// <summary>Runs "Select columns From table Where filter" on the datastore.</summary>
        public DataTable CreateAndLoadDatatable(string tableName, string sql)
        {
            var m = Regex.Match(sql, @"^Select (.+?) From (\w+) Where (.+)$", RegexOptions.IgnoreCase);
            var view = new DataView(Store.Tables[m.Groups[2].Value], m.Groups[3].Value, "", DataViewRowState.CurrentRows);
            var cols = m.Groups[1].Value.Trim();
            return cols == "*" ? view.ToTable(tableName) : view.ToTable(tableName, false, cols.Split(',').Select(c => c.Trim()).ToArray());
        }

        public string GuidToStr(Guid id) { return "'" + id + "'"; }

        public int GetMaxBranchPos(Guid parentId)
        {
            return Store.Tables[Measurements].Rows.Cast<DataRow>().Where(r => (Guid)r["ObjParentGID"] == parentId).Select(r => (int)r["ObjPos"]).DefaultIfEmpty(0).Max();
        }

        public DataTable LoadSheetsOfDrawing(Guid drawingId, string fields)
        {
            return new DataView(Store.Tables[Drawings]) { RowFilter = string.Format("DRNGDrawingGID = '{0}'", drawingId) }.ToTable(false, fields.Split(','));
        }

        // The application's own bookkeeping around a measurement's save: nothing for this stand-in.
        public void StartMsrmntSave(IProjectDomain proj, object msrmnt) { }
        public void EndMeasurementSave(IProjectDomain proj, object msrmnt) { }
        public void AfterMeasurementSave(IProjectDomain proj, object msrmnt, object transaction) { }

        public void ClearUndoLists(Guid sheetId) { UndoList.Actions.Clear(); }
        #endregion
    }

    public class HostDrawing : IDrawingProperties
    {
        public short DecimalsNo { get; set; }
        public string Unit { get; set; }
    }
}

/*
 * Holds one measurement as a row in a dataset, exposes its columns as typed properties, and runs
 * the create, load, delete and save cycle through the project services. Static helpers choose the
 * concrete kind (drawing or DD) from a caller hint, the document's operation mode or the stored
 * MSRMNTType, and build it through proj.MdtrExec. TblMsrmnt, MsrmntRow, Load and several hooks are
 * null or empty here, so the row and table must come from overrides. Save registers the object
 * with the notifications manager and sends a SaveMeasurement message; HandleNotification answers
 * it with DoSave, which runs BeforeSave, PerformSave and AfterSave in that order. A drawing layer
 * whose MSRMNTGID property holds the measurement id links the row to the drawing, and type 0
 * measurements get no layer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using ILVSLib;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdObjects;
using System.Windows.Forms;
using ILStandardLIB;
using exnLib;
using exnLib.exnServices;
using HostServices;
using exnMediatorLib;
using ILVSLib.Notifications;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using Extensions;
using exnAppInterfaces;

namespace cyreLor
{
    public class MsrmntBase : INotificationClient, IMsrmntBase, IMeasurement
    {
        #region Variables
        /// <summary>
        /// Lazily filled cache for DecimalsNo; DecimalsNotSet (999) marks it as not yet resolved.
        /// </summary>
        private int m_DecimalsNo = DecimalsNotSet;
        protected DataSet m_MsrmntDataset = null;
        protected vdLayer m_Layer = null;
        protected Guid m_DrawingGID = Guid.Empty;
        /// <summary>
        /// Optional observer that DoCallBack invokes, for example with NewMsrmnt once a new row
        /// exists.
        /// </summary>
        protected MsrmntCallbackFunc m_MsrmntCallBack = null;
        /// <summary>
        /// Parameters of the save in progress. Save sets them before the notification arrives, and
        /// DoSave(null) keeps them, so DoSave needs them to be set already.
        /// </summary>
        protected IMsrmntSaveParams m_MsrmntSaveParams = null;
        public delegate void MsrmntCallbackFunc(MsrmntBase msrmnt, MsrmntCallbackType mc);
        private const int DecimalsNotSet = 999;
        public const int MaxExpressionLength = 4000;
        public const int NonDrawingMeasurementDecimals = 2;
        #endregion

        #region  Static
        /// <summary>
        /// Saves every measurement in MsrmntsExx in list order and gives each one the action of its
        /// own set. A null, wrongly typed or empty argument does nothing.
        /// </summary>
        public static void ExecSave(object info)
        {
            IMsrmntSaveParams msrmntSaveParams = info as IMsrmntSaveParams;
            if (msrmntSaveParams == null || msrmntSaveParams.MsrmntsExx == null || msrmntSaveParams.MsrmntsExx.Count == 0)
                return;
            int k = 0;
            foreach (MsrmntActionSet msrmntActionSet in msrmntSaveParams.MsrmntsExx)
            {
                //Save doc only for the top part
                msrmntSaveParams.SaveMeasurementDoc = k == 0;

                msrmntSaveParams.Action = msrmntActionSet.Action;
                msrmntActionSet.Msrmnt.Save(msrmntSaveParams);
                k++;
            }
        }

        /// <summary>
        /// Builds a measurement object for an existing id and fills it. Returns null when Load
        /// finds no row. Passing a document also attaches the matching drawing layer.
        /// </summary>
        public static MsrmntBase LoadMeasurement(Guid operationId, IProjectDomainExt proj, Guid msrmntGID, MsrmntClassType mct, 
            vdDocument doc, MsrmntCallbackFunc msrmntCallBack = null, DataSet ds = null)
        {
            if (msrmntGID == Guid.Empty)
                ilLIB.ThrowExceptionSNH("LoadMeasurement : id is empty");

            MsrmntBase bse;

            // When the caller gives no kind, it is read from the stored MSRMNTType. If the query
            // does not return exactly one row, mct stays NotSet and CreateMsrmnt takes its error
            // path.
            if (mct == MsrmntClassType.NotSet) //Measurement
            {
                DataTable tbl = proj.Services.ProjectsHostServices.Datastore.CreateAndLoadDatatable("temp", string.Format(
                        "Select MSRMNTType From alcPMMeasurements Where (MSRMNTProjGID = {0}) and (MSRMNTGID = {1})", 
                        proj.Services.ProjectsHostServices.GuidToStr(proj.ProjGID),
                        proj.Services.ProjectsHostServices.GuidToStr(msrmntGID)));

                if (tbl.Rows.Count == 1)
                {
                    int msrmntType = Convert.ToInt32(tbl.Rows[0]["MSRMNTType"].ToString());
                    // Types below 100 are drawing measurements and the rest are DD. For example, 5
                    // gives MsrmntDrng and 150 gives MsrmntDD.
                    if (msrmntType < 100) 
                        mct = MsrmntClassType.MsrmntDrng;
                    else
                        mct = MsrmntClassType.MsrmntDD;
                }
            }

            bse = CreateMsrmnt(operationId, proj, mct, msrmntCallBack);
            bse.Load(msrmntGID, ds);

            if (bse.IsEmpty)
                return null;

            // Finds the layer whose MSRMNTGID extended property holds this id, which is the tag
            // AddLayer writes.
            if (doc != null)
                bse.MSRMNTLayer = vdDocumentExt.GetLayerOnXProp(doc, "MSRMNTGID", bse.MSRMNTGID.ToString());

            return bse;
        }

        /// <summary>
        /// Delegates construction to the project mediator. Because of the "as" cast, a result that
        /// is not a MsrmntBase comes back as null.
        /// </summary>
        public static MsrmntBase CreateMsrmnt(Guid operationId, IProjectDomainExt proj, MsrmntClassType mct, MsrmntCallbackFunc msrmntCallBack)
        {
            switch (mct)
            {
                case MsrmntClassType.MsrmntDrng:
                    return proj.MdtrExec(exnLib.ProjMdtrActions.MsrmntCreateDrngMsrmnt, new MsrmntCreatePrms(operationId, proj, msrmntCallBack)) as MsrmntBase;
                case MsrmntClassType.MsrmntDD:
                    return proj.MdtrExec(exnLib.ProjMdtrActions.DDMsrmnt, new MsrmntCreatePrms(operationId, proj, msrmntCallBack)) as MsrmntBase;
            }
            // Any kind other than the two handled above ends here.
            ilLIB.ThrowExceptionSNH("MsrmntClassType not defined");
            return null;
        }

        /// <summary>
        /// Creates an object of the requested kind and immediately gives it a fresh row under
        /// parentId on the given sheet.
        /// </summary>
        public static MsrmntBase AddMeasurement(Guid operationId, IProjectDomainExt proj, Guid sheetId, Guid parentId, MsrmntClassType mct, 
                                                      string objType, MsrmntCallbackFunc msrmntCallBack, vdDocument doc, int msrmntType, string msrmntDescr)
        {
            MsrmntBase bse = CreateMsrmnt(operationId, proj, mct, msrmntCallBack);
            bse.NewMeasurement(sheetId, parentId, objType, doc, msrmntType, msrmntDescr);
            return bse;
        }

        /// <summary>
        /// Reloads all measurements of a sheet for editing, sorted by ObjPos, rewrites their
        /// positions as 1..n and saves them. For example, positions 2, 5 and 9 become 1, 2 and 3.
        /// </summary>
        public static void RenumberSheetMsmrnts(IProjectDomainExt proj, Guid sheetId)
        {
            DataSet dsMsrmnts = proj.Services.LoadData(proj.OperationId, null, new DataItem[] { DataItem.SheetMsrmnts }, new string[] { proj.ProjGID.ToString() },
                                                                new object[] { new TreesLoadParams { ParentId = sheetId } }, ObjectUseMode.Edit, null);
            DataRow[] drs = dsMsrmnts.Tables[0].Select("", "ObjPos Asc");
            int counter = 0;
            foreach (DataRow dr in drs)
                dr["ObjPos"] = (counter += 1);
            proj.Services.SaveData(proj.OperationId, dsMsrmnts, null, null, null, false, false);
        }

        /// <summary>
        /// Loads the measurement behind a measurement layer. The document's operation mode gives
        /// the kind, and any other mode leaves it NotSet so LoadMeasurement reads it from the
        /// database.
        /// </summary>
        public static IMsrmntBase GetMeasurement(IProjectDomainExt proj, vdLayer lr, Guid operationId)
        {
            if (!exnLibExt.IsMeasurementLayer(lr))
                ilLIB.ThrowExceptionSNH("Layer does not correspond to measurement");

            MsrmntClassType mct;
            switch (vdDocumentExt.OperationMode(lr.Document))
            {
                case DrawingOperationMode.Drawings2d:
                    mct = MsrmntClassType.MsrmntDrng;
                    break;
                case DrawingOperationMode.Drawings3d:
                    mct = MsrmntClassType.MsrmntDD;
                    break;
                default:
                    mct = MsrmntClassType.NotSet;
                    break;
            }

            return LoadMeasurement(operationId, proj, new Guid(vdLayerExt.MeasurementGID(lr)), mct, lr.Document);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Notification identity: an empty client id, with the project id as group, so messages are
        /// scoped per project.
        /// </summary>
        public Guid NtfctnClientId { get { return Guid.Empty; } }

        public Guid NtfctnGroupId { get { return Proj.ProjGID; } }

        public NotificationClientClass NtfctnClass { get { return NotificationClientClass.DataModifications; } }


        /// <summary>
        /// The Original properties are captured by StoreOriginal before a save, because once the
        /// row is deleted its current values can no longer be read.
        /// </summary>
        public Guid MsrmntIdOriginal { get; set; }
        public Guid MsrmntSheetIdOriginal { get; set; }
        public DataRowState MsrmntRowStateOriginal { get; set; }
        public int MsrmntTypeOriginal { get; set; }
        public virtual DataRowState RootMsrmntRowState { get { return MsrmntRowState; } }
        public DataRowState MsrmntRowState { get { return MsrmntRow.RowState; } }
        public List<MsrmntWBSItem> WBSItemsAffected { get; set; }

        public Guid OperationId { get; set; }
        public IProjectDomainExt Proj { get; set; }

        public virtual MsrmntClassType MsrmntClassType { get { return MsrmntClassType.NotSet; } }
        /// <summary>
        /// Created on first access, so callers never see a null dataset.
        /// </summary>
        public DataSet MsrmntDataset
        { get { if (m_MsrmntDataset == null) m_MsrmntDataset = new DataSet(); return m_MsrmntDataset; }}

        public bool IsModified { get; set; }

        /// <summary>
        /// Compares the whole dataset for changes, skipping the tables named by GetTables2Ignore
        /// (none in this class).
        /// </summary>
        public bool HasChanges { get { return MsrmntDataset.IsModified(GetTables2Ignore()); } }
        public IOperationModeBase MsrmntDrngOperations { get; set; }
        public IDocMsrmnts2dCtrl MsrmntDocCtrl { get { return MsrmntDrngOperations != null ? MsrmntDrngOperations.DocCtrl : null; } }
        public vdDocument MsrmntDoc { get { return GetDoc(); } }

        public MeasurementOpMode OperationMode { get; set; }

        #region Ui Bindings

        /// <summary>
        /// Null in this class. IsEmpty and every row-bound property below depend on an override
        /// supplying the table and row.
        /// </summary>
        public virtual DataTable TblMsrmnt { get { return null; }}

        public bool IsEmpty { get { return TblMsrmnt.Rows.Count == 0; } }

        public DataTable TblMsrmntParams { get { return this.MsrmntDataset.Tables[DataItem.MsrmntParams.ToString()]; } }
        public DataTable TblMsrmntFormulae { get { return this.MsrmntDataset.Tables[DataItem.MsrmntFormulae.ToString()]; } }
        #endregion

        #region DataRow Bindings
        public virtual DataRow MsrmntRow { get { return null; } }
        /// <summary>
        /// The Guid getters parse the column text, so these columns must hold a value when read.
        /// </summary>
        public Guid ObjParentGID { get { return new Guid(MsrmntRow["ObjParentGID"].ToString()); } set { MsrmntRow["ObjParentGID"] = value; } }
        public int ObjPos { get { return MsrmntRow["ObjPos"].ToString().ToIntegerV2(); } set { MsrmntRow["ObjPos"] = value; } }
        public Guid MSRMNTProjGID { get { return new Guid(MsrmntRow["MSRMNTProjGID"].ToString()); } set { MsrmntRow["MSRMNTProjGID"] = value; } }
        public Guid MSRMNTGID { get { return new Guid(MsrmntRow["MSRMNTGID"].ToString()); } set { MsrmntRow["MSRMNTGID"] = value; } }
        public Guid MSRMNTDRNGGID { get { return new Guid(MsrmntRow["MSRMNTDRNGGID"].ToString()); } set { MsrmntRow["MSRMNTDRNGGID"] = value; } }
        /// <summary>
        /// Maps the sheet id (MSRMNTDRNGGID) to its drawing id through alcPMDrawings. The result is
        /// cached only when exactly one row matches; otherwise Guid.Empty is returned and the query
        /// runs again on the next read.
        /// </summary>
        protected Guid DrawingGID
        {
            get
            {
                if (m_DrawingGID == Guid.Empty)
                {
                    DataTable tblDrawing = Proj.Services.ProjectsHostServices.Datastore.CreateAndLoadDatatable("temp",
                                                        "Select * From alcPMDrawings Where (DRNGProjGID = '" + Proj.ProjGID + "') and (DRNGGID = '" + MSRMNTDRNGGID + "')");
                    if (tblDrawing.Rows.Count == 1)
                        m_DrawingGID = new Guid(tblDrawing.Rows[0]["DRNGDrawingGID"].ToString());
                }

                return m_DrawingGID;
            }
        }

        public Guid MSRMNTOwnerGID { get { return new Guid(MsrmntRow["MSRMNTOwnerGID"].ToString()); } set { MsrmntRow["MSRMNTOwnerGID"] = value; } }

        public Guid MSRMNTMCGID { get { return new Guid(MsrmntRow["MSRMNTMCGID"].ToString()); } set { MsrmntRow["MSRMNTMCGID"] = value; } }
        public virtual string MeasurementCategDescr { get { return ""; } }
        /// <summary>
        /// The setter cuts the text to the column's MaxLength (with MaxLength 50, a 60-character
        /// value keeps its first 50) and renames the layer to match.
        /// </summary>
        public String MSRMNTDescr { get { return MsrmntRow["MSRMNTDescr"].ToString(); }
                                                set {
                                                    MsrmntRow["MSRMNTDescr"] = value.Substring(0, Math.Min(value.Length, MsrmntRow.Table.Columns["MSRMNTDescr"].MaxLength)); 
                                                    if (MSRMNTLayer != null) 
                                                        MSRMNTLayer.Name = MsrmntRow["MSRMNTDescr"].ToString(); 
                                                }}
        public String MSRMNTLabel
        {
            get { return MsrmntRow["MSRMNTLabel"].ToString(); }
            // Null or empty becomes an empty string; other text is cut to the column's MaxLength.
            set { MsrmntRow["MSRMNTLabel"] = string.IsNullOrEmpty(value) ? string.Empty : value.Substring(0, Math.Min(value.Length, MsrmntRow.Table.Columns["MSRMNTLabel"].MaxLength)); }
        }
        
        /// <summary>
        /// Stored as an ARGB integer. The setter writes and recolours the layer only when the value
        /// really changes.
        /// </summary>
        public int MSRMNTColor { get { return MsrmntRow["MSRMNTColor"].ToString().ToIntegerV2(); }
                                                set { 
                                                    if (MsrmntRow["MSRMNTColor"].ToString().ToIntegerV2() != value)
                                                    {
                                                        MsrmntRow["MSRMNTColor"] = value;

                                                        UpdateLayerColor(value);
                                                    }
                                                }}
        public Color MSRMNTColorClr { get { return Color.FromArgb(this.MSRMNTColor); } }

        public double MSRMNTLineWidth { get { return MsrmntRow["MSRMNTLineWidth"].ToString().ToDoubleV2(); }
                                                set { MsrmntRow["MSRMNTLineWidth"] = value; }}
        public int MSRMNTLineMode { get { return MsrmntRow["MSRMNTLineMode"].ToString().ToIntegerV2(); }
                                                set { MsrmntRow["MSRMNTLineMode"] = value; }}
        public int MSRMNTLineColorTransparency {get { return MsrmntRow["MSRMNTLineColorTransparency"].ToString().ToIntegerV2(); }
                                                set { MsrmntRow["MSRMNTLineColorTransparency"] = value; }}
        public int MSRMNTLinePosition { get { return MsrmntRow["MSRMNTLinePosition"].ToString().ToIntegerV2(); }
                                                set { MsrmntRow["MSRMNTLinePosition"] = value; }}
        /// <summary>
        /// The column keeps the base unit. Reads convert it to the display unit, and writes resolve
        /// aliases back to the base unit.
        /// </summary>
        public string MSRMNTUnit { 
                                                get { return UnitsLIB.GetDisplayUnit(ExnAppServices.Lib.BaseToDisplayUnit, MsrmntRow["MSRMNTUnit"].ToString()); }
                                                set { MsrmntRow["MSRMNTUnit"] = UnitsLIB.GetBaseUnit(ExnAppServices.Lib.UnitAliases, value); }
                                                }
        public vdLayer MSRMNTLayer { get { return m_Layer; }
                                                set { m_Layer = value;}}
        public int MSRMNTType { get { return MsrmntRow["MSRMNTType"].ToString().ToIntegerV2(); }
                                                set { MsrmntRow["MSRMNTType"] = value; }}
        public String MSRMNTComments { get { return MsrmntRow["MSRMNTComments"].ToString(); }
                                                set { MsrmntRow["MSRMNTComments"] = value; }}

        public virtual double MSRMNTCount { get; set; }
        public virtual double MSRMNTLength { get; set; }
        public virtual double MSRMNTArea { get; set; }
        public double MSRMNTValue { get { return MsrmntRow["MSRMNTValue"].ToString().ToDoubleV2(); 
            }  set { MsrmntRow["MSRMNTValue"] = value; } }

        public virtual double MSRMNTLengthL { get; set; }
        public virtual double MSRMNTAreaL { get; set; }
        public virtual double MSRMNTValueL { get; set; }
        public virtual double MSRMNTLengthR { get; set; }
        public virtual double MSRMNTAreaR { get; set; }
        public virtual double MSRMNTValueR { get; set; }
        /// <summary>
        /// Falls back to the current time when the column is null or its text does not parse;
        /// DBNull gives empty text, which fails the conversion and is caught.
        /// </summary>
        public DateTime MSRMNTUpdateDateTime
        {
            get { 
                object val = MsrmntRow["MSRMNTUpdateDateTime"];
                try
                {
                    if (val != null)
                        return Convert.ToDateTime(val.ToString());
                }
                catch{}
                return DateTime.Now;
            }
            set { MsrmntRow["MSRMNTUpdateDateTime"] = value; }
        }
        /// <summary>
        /// Type 0 measurements always report 2 decimals. Other types take the value from the layer
        /// document's sheet properties, or else from the drawing properties of DrawingGID. If
        /// neither source exists, 999 is returned and the lookup is tried again on the next read.
        /// </summary>
        public int DecimalsNo
        {
             get { 
                 if (MSRMNTType == 0)
                     return NonDrawingMeasurementDecimals;
                 else
                 {
                     if (m_DecimalsNo == DecimalsNotSet)
                     {
                         if (MSRMNTLayer != null)
                             m_DecimalsNo = vdDocumentExt.DrawingPropsOfSheet(MSRMNTLayer.Document, Proj).DecimalsNo;
                         else if (DrawingGID != Guid.Empty)
                         {
                             IDrawingProperties drgProps = Proj.GetDrawingProperties(DrawingGID.ToString());
                             m_DecimalsNo = drgProps.DecimalsNo;
                         }
                     }
                     return m_DecimalsNo;
                 }
             }
        }

        public vdDocument Document
        {
            get { return MSRMNTLayer == null ? null : MSRMNTLayer.Document; }
        }
        #endregion
        #endregion

        #region Methods
        public MsrmntBase(Guid operationId, IProjectDomainExt proj, MsrmntCallbackFunc msrmntCallBack)
        {
            OperationId = operationId;
            Proj = proj;
            m_MsrmntCallBack = msrmntCallBack;
        }

        /// <summary>
        /// Overwrites the cache directly, so later reads of DecimalsNo for non-zero types return
        /// this value without any lookup.
        /// </summary>
        public void SetDecimalsNo(int decimalsNo)
        {
            m_DecimalsNo = decimalsNo;
        }

        /// <summary>
        /// A deleted row throws when its current version is read, so deleted rows are read from
        /// their Original version. This lets the id and sheet still be read during a delete save.
        /// </summary>
        public object gv(MsrmntFields msrmntField)
        {
            return MsrmntRowState != DataRowState.Deleted ? MsrmntRow[msrmntField.ToString()] : MsrmntRow[msrmntField.ToString(), DataRowVersion.Original];
        }

        public int gvInt(MsrmntFields msrmntField)
        {
            return gv(msrmntField).o2i(0);
        }
        public string gvStr(MsrmntFields msrmntField)
        {
            return gv(msrmntField).o2s();
        }
        public Guid gvGuid(MsrmntFields msrmntField)
        {
            return gv(msrmntField).o2g();
        }
        
        /// <summary>
        /// Keeps a copy of the caller's dataset, so later edits here do not change the caller's
        /// tables.
        /// </summary>
        public void AssignDataset(DataSet ds)
        {
            m_MsrmntDataset = ds.Copy();
        }

        /// <summary>
        /// Prefers the document of the drawing control, then the layer's document, then the
        /// project's open document for this sheet id.
        /// </summary>
        private vdDocument GetDoc()
        {
            vdDocument doc = MsrmntDocCtrl == null ? (MSRMNTLayer == null ? null : MSRMNTLayer.Document) : MsrmntDocCtrl.vdDoc;
            if (doc == null)
                doc = Proj.GetOpenDoc(MSRMNTDRNGGID.ToString());

            return doc;
        }

        protected virtual void Load(Guid msrmntGID, DataSet ds)
        {
        }
        /// <summary>
        /// Records the loaded value as a baseline, or 0 when the table does not hold exactly one
        /// row.
        /// </summary>
        protected void AfterLoad()
        {
            if (TblMsrmnt.Rows.Count == 1)
                MsrmntValueOriginal = MSRMNTValue;
            else
                MsrmntValueOriginal = 0;
        }

        protected void DoCallBack(MsrmntCallbackType mct)
        {
            if (m_MsrmntCallBack != null)
                m_MsrmntCallBack(this, mct);
        }

        protected virtual void UpdateLayerColor(int clr)
        {
            if (MSRMNTLayer != null)
                MSRMNTLayer.PenColor = new vdColor(Color.FromArgb(clr));
        }
        #region DB
        protected double MsrmntValueOriginal;
        #endregion

        #region Save - Delete
        /// <summary>
        /// Replaces any existing dataset and relies on Load with an empty id to set up empty tables
        /// before NewRow is called.
        /// </summary>
        protected virtual Guid NewMeasurement(Guid sheetId, Guid parentId, string objType, vdDocument doc, int msrmntType, string msrmntDescr)
        {
            if (m_MsrmntDataset != null)
            {
                m_MsrmntDataset.Dispose();
                m_MsrmntDataset = null;
            }

            Load(Guid.Empty, null);

            DataRow dr = TblMsrmnt.NewRow();
            // The same new id serves as the tree object id and the measurement id.
            Guid msrmntId = Guid.NewGuid();
            dr["ObjTreeRootGID"] = Proj.ProjGID;
            dr["ObjGID"] = msrmntId;
            dr["ObjType"] = objType;
            dr["ObjParentGID"] = parentId;
            // Appends after the last sibling. If the highest position under parentId is 4, the new
            // row gets 5.
            dr["ObjPos"] = Proj.Services.ProjectsHostServices.GetMaxBranchPos(parentId) + 1;
            dr["ObjTreeModificationCntr"] = 1;

            dr["MSRMNTGID"] = msrmntId;
            dr["MSRMNTProjGID"] = Proj.ProjGID;
            dr["MSRMNTDRNGGID"] = sheetId;
            dr["MSRMNTOwnerGID"] = Proj.MSRMNTOwnerGID.ToString();
            dr["MSRMNTMCGID"] = Guid.Empty;
            dr["MSRMNTImported"] = 0;
            dr["MSRMNTCoef"] = 1;
            dr["MSRMNTNonDrngValue"] = 0;
            dr["MSRMNTAnalysisInTriangles"] = 0;
            dr["MSRMNTCustomMeasurementGID"] = Guid.Empty;
            dr["MSRMNTStrcrlElmntLibId"] = Guid.Empty;
            dr["MSRMNTDescr"] = msrmntDescr;
            dr["MSRMNTType"] = msrmntType;
            TblMsrmnt.Rows.Add(dr);
            // Only non-zero types get a drawing layer; type 0 stays without geometry.
            if (msrmntType != 0)
                AddLayer(doc);

            DoCallBack(MsrmntCallbackType.NewMsrmnt);

            return msrmntId;
        }
        /// <summary>
        /// Creates a layer named after the description, or "Msrmnt" plus the id, and gives it a
        /// random colour. It is tagged with the MSRMNTGID extended property so LoadMeasurement can
        /// find it again.
        /// </summary>
        private void AddLayer(vdDocument doc)
        {
            MSRMNTLayer = new vdLayer();
            MSRMNTLayer.Name = string.IsNullOrEmpty(MSRMNTDescr) ? "Msrmnt" + MSRMNTGID.ToString() : MSRMNTDescr;
            MSRMNTLayer.SetUnRegisterDocument(doc);
            MSRMNTLayer.setDocumentDefaults();
            // The layer is assigned before this line, so the MSRMNTColor setter also recolours it
            // through UpdateLayerColor.
            MSRMNTColor = ilLIB.GetRandomColor().ToArgb();
            MSRMNTLayer.PenColor = new vdColor(Color.FromArgb(MSRMNTColor));
            MSRMNTLayer.LineWeight = (VectorDraw.Professional.Constants.VdConstLineWeight)MeasurementSettings.MsrmntSettings.LineWeight;
            doc.Layers.AddItem(MSRMNTLayer);
            MSRMNTLayer.SetXProp("MSRMNTGID", MSRMNTGID);
        }

        public virtual void InitNewMsrmnt(vdDocument doc, int msrmntType)
        {
        }
        public virtual IMsrmntBase Duplicate(IMsrmntDuplicateInfo msrmntDuplicateInfo)
        {
            return null;
        }


        /// <summary>
        /// Does not write anything itself. It stores the parameters, then sends a SaveMeasurement
        /// message while this object is registered, so HandleNotification can run DoSave for the
        /// matching id. The finally block unregisters the object even if sending fails.
        /// </summary>
        public void Save(IMsrmntSaveParams msrmntSaveParams)
        {
            try
            {
                NotificationsManager.AddNotificationClient(this);

                Guid msrmntGID = gvGuid(MsrmntFields.MSRMNTGID);

                m_MsrmntSaveParams = msrmntSaveParams;
                NotificationsManager.SendNotification(new MeasurementNotificationMessage(Proj.ProjGID)
                {
                    Code = MeasurementNotificationCode.SaveMeasurement,
                    MsrmntGID = msrmntGID
                });
            }
            finally
            {
                NotificationsManager.RemoveNotificationClient(this);
            }
        }
        /// <summary>
        /// With null parameters this is the full save: BeforeSave, change check, timestamp and undo
        /// entry. With parameters it only captures the original values before writing. AfterSave
        /// runs in every case.
        /// </summary>
        public void DoSave(IMsrmntSaveParams msrmntSaveParams)
        {
            if (msrmntSaveParams != null)
                m_MsrmntSaveParams = msrmntSaveParams;

            bool bSaveSuccessful = true;
            bool SaveIndependenly = msrmntSaveParams == null;
            bool bActionAdded = false;

            try
            {
                if (SaveIndependenly)
                {
                    if (!BeforeSave())
                    {
                        bSaveSuccessful = false;
                        return;
                    }
                    // Returns without writing when nothing changed; the finally block still calls
                    // AfterSave with success.
                    if (!MsrmntDataset.HasChanges())
                        return;

                    if (TblMsrmnt.Rows.Count == 1 && TblMsrmnt.Rows[0].RowState != DataRowState.Deleted)
                        MSRMNTUpdateDateTime = DateTime.Now;

                    // An undo entry is recorded only for non-zero types and only when the save
                    // carries an action.
                    if (m_MsrmntSaveParams.Action != null)
                        if (this.gvInt(MsrmntFields.MSRMNTType) != 0)
                        {
                            m_MsrmntSaveParams.Action.Actions.Add(m_MsrmntSaveParams.Action, this);
                            bActionAdded = true;
                        }
                }
                else
                {
                    StoreOriginal();
                }
                if (m_MsrmntSaveParams.DoSave)
                {
                    try
                    {
                        PerformSave();

                        // Drops the sheet sibling table that RenumberSheetMsrmnts placed in the
                        // dataset, so a later save does not write it again.
                        if (SaveIndependenly)
                        {
                            DataTable dt = MsrmntDataset.Tables[DataItem.SheetMsrmnts.ToString()];
                            if (dt != null)
                                MsrmntDataset.Tables.Remove(dt);
                        }

                    }
                    catch
                    {
                        // If the write fails, the undo entry added above, if any, is removed before
                        // rethrowing, so the undo list never holds an action for data that was not
                        // stored.
                        if (bActionAdded)
                            m_MsrmntSaveParams.Action.Actions.DeleteLast();
                        throw;
                    }
                }
            }
            catch
            {
                bSaveSuccessful = false;

                // A failed save asks for the sheet document to be saved, then rethrows to the
                // caller.
                if (m_MsrmntSaveParams.SaveMeasurementDoc)
                    NotificationsManager.SendNotification(new SheetNotificationMessage(DrawingNotificationCode.DocMustBeSaved, Proj.ProjGID, new SheetSpecNtfMsg { DocCtrl = MsrmntDocCtrl })); 
                throw;
            }

            finally
            {
                AfterSave(bSaveSuccessful);
            }
        }

        /// <summary>
        /// Runs only for a deleted row. It renumbers the remaining measurements on the original
        /// sheet and skips this one; for example, deleting position 2 of 1, 2, 3 turns the others
        /// into 1 and 2.
        /// </summary>
        protected virtual void RenumberSheetMsrmnts()
        {
            if (this.MsrmntRowState == DataRowState.Deleted)
            {
                DataSet dsMsrmnts = Proj.Services.LoadData(OperationId, null, new DataItem[] { DataItem.SheetMsrmnts }, new string[] { Proj.ProjGID.ToString() },
                                                                    new object[] { new TreesLoadParams { ParentId = this.MsrmntSheetIdOriginal } }, ObjectUseMode.Edit, null);
                DataRow[] drs = dsMsrmnts.Tables[0].Select("", "ObjPos Asc");
                int counter = 0;
                foreach (DataRow dr in drs)
                    if (this.MsrmntIdOriginal != new Guid(dr["ObjGID"].ToString()))
                        dr["ObjPos"] = (counter += 1);

                // A DataTable can belong to only one DataSet, so it is detached before being
                // added. Any earlier copy is replaced, so PerformSave writes the renumbering in
                // the same call.
                DataTable dt = dsMsrmnts.Tables[0];
                dsMsrmnts.Tables.Remove(dt);
                DataTable dtExists = MsrmntDataset.Tables[DataItem.SheetMsrmnts.ToString()];
                if (dtExists != null)
                    MsrmntDataset.Tables.Remove(dtExists);
                MsrmntDataset.Tables.Add(dt);
            }
        }

        /// <summary>
        /// Callback for SaveData. It labels the figures unless skipped, then reuses the given
        /// transaction or takes the one for Measurements. The host hook and the optional document
        /// write run in that transaction.
        /// </summary>
        protected void AfterMeasurementSave(Dictionary<int, object> activeTransactions, object txn)
        {
            object transaction;

            if (!m_MsrmntSaveParams.SkipLabelling)
            {
                int figCntr = 0;
                SetMsrmntLabels(this, true, 0, ref figCntr);
            }

            transaction = txn != null ? txn : Proj.Services.GetTransactionOnDB(DataItem.Measurements, activeTransactions, false);

            Proj.Services.ProjectsHostServices.AfterMeasurementSave((IProjectDomain)Proj, this, transaction);

            if (m_MsrmntSaveParams.SaveMeasurementDoc)
                Proj.ProjectDrawingsManagement.DocToDB(MsrmntSheetIdOriginal, m_MsrmntSaveParams.Doc == null ? MsrmntDoc : m_MsrmntSaveParams.Doc, transaction);
        }

        protected virtual void SetMsrmntLabels(MsrmntBase msrmntBase, bool isModify, int msrmntCntr, ref int figCntr)
        {
        }

        public virtual void DeleteLayer()
        {
            if (MSRMNTLayer != null)
            {
                vdLayerExt.Delete(MSRMNTLayer);
                MSRMNTLayer.Document.ClearEraseItems();
            }
        }

        /// <summary>
        /// Marks the object for deletion, deletes the row and removes its layer. Nothing is written
        /// until a save follows.
        /// </summary>
        public void PrepareDelete()
        {
            OperationMode = MeasurementOpMode.Delete;
            this.MsrmntRow.Delete();
            DeleteLayer();
        }

        public void Delete(bool doSave, IAction action = null)
        {
            // Read before PrepareDelete, because after the row is deleted its current MSRMNTType
            // can no longer be read.
            int msrmntType = MSRMNTType;
            PrepareDelete();
            Save(new MsrmntSaveParams { NotifyAfterSave = true, SaveMeasurementDoc = msrmntType != 0, Action = action, DoSave = doSave});
        }

        protected virtual void UpdateMeasurementChildren()
        {
        }
        protected virtual string GetTables2Ignore()
        {
            return null;
        }
        /// <summary>
        /// Passes this object once for each table, together with AfterMeasurementSave as the
        /// callback.
        /// </summary>
        private void PerformSave()
        {
            
            object[] objs = new object[MsrmntDataset.Tables.Count];
            for (int i = 0; i < objs.Length; i++)
                objs[i] = this;

            Proj.Services.SaveData(OperationId, MsrmntDataset, objs, null, AfterMeasurementSave, false, false);
        }
        protected virtual void GetWBSItemsAffected()
        {
        }

        /// <summary>
        /// Uses the gv readers, so it works on deleted rows as well.
        /// </summary>
        private void StoreOriginal()
        {
            MsrmntRowStateOriginal = MsrmntRow.RowState;
            MsrmntIdOriginal = gvGuid(MsrmntFields.MSRMNTGID);
            MsrmntSheetIdOriginal = gvGuid(MsrmntFields.MSRMNTDRNGGID);
            MsrmntTypeOriginal = gvInt(MsrmntFields.MSRMNTType);
        }
        /// <summary>
        /// StoreOriginal must run before RenumberSheetMsrmnts, which needs the original id and
        /// sheet id.
        /// </summary>
        protected virtual bool BeforeSave()
        {
            GetWBSItemsAffected();

            Proj.Services.ProjectsHostServices.StartMsrmntSave((IProjectDomain)Proj, this);

            StoreOriginal();

            UpdateMeasurementChildren();

            RenumberSheetMsrmnts();
            
            return true;
        }
        /// <summary>
        /// Ends the host save in every outcome. The focus update, visibility message and
        /// MsrmntSaved call need success, but ProjectDataLoaded is sent for added or modified rows
        /// with a layer even after a failure.
        /// </summary>
        protected virtual void AfterSave(bool saveSuccessful)
        {
            Proj.Services.ProjectsHostServices.EndMeasurementSave((IProjectDomain)Proj, this);

            if (m_MsrmntSaveParams.NotifyAfterSave)
            {
                if (saveSuccessful)
                    UpdateAux(m_MsrmntSaveParams.FocusToNodeId, m_MsrmntSaveParams.UndoInfo);

                if ((MsrmntRowStateOriginal == DataRowState.Added || MsrmntRowStateOriginal == DataRowState.Modified) && MSRMNTLayer != null) //need to set measurement visibility
                {
                    if (saveSuccessful)
                        NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.SetItemVisible, Proj.ProjGID,
                            string.Format("MSRMNTGID={0};IsVisible={1}", MSRMNTGID, MSRMNTLayer.Frozen ? 0 : 1)));

                    NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.ProjectDataLoaded, Proj.ProjGID));
                }
            }
            if (saveSuccessful && AppInterfaceBase.Intfc != null)
                AppInterfaceBase.Intfc.MsrmntSaved(this);
        }

        public virtual void BeforeUndo(IAction action, IMsrmntActionState actionState)
        {
        }
        public virtual void AfterUndo(IAction action, IMsrmntActionState actionState)
        {
        }


        /// <summary>
        /// Marks every row as Added so the save inserts copies, and points them at the new id.
        /// SetAdded requires rows in the Unchanged state.
        /// </summary>
        protected void DuplicateTable(DataTable dt, string msrmntIdField, Guid msrmntId)
        {
            foreach (DataRow dr in dt.Rows)
            {
                dr.SetAdded();
                dr[msrmntIdField] = msrmntId;
            }
        }
        public virtual void UpdateDBdata()
        {
        }
        public virtual object Calculate(bool notifyAfterSave, bool saveDoc, bool skipLabelling, bool doSave = true, IAction action = null)
        {
            return null;
        }

        /// <summary>
        /// Shows a wait cursor and flags the project data as locked while UpdateDBdata runs. The
        /// finally block clears the flag and restores the cursor even if it fails.
        /// </summary>
        public void UpdateAux(Guid focusToNodeId, object undoInfo)
        {
            Cursor prevCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.UpdateShowLockedProjectMngmntData, Proj.ProjGID, true));

                UpdateDBdata();
            }
            finally
            {
                NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.UpdateShowLockedProjectMngmntData, Proj.ProjGID, false));
                Cursor.Current = prevCursor;
            }

            if (Proj.EnableNotifications)
                NotificationsManager.SendNotification(new ProjectViewNotificationMessage(ProjectViewNotificationCode.FocusToNode, Proj.ProjGID, 
                    new pncFocusNodeInfo
                    {
                        FocusToNodeId = focusToNodeId == Guid.Empty ? MsrmntIdOriginal : focusToNodeId,
                        UndoInfo = undoInfo
                    }));
        }
        public virtual void Prepare3dObjects(vdLayer lr, List<vdPolyline> tempPolylines)
        {
        }

        #endregion

        #region Event processing

        /// <summary>
        /// Ignores messages for other projects or other measurement ids and always reports the
        /// message as handled. A SaveMeasurement message for this id triggers DoSave(null), which
        /// uses the parameters Save stored.
        /// </summary>
        public bool HandleNotification(INotificationMessage message)
        {
            if (message is MeasurementNotificationMessage)
            {
                MeasurementNotificationMessage msg = message as MeasurementNotificationMessage;
                if (msg.ProjId != Proj.ProjGID)
                    return true;

                Guid msrmntdGID = gvGuid(MsrmntFields.MSRMNTGID);
                if (msrmntdGID != msg.MsrmntGID)
                    return true;

                switch (msg.Code)
                {
                    case MeasurementNotificationCode.SaveMeasurement:
                        DoSave(null);
                        break;

                }
            }
            return true;
        }
        #endregion
        #endregion
    }
}

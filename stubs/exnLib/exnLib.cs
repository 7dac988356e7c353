// Stand-in for exnLib (the maker's application library): the project and service interfaces, enums
// and drawing helpers that the measurements module calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using HostServices;
using ILVSLib;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace exnLib
{
    public enum ProjMdtrActions
    {
        MsrmntCreateDrngMsrmnt, DDMsrmnt, BuildMeasurementsTable, GetMeasurementByLayer,
        CalcDatabaseMeasurements, CalcDatabaseMeasurementsNotOnDrawings
    }
    public enum MsrmntClassType { NotSet, MsrmntDrng, MsrmntDD }
    public enum MsrmntCallbackType { NewMsrmnt }
    /// <summary>The names are the measurement columns and XProps.</summary>
    public enum MsrmntFields { MSRMNTGID, MSRMNTType, MSRMNTDRNGGID, MSRMNTDescr }
    public enum MeasurementOpMode { None, Delete, Deleted }
    public enum DrawingOperationMode { NotSet, Drawings2d, Drawings3d }
    public enum BarMngrItem { iMeasurementDel, iMeasurementStop, iMeasurementOsnapSettings, iMeasurementUndo }
    public enum SpecialLayers { AUX }

    public interface IMsrmntDuplicateInfo { }
    public interface IMsrmntFormula { }
    public interface IMsrmntParam { }
    public interface IUndoInfo { }
    public interface IMsrmntActionState { }
    public interface IMsrmntsTree { }
    public interface IMsrmntTreeNode { Guid Id { get; } }
    public class MsrmntWBSItem { }

    public interface IProjectDomainExt : IProjectDomain
    {
        Guid ProjGID { get; }
        Guid OperationId { get; }
        Guid MSRMNTOwnerGID { get; }
        bool EnableNotifications { get; }
        DataTable Sheets { get; }
        IProjectUI ProjUI { get; }
        IProjectServices Services { get; }
        IProjectDrawingsManagement ProjectDrawingsManagement { get; }
        object MdtrExec(ProjMdtrActions action, object prms);
        IDrawingProperties GetDrawingProperties(string drawingId);
        vdDocument GetOpenDoc(string sheetId);
    }

    public interface IProjectUI
    {
        object ActiveModule { get; }
        void ClearUndoLists(Guid sheetId);
    }

    public interface IProjectDrawingsManagement
    {
        void DocToDB(Guid sheetId, vdDocument doc, object transaction);
        vdDocument SheetFromDB(object transaction, string sheetId, bool forEdit, bool openIt);
    }

    public interface IProjectServices
    {
        DataSet LoadData(Guid operationId, object transaction, DataItem[] items, string[] keys, object[] loadParams, ObjectUseMode mode, object owner);
        void SaveData(Guid operationId, DataSet ds, object[] states, object transaction, Action<Dictionary<int, object>, object> afterSave, bool keepLocks, bool silent);
        object GetTransactionOnDB(DataItem item, Dictionary<int, object> activeTransactions, bool create);
        bool LockDrawings(Guid projId, bool lockIt);
        string DocCode(Guid projId, Guid drawingId, Guid sheetId);
        IAppMngmntHostServices AppMngmntHostServices { get; }
        IProjectsHostServices ProjectsHostServices { get; }
    }

    public interface IProjectModuleMsrmnts2dUI { vdDocument CurDoc { get; } }
    public interface IDrawingProperties
    {
        short DecimalsNo { get; }
        string Unit { get; }
    }
    public interface IDocMsrmnts2dCtrl { vdDocument vdDoc { get; } }
    public interface IOperationModeBase { IDocMsrmnts2dCtrl DocCtrl { get; } }

    public interface IDrngAction
    {
        bool Execute(string doWhat);
        bool HandleMouseDown(MouseEventArgs e, ref bool cancel);
    }

    public interface IDrngControl
    {
        IProjectDomainExt Proj { get; }
        BarManager BarManager { get; }
        vdFramedControl vdFrmdCtrl { get; }
        void SetAuxAction(bool isAux);
        void SetActiveLayer(vdLayer lr);
        void SetRecording(bool isRecording);
    }

    public class MeasurementSettings
    {
        public static MeasurementSettings MsrmntSettings { get; } = new MeasurementSettings();
        public int LineWeight { get; set; } = (int)VdConstLineWeight.LW_25;
    }

    /// <summary>Expands multiline figures; this drawing stand-in has none, so nothing is expanded.</summary>
    public class AlcMultilineAction
    {
        public static bool DoExpand(IProjectDomainExt proj, object action, vdFigure fig)
        {
            return false;
        }
    }

    public static class exnLibExt
    {
        public static bool IsMeasurementLayer(vdLayer lr)
        {
            return !string.IsNullOrEmpty(lr.MeasurementGID());
        }

        public static BarItem GetItem(this BarManager mngr, BarMngrItem item)
        {
            return mngr.Items.First(i => i.Name == item.ToString());
        }

        /// <summary>Vertices, length and, when closed, area, rounded to decimals.</summary>
        public static List<string> GetInfo(this vdPolyline pl, int decimals)
        {
            var pts = pl.VertexList.ToList();
            bool closed = pl.Flag == VdConstPlineFlag.PLFLAG_CLOSE;
            if (closed)
                pts.Add(pts[0]);
            double length = 0, area = 0;
            for (int i = 1; i < pts.Count; i++)
            {
                length += Math.Sqrt(Math.Pow(pts[i].x - pts[i - 1].x, 2) + Math.Pow(pts[i].y - pts[i - 1].y, 2));
                area += pts[i - 1].x * pts[i].y - pts[i].x * pts[i - 1].y;
            }
            var info = new List<string> { "Vertices: " + pl.VertexList.Count, "Length: " + Math.Round(length, decimals) };
            if (closed)
                info.Add("Area: " + Math.Round(Math.Abs(area) / 2, decimals));
            return info;
        }
    }

    public static class vdLayerExt
    {
        public static string MeasurementGID(this vdLayer lr)
        {
            object id;
            return lr.XProperties.TryGetValue(MsrmntFields.MSRMNTGID.ToString(), out id) ? id.ToString() : string.Empty;
        }

        /// <summary>Marks the layer and its figures deleted.</summary>
        public static void Delete(this vdLayer lr)
        {
            foreach (var fig in lr.GetReferenceObjects())
                fig.Deleted = true;
            lr.Deleted = true;
        }

        public static void SetFrozen(this vdLayer lr, bool frozen, bool update, bool redraw)
        {
            lr.Frozen = frozen;
        }
    }

    public static class vdDocumentExt
    {
        const string xpropDrawingGID = "DrawingGID", xpropOperationMode = "OperationMode", xpropAreaHatch = "AreaHatch";

        /// <summary>The first layer whose XProp reads as value, or null.</summary>
        public static vdLayer GetLayerOnXProp(this vdDocument doc, string xpropName, string value)
        {
            if (doc == null)
                return null;
            object v;
            return doc.Layers.FirstOrDefault(l => !l.Deleted && l.XProperties.TryGetValue(xpropName, out v) && v.ToString() == value);
        }

        /// <summary>Copies the layer with its figures into doc and returns the copy.</summary>
        public static vdLayer CopyLayerAction(this vdDocument doc, vdLayer layer, string name = null)
        {
            if (layer == null)
                return null;
            var lr = layer.CopyTo<vdLayer>(doc);
            lr.PenColor = new vdColor(layer.PenColor.SystemColor);
            if (name != null)
                lr.Name = name;
            doc.Layers.AddItem(lr);
            foreach (var fig in layer.GetReferenceObjects())
                doc.ActiveLayOut.Entities.Add(fig.CopyTo(doc, lr));
            return lr;
        }

        public static vdLayer CopyLayer(vdDocument doc, vdLayer layer, string name, bool withFigures)
        {
            return withFigures ? CopyLayerAction(doc, layer, name) : layer.CopyTo<vdLayer>(doc);
        }

        public static DrawingOperationMode OperationMode(vdDocument doc)
        {
            object mode;
            return doc.XProperties.TryGetValue(xpropOperationMode, out mode) ? (DrawingOperationMode)mode : DrawingOperationMode.NotSet;
        }

        public static IDrawingProperties DrawingPropsOfSheet(this vdDocument doc, IProjectDomainExt proj)
        {
            return proj.GetDrawingProperties(vdPrimaryExt.GetXPropStr(doc, xpropDrawingGID));
        }

        public static string DrngUnit(vdDocument doc, IProjectDomainExt proj)
        {
            return DrawingPropsOfSheet(doc, proj).Unit;
        }

        /// <summary>The special layer, created when asked and missing.</summary>
        public static vdLayer GetLayer(this vdDocument doc, SpecialLayers layer, bool create)
        {
            var lr = doc.Layers.FirstOrDefault(l => l.Name == layer.ToString());
            if (lr == null && create)
            {
                lr = new vdLayer { Name = layer.ToString() };
                lr.SetUnRegisterDocument(doc);
                doc.Layers.AddItem(lr);
            }
            return lr;
        }

        /// <summary>Keeps the hatch colour on the document while an area is measured; nothing is drawn here.</summary>
        public static void SetAreaHatch(this vdDocument doc, vdColor clr, bool solid)
        {
            doc.SetXProp(xpropAreaHatch, clr);
        }

        public static void ResetAreaHatch(this vdDocument doc)
        {
            doc.XProperties.Remove(xpropAreaHatch);
        }

        /// <summary>No renderer here: a blank image of the asked height, in the box's proportions.</summary>
        public static vdRegionImage GetRegionImageDefinitionFromVector(vdDocument doc, vdEntities ents, string name, Box box, double rotation, int height)
        {
            int width = Math.Max(1, (int)Math.Round(height * box.Width / Math.Max(box.Height, 1e-9)));
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(Color.White);
            return new vdRegionImage { Image = bmp };
        }
    }

    public class vdRegionImage { public Image Image { get; set; } }

    /// <summary>The table figure: rows and columns of cells laid out from the insertion point down.</summary>
    public class vdAlcTable : vdFigure
    {
        readonly vdAlcCell[,] m_Cells;
        public gPoint InsertionPoint { get; set; } = new gPoint();
        public int Rows { get { return m_Cells.GetLength(0); } }
        public int Columns { get { return m_Cells.GetLength(1); } }

        public vdAlcTable(vdDocument doc, int rows, int columns, double cellWidth, double cellHeight)
        {
            SetUnRegisterDocument(doc);
            setDocumentDefaults();
            m_Cells = new vdAlcCell[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    m_Cells[r, c] = new vdAlcCell(this, r, c, cellWidth, cellHeight);
        }

        public vdAlcCell GetCell(int row, int col) { return m_Cells[row, col]; }
        public override Box BoundingBox
        {
            get { return Box.Of(m_Cells.Cast<vdAlcCell>().SelectMany(c => c.BoundingBox.Corners)); }
        }
    }

    public class vdAlcCell : vdFigure
    {
        readonly vdAlcTable m_Table;
        readonly double m_Width, m_Height;
        public CellID CellID { get; private set; }
        public string TextString { get; set; } = string.Empty;
        public vdBlock CustomBlock { get; set; }

        internal vdAlcCell(vdAlcTable table, int row, int col, double width, double height)
        {
            m_Table = table;
            m_Width = width;
            m_Height = height;
            CellID = new CellID { Row = row, Column = col };
            SetUnRegisterDocument(table.Document);
        }

        public override Box BoundingBox
        {
            get
            {
                double left = m_Table.InsertionPoint.x + CellID.Column * m_Width, top = m_Table.InsertionPoint.y - CellID.Row * m_Height;
                return new Box(new gPoint(left, top - m_Height), new gPoint(left + m_Width, top));
            }
        }
    }

    public class CellID
    {
        public int Row { get; set; }
        public int Column { get; set; }
    }
}

namespace exnLib.exnServices
{
    public static class ExnAppServices
    {
        /// <summary>The application's unit tables.</summary>
        public static class Lib
        {
            public static readonly Dictionary<string, string> UnitAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "m", "Meter" }, { "meter", "Meter" }, { "metre", "Meter" }, { "cm", "Centimeter" }, { "centimeter", "Centimeter" },
                { "mm", "Millimeter" }, { "millimeter", "Millimeter" }, { "km", "Kilometer" }, { "kilometer", "Kilometer" }
            };
            public static readonly Dictionary<string, string> BaseToDisplayUnit = new Dictionary<string, string>
            {
                { "Meter", "m" }, { "Centimeter", "cm" }, { "Millimeter", "mm" }, { "Kilometer", "km" }
            };
        }
    }
}

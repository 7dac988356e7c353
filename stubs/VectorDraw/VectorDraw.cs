// Stand-in for VectorDraw (the CAD engine): plain documents of layers, blocks and one layout of
// figures, with the members the measurements module calls. Not a CAD system: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace VectorDraw.Geometry
{
    public class gPoint
    {
        public double x, y, z;
        public gPoint() { }
        public gPoint(double x, double y) : this(x, y, 0) { }
        public gPoint(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public gPoint(gPoint p) : this(p.x, p.y, p.z) { }
        public override bool Equals(object obj)
        {
            var p = obj as gPoint;
            return p != null && p.x == x && p.y == y && p.z == z;
        }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
    }

    public class Box
    {
        public double Left, Bottom, Right, Top;
        public Box() { }
        public Box(gPoint p1, gPoint p2)
        {
            Left = Math.Min(p1.x, p2.x); Right = Math.Max(p1.x, p2.x);
            Bottom = Math.Min(p1.y, p2.y); Top = Math.Max(p1.y, p2.y);
        }
        public double Width { get { return Right - Left; } }
        public double Height { get { return Top - Bottom; } }
        public gPoint UpperLeft { get { return new gPoint(Left, Top); } }
        public gPoint MidPoint { get { return new gPoint((Left + Right) / 2, (Bottom + Top) / 2); } }

        internal static Box Of(IEnumerable<gPoint> pts)
        {
            var l = pts.ToList();
            if (l.Count == 0)
                return new Box();
            return new Box(new gPoint(l.Min(p => p.x), l.Min(p => p.y)), new gPoint(l.Max(p => p.x), l.Max(p => p.y)));
        }
        internal IEnumerable<gPoint> Corners { get { return new[] { new gPoint(Left, Bottom), new gPoint(Right, Top) }; } }
    }
}

namespace VectorDraw.Professional.Constants
{
    public enum VdConstLineWeight { LW_25 = 25, LW_50 = 50 }
    public enum VdConstPlineFlag { PLFLAG_OPEN = 0, PLFLAG_CLOSE = 1 }
}

namespace VectorDraw.Professional.vdPrimaries
{
    public class vdPrimary
    {
        /// <summary>Extended properties, name to value.</summary>
        public Dictionary<string, object> XProperties = new Dictionary<string, object>();
        public virtual vdDocument Document { get; private set; }
        public bool Deleted { get; set; }

        public void SetUnRegisterDocument(vdDocument doc) { Document = doc; }
        public void setDocumentDefaults()
        {
            var fig = this as vdFigure;
            if (fig != null && Document != null)
                fig.Layer = Document.ActiveLayer;
        }
        public void SetXProp(string name, object value) { XProperties[name] = value; }

        internal T CopyTo<T>(vdDocument doc) where T : vdPrimary
        {
            var copy = (T)MemberwiseClone();
            copy.XProperties = new Dictionary<string, object>(XProperties);
            copy.Document = doc;
            return copy;
        }
    }

    public class vdFigure : vdPrimary
    {
        public vdLayer Layer { get; set; }
        public vdColor PenColor { get; set; } = new vdColor(Color.White);
        public VdConstLineWeight LineWeight { get; set; }
        public virtual Box BoundingBox { get { return Box.Of(Points); } }
        protected virtual IEnumerable<gPoint> Points { get { return Enumerable.Empty<gPoint>(); } }

        // The bounding box is computed from the points on each read: nothing to update.
        public void Update() { }
        public void UpdateEx() { Update(); }
        public void Delete() { Deleted = true; }
        /// <summary>No drawing engine here: the figure only clears the render's bitmap.</summary>
        public void Draw(vdRender render) { render.Clear(render.Palette.Background); }

        internal virtual vdFigure CopyTo(vdDocument doc, vdLayer lr)
        {
            var copy = CopyTo<vdFigure>(doc);
            copy.PenColor = new vdColor(PenColor.SystemColor) { ByLayer = PenColor.ByLayer };
            copy.Layer = lr;
            return copy;
        }
    }

    public class vdLayer : vdPrimary
    {
        public string Name { get; set; }
        public vdColor PenColor { get; set; } = new vdColor(Color.White);
        public VdConstLineWeight LineWeight { get; set; }
        public bool Frozen { get; set; }
        public bool On { get; set; } = true;

        public vdEntities GetReferenceObjects()
        {
            var ents = new vdEntities();
            ents.AddRange(Document.ActiveLayOut.Entities.Where(f => f.Layer == this));
            return ents;
        }
    }

    public class vdBlock : vdPrimary
    {
        public string Name { get; set; }
        public vdEntities Entities { get; } = new vdEntities();
    }
}

namespace VectorDraw.Professional.vdObjects
{
    public class vdColor
    {
        public Color SystemColor { get; set; }
        public bool ByLayer { get; set; }
        public vdColor(Color clr) { SystemColor = clr; }
        public void CopyFrom(vdColor clr) { SystemColor = clr.SystemColor; ByLayer = clr.ByLayer; }
    }

    public class vdPalette
    {
        public Color Background { get; set; } = Color.Black;
        public vdPalette AsSystemPalette() { return this; }
    }

    public class grLineType { }
    public class vdLineType
    {
        readonly grLineType m_grLineType = new grLineType();
        public grLineType GetgrLineType() { return m_grLineType; }
    }
    public class vdLineTypes { public vdLineType Solid { get; } = new vdLineType(); }

    public class vdLayout { public vdEntities Entities { get; } = new vdEntities(); }

    public class vdLayers : List<vdLayer>
    {
        public void AddItem(vdLayer lr) { Add(lr); }
    }
    public class vdBlocks : List<vdBlock>
    {
        public vdBlock FindName(string name) { return this.FirstOrDefault(b => b.Name == name); }
    }

    public class vdFreezeEvents
    {
        readonly Stack<bool> m_Stack = new Stack<bool>();
        public void Push(bool freeze) { m_Stack.Push(freeze); }
        public void Pop() { m_Stack.Pop(); }
    }

    /// <summary>
    /// Stands in for the user's picking with the mouse: the points to pick are queued in
    /// PickedPoints by the caller before the command runs.
    /// </summary>
    public class vdCommandAction
    {
        readonly vdDocument m_Doc;
        public Queue<gPoint> PickedPoints { get; } = new Queue<gPoint>();
        internal vdCommandAction(vdDocument doc) { m_Doc = doc; }

        /// <summary>Adds a polyline through the picked points; false when fewer than two were picked.</summary>
        public bool CmdPolyLine(object firstPoint)
        {
            var pl = new vdPolyline();
            while (PickedPoints.Count > 0)
                pl.VertexList.Add(PickedPoints.Dequeue());
            if (pl.VertexList.Count < 2)
                return false;
            pl.SetUnRegisterDocument(m_Doc);
            pl.setDocumentDefaults();
            m_Doc.ActiveLayOut.Entities.Add(pl);
            return true;
        }
    }

    public class vdDocument : vdPrimary
    {
        public vdLayers Layers { get; private set; }
        public vdBlocks Blocks { get; private set; }
        public vdLineTypes LineTypes { get; } = new vdLineTypes();
        public vdPalette Palette { get; } = new vdPalette();
        public vdLayout ActiveLayOut { get; private set; }
        public vdLayer ActiveLayer { get; set; }
        public vdCommandAction CommandAction { get; private set; }
        public vdFreezeEvents FreezeModifyEvents { get; } = new vdFreezeEvents();
        public override vdDocument Document { get { return this; } }

        public vdDocument() { CommandAction = new vdCommandAction(this); EnsureDefaults(); }

        // Nothing is drawn here.
        public void Redraw(bool refresh) { }

        /// <summary>Drops the deleted layers and figures.</summary>
        public void ClearEraseItems()
        {
            Layers.RemoveAll(l => l.Deleted);
            ActiveLayOut.Entities.RemoveAll(f => f.Deleted);
            foreach (var b in Blocks)
                b.Entities.RemoveAll(f => f.Deleted);
        }

        public void ClearAll() { Layers = null; Blocks = null; ActiveLayOut = null; }

        public void EnsureDefaults()
        {
            if (Layers == null)
            {
                Layers = new vdLayers();
                var lr = new vdLayer { Name = "0" };
                lr.SetUnRegisterDocument(this);
                Layers.Add(lr);
                ActiveLayer = lr;
            }
            if (Blocks == null)
                Blocks = new vdBlocks();
            if (ActiveLayOut == null)
                ActiveLayOut = new vdLayout();
        }

        /// <summary>Copies the selected figures, with the blocks they insert, into this document.</summary>
        public void MergeSelection(vdSelection sel)
        {
            foreach (var fig in sel)
                ActiveLayOut.Entities.Add(fig.CopyTo(this, ActiveLayer));
        }

        internal vdBlock CopyBlock(vdBlock blk)
        {
            var copy = Blocks.FindName(blk.Name);
            if (copy == null)
            {
                copy = new vdBlock { Name = blk.Name };
                copy.SetUnRegisterDocument(this);
                foreach (var fig in blk.Entities)
                    copy.Entities.Add(fig.CopyTo(this, ActiveLayer));
                Blocks.Add(copy);
            }
            return copy;
        }
    }
}

namespace VectorDraw.Professional.vdCollections
{
    public class vdEntities : List<vdFigure>
    {
        public vdEntities() { }
        public vdEntities(vdFigure[] figs) : base(figs) { }
        public vdFigure Last { get { return this.LastOrDefault(); } }
        public vdDocument Document { get; private set; }
        public void SetUnRegisterDocument(vdDocument doc) { Document = doc; }

        public Box GetBoundingBox(bool useView, bool ignoreHidden, bool ignoreDeleted = true)
        {
            return Box.Of(this.Where(f => !f.Deleted).SelectMany(f => f.BoundingBox.Corners));
        }
    }

    public class vdSelection : vdEntities
    {
        public string Name { get; set; }
    }
}

namespace VectorDraw.Professional.vdFigures
{
    public class vdHatchProperties { public vdColor FillColor { get; set; } = new vdColor(Color.Empty); }
    public interface IvdHatchFigure { vdHatchProperties HatchProperties { get; } }

    public class vdPolyline : vdFigure, IvdHatchFigure
    {
        public List<gPoint> VertexList { get; private set; } = new List<gPoint>();
        public VdConstPlineFlag Flag { get; set; }
        public vdHatchProperties HatchProperties { get; set; }
        protected override IEnumerable<gPoint> Points { get { return VertexList; } }

        internal override vdFigure CopyTo(vdDocument doc, vdLayer lr)
        {
            var copy = (vdPolyline)base.CopyTo(doc, lr);
            copy.VertexList = VertexList.Select(p => new gPoint(p)).ToList();
            if (HatchProperties != null)
                copy.HatchProperties = new vdHatchProperties { FillColor = new vdColor(HatchProperties.FillColor.SystemColor) };
            return copy;
        }
    }

    public class vdRect : vdFigure
    {
        public gPoint InsertionPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// The rotation argument is dropped in this stub, so the rectangle and its bounding box
        /// stay axis-aligned, unlike VectorDraw, whose vdRect keeps a rotation.
        /// </summary>
        public vdRect(vdDocument doc, gPoint insPoint, double width, double height, double rotation)
        {
            SetUnRegisterDocument(doc);
            setDocumentDefaults();
            InsertionPoint = insPoint; Width = width; Height = height;
        }
        protected override IEnumerable<gPoint> Points
        {
            get { return new[] { InsertionPoint, new gPoint(InsertionPoint.x + Width, InsertionPoint.y + Height) }; }
        }
    }

    public class vdInsert : vdFigure
    {
        public vdBlock Block { get; set; }
        public gPoint InsertionPoint { get; set; } = new gPoint();
        public double Xscale { get; set; } = 1;
        public double Yscale { get; set; } = 1;
        public vdInsert() { }
        /// <summary>
        /// The rotation and zScale arguments are dropped in this stub, so the bounding box comes
        /// from the block's figures scaled on x and y only, unlike VectorDraw, whose vdInsert keeps
        /// a rotation and a z scale.
        /// </summary>
        public vdInsert(vdDocument doc, vdBlock blk, gPoint insPoint, double rotation, double xScale, double yScale, double zScale)
        {
            SetUnRegisterDocument(doc);
            setDocumentDefaults();
            Block = blk; InsertionPoint = insPoint; Xscale = xScale; Yscale = yScale;
        }
        protected override IEnumerable<gPoint> Points
        {
            get
            {
                return Block.Entities.Where(f => !f.Deleted).SelectMany(f => f.BoundingBox.Corners)
                    .Select(p => new gPoint(InsertionPoint.x + p.x * Xscale, InsertionPoint.y + p.y * Yscale));
            }
        }

        internal override vdFigure CopyTo(vdDocument doc, vdLayer lr)
        {
            var copy = (vdInsert)base.CopyTo(doc, lr);
            copy.Block = doc.CopyBlock(Block);
            return copy;
        }
    }
}

namespace VectorDraw.Professional.Components
{
    public class vdDocumentComponent : System.ComponentModel.Component
    {
        public vdDocument Document { get; } = new vdDocument();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Document.ClearAll();
            base.Dispose(disposing);
        }
    }
}

namespace VectorDraw.Professional.Control
{
    public class VectorDrawBaseControl
    {
        public vdDocument ActiveDocument { get; set; }
    }

    /// <summary>The framed drawing control: a plain control holding its active document.</summary>
    public class vdFramedControl : System.Windows.Forms.Control
    {
        public VectorDrawBaseControl BaseControl { get; } = new VectorDrawBaseControl();
    }
}

namespace VectorDraw.Render
{
    public class vdGdiPenStyle
    {
        public grLineType LineType { get; set; }
        public Color color { get; set; }
    }

    /// <summary>A render onto a memory bitmap; it only clears it, no drawing engine is written.</summary>
    public class vdRender
    {
        readonly Stack<vdGdiPenStyle> m_PenStyles = new Stack<vdGdiPenStyle>();
        public Bitmap MemoryBitmap { get; set; }
        public Graphics graphics { get; set; }
        public Point UpperLeft { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double ViewSize { get; set; }
        public gPoint ViewCenter { get; set; }
        public vdPalette Palette { get; set; }
        public bool Started { get; private set; }

        public void Init() { Started = false; }
        public void StartDraw(bool clear) { Started = graphics != null; }
        public void EndDraw() { Started = false; }
        public void Clear(Color clr) { graphics.Clear(clr); }
        public void PushPenstyle(vdGdiPenStyle pen) { m_PenStyles.Push(pen); }
        public void PopPenstyle() { m_PenStyles.Pop(); }
    }

    public static class vdRenderGlobalProperties
    {
        public static vdRender CreateFormsPreviewRender() { return new vdRender(); }
    }
}

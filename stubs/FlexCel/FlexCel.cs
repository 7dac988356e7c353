// Stand-in for FlexCel (TMS Software's Excel writer): only the members the measurements module calls, handing on to ClosedXML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;

namespace FlexCel.Core
{
    /// <summary>
    /// FlexCel's enum also has left, right, fill, justify and other alignments; only these two
    /// exist here.
    /// </summary>
    public enum THFlxAlignment { general, center }

    /// <summary>
    /// FlexCel also has DontMoveAndDontResize, which this stub lacks.
    /// </summary>
    public enum TFlxAnchorType { MoveAndResize, MoveAndDontResize }

    public class TFlxFormat
    {
        // Excel number format such as "0.00"; null or empty means general.
        public string Format { get; set; }
        public THFlxAlignment HAlignment { get; set; }
    }

    public class TFormula
    {
        public TFormula(string text) { Text = text; }

        public string Text { get; private set; }
    }

    public class TClientAnchor
    {
        public TFlxAnchorType AnchorType { get; set; }
    }

    public class TImageProperties
    {
        public TClientAnchor Anchor = new TClientAnchor();
        public string ShapeName;
        public bool LockAspectRatio;
    }

    // The workbook itself; XlsFile only adds the constructor.
    public abstract class ExcelFile
    {
        private XLWorkbook m_Book;
        private readonly List<TFlxFormat> m_Formats = new List<TFlxFormat>();
        private readonly List<IXLPicture> m_Pictures = new List<IXLPicture>();
        private readonly List<bool> m_LockAspect = new List<bool>();

        private IXLWorksheet Sheet { get { return m_Book.Worksheet(1); } }

        public int DefaultFormatId { get { return 0; } }

        // A fresh copy each time, for the caller to change and pass to AddFormat.
        public TFlxFormat GetDefaultFormat { get { return new TFlxFormat(); } }

        public int ObjectCount { get { return m_Pictures.Count; } }

        public void NewFile(int sheetCount)
        {
            m_Book = new XLWorkbook();
            for (int i = 1; i <= sheetCount; i++)
                m_Book.AddWorksheet("Sheet" + i);
            m_Formats.Clear();
            m_Formats.Add(GetDefaultFormat);
            m_Pictures.Clear();
            m_LockAspect.Clear();
        }

        public void Save(string fileName)
        {
            m_Book.SaveAs(fileName);
        }

        public int AddFormat(TFlxFormat fmt)
        {
            m_Formats.Add(new TFlxFormat { Format = fmt.Format, HAlignment = fmt.HAlignment });
            return m_Formats.Count - 1;
        }

        public void SetCellValue(int row, int col, object value)
        {
            IXLCell cell = Sheet.Cell(row, col);
            TFormula formula = value as TFormula;
            if (formula != null)
                cell.FormulaA1 = formula.Text.TrimStart('=');
            else
                cell.Value = XLCellValue.FromObject(value);
        }

        /// <summary>
        /// Only the number format and the horizontal alignment are applied. An empty Format leaves
        /// any number format already on the cell. FlexCel instead gives the cell the whole format
        /// that xf names.
        /// </summary>
        public void SetCellValue(int row, int col, object value, int xf)
        {
            SetCellValue(row, col, value);
            TFlxFormat fmt = m_Formats[xf];
            IXLStyle style = Sheet.Cell(row, col).Style;
            if (!string.IsNullOrEmpty(fmt.Format))
                style.NumberFormat.Format = fmt.Format;
            style.Alignment.Horizontal = fmt.HAlignment == THFlxAlignment.center
                ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.General;
        }

        // width is in 1/256 of a character.
        public void SetColWidth(int col, int width)
        {
            Sheet.Column(col).Width = width / 256.0;
        }

        /// <summary>
        /// The image is always stored as PNG. Each image gets a lock-aspect flag of true, kept in
        /// the same position in m_LockAspect as the picture in m_Pictures.
        /// </summary>
        public void AddImage(int row, int col, Image img)
        {
            var ms = new MemoryStream();
            img.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            IXLPicture pic = Sheet.AddPicture(ms).MoveTo(Sheet.Cell(row, col));
            pic.Placement = XLPicturePlacement.MoveAndSize;  // FlexCel's default anchor
            m_Pictures.Add(pic);
            m_LockAspect.Add(true);
        }

        // objectIndex is 1-based.
        public TImageProperties GetImageProperties(int objectIndex)
        {
            IXLPicture pic = m_Pictures[objectIndex - 1];
            var props = new TImageProperties { ShapeName = pic.Name, LockAspectRatio = m_LockAspect[objectIndex - 1] };
            props.Anchor.AnchorType = pic.Placement == XLPicturePlacement.Move
                ? TFlxAnchorType.MoveAndDontResize : TFlxAnchorType.MoveAndResize;
            return props;
        }

        public void SetImageProperties(int objectIndex, TImageProperties props)
        {
            IXLPicture pic = m_Pictures[objectIndex - 1];
            if (!string.IsNullOrEmpty(props.ShapeName))
            {
                // Excel allows long and repeated shape names but ClosedXML does not: names are cut to
                // 31 characters and repeats numbered "name (2)", ...
                string shape = props.ShapeName.Length > 31 ? props.ShapeName.Substring(0, 31) : props.ShapeName;
                // For example, a 40-character name keeps its first 31 characters. If another
                // picture already has that name, the first 27 characters plus " (2)" are tried,
                // which is 31 characters, then " (3)" and so on. FlexCel keeps the name as given.
                string name = shape;
                for (int k = 2; !name.Equals(pic.Name, StringComparison.OrdinalIgnoreCase) && Sheet.Pictures.Contains(name); k++)
                    name = shape.Substring(0, Math.Min(shape.Length, 27)) + " (" + k + ")";
                pic.Name = name;
            }
            m_LockAspect[objectIndex - 1] = props.LockAspectRatio;
            pic.Placement = props.Anchor.AnchorType == TFlxAnchorType.MoveAndDontResize
                ? XLPicturePlacement.Move : XLPicturePlacement.MoveAndSize;
        }
    }
}

namespace FlexCel.XlsAdapter
{
    public class XlsFile : FlexCel.Core.ExcelFile
    {
        // allowOverwritingFiles is FlexCel's flag; saving here always overwrites.
        public XlsFile(bool allowOverwritingFiles) { }
    }
}

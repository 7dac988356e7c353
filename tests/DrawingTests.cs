/*
 * Exercises the interactive drawing actions on a TestHost sheet. Points are queued before each
 * action, so the pick commands run without a mouse, and dialogs are answered in code through
 * TestHost.Answer, whose returned texts the tests compare. Every measuring test checks both the
 * result and, through AssertRestored, that the control is back as it was. Two more tests cover
 * moving a figure onto a measurement layer and where measurement tables are placed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using cyreLor;
using DevExpress.XtraBars;
using exnLib;
using Host;
using ILStandardLIB;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Xunit;

namespace tests
{
    public class DrawingTests
    {
        /// <summary>
        /// Wraps DocAction's FigToLayer so a test can call it on a figure and layer of its own
        /// choosing.
        /// </summary>
        class FigMover : DocAction
        {
            public FigMover(IProjectDomainExt proj) : base(proj) { }
            public void Move(vdFigure fig, vdLayer lr) { FigToLayer(fig, lr); }
        }

        readonly TestHost h = new TestHost();
        readonly HostDrngControl ctrl;
        readonly PopupMenu menu = new PopupMenu(null);

        /// <summary>The drawing control on the host's sheet, with a context menu of its own.</summary>
        public DrawingTests()
        {
            ctrl = new HostDrngControl(h.Proj, h.Doc);
            // AssertRestored checks that this very menu is back after every action, so the control
            // is given a known one first.
            ctrl.BarManager.SetPopupContextMenu(ctrl.vdFrmdCtrl, menu);
        }

        /// <summary>
        /// Each pair of numbers becomes one queued point, x then y, in the order given. An odd
        /// count throws IndexOutOfRangeException on the last x.
        /// </summary>
        void Pick(params double[] xy)
        {
            for (int i = 0; i < xy.Length; i += 2)
                h.Doc.CommandAction.PickedPoints.Enqueue(new gPoint(xy[i], xy[i + 1]));
        }

        /// <summary>
        /// Splitting on both CR and LF and dropping empty entries gives the same lines for "\r\n"
        /// and "\n" endings.
        /// </summary>
        static string[] Lines(string text) { return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries); }

        /// <summary>
        /// After any action, finished or cancelled, the control must show this menu again and be
        /// out of recording and aux mode. The document must hold no "AreaHatch" XProp, the key
        /// under which exnLib's SetAreaHatch keeps the hatch colour.
        /// </summary>
        void AssertRestored()
        {
            Assert.Same(menu, ctrl.BarManager.GetPopupContextMenu(ctrl.vdFrmdCtrl));
            Assert.False(ctrl.IsRecording);
            Assert.False(ctrl.IsAuxAction);
            Assert.False(h.Doc.XProperties.ContainsKey("AreaHatch"));
        }

        [Fact]
        public void Area_ClosesOutlineShowsInfoThenRemovesItAndRestores()
        {
            // A 4 by 3 rectangle. The expected length 14 is its whole perimeter, 4+3+4+3, closing
            // edge included. The area 12 is what the shoelace sum in exnLib's GetInfo gives:
            // (0+12+12+0)/2.
            Pick(0, 0, 4, 0, 4, 3, 0, 3);
            var shown = TestHost.Answer(DialogResult.OK, () => Assert.True(new MsrmntInfo(ctrl).Execute("AREA")));

            Assert.Equal(new[] { "Vertices: 4", "Length: 14", "Area: 12" }, Lines(Assert.Single(shown)));
            // Exactly one text must have been shown, and the outline must stay in the layout only
            // as a closed polyline marked deleted.
            var pl = (vdPolyline)Assert.Single(h.Doc.ActiveLayOut.Entities);
            Assert.Equal(VdConstPlineFlag.PLFLAG_CLOSE, pl.Flag);
            Assert.True(pl.Deleted);
            AssertRestored();
        }

        [Fact]
        public void Length_AtDrawingsDecimals_NoArea()
        {
            var shown = new List<string>();
            // (3,4) gives √(9+16) = 5 exactly; (1,2) gives √5 ≈ 2.236, which rounds to 2.24 at two
            // decimals.
            foreach (var xy in new[] { new double[] { 0, 0, 3, 4 }, new double[] { 0, 0, 1, 2 } })
            {
                Pick(xy);
                shown.AddRange(TestHost.Answer(DialogResult.OK, () => Assert.True(new MsrmntInfo(ctrl).Execute("LENGTH"))));
            }

            Assert.Equal(new[] { "Vertices: 2", "Length: 5" }, Lines(shown[0]));
            // The expected 2.24 is concatenated as a double, so its decimal separator follows the
            // current culture, as a text built the same way does.
            Assert.Equal(new[] { "Vertices: 2", "Length: " + 2.24 }, Lines(shown[1]));
            AssertRestored();
        }

        [Fact]
        public void CancelledPick_ReturnsFalseAndRestores_RightClickCancelled()
        {
            var info = new MsrmntInfo(ctrl);
            // One queued point is too few to finish either pick, so Execute must return false,
            // show nothing, add no figure and still restore the control. The same instance is
            // reused, so a run after a cancelled one is covered too.
            foreach (var what in new[] { "AREA", "LENGTH" })
            {
                Pick(1, 1);
                Assert.Empty(TestHost.Answer(DialogResult.OK, () => Assert.False(info.Execute(what))));
                Assert.Empty(h.Doc.ActiveLayOut.Entities);
                AssertRestored();
            }

            // cancel starts false, so the left-click check shows that only the right button sets
            // it; both buttons must report the event as handled.
            bool cancel = false;
            Assert.True(info.HandleMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0), ref cancel));
            Assert.False(cancel);
            Assert.True(info.HandleMouseDown(new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0), ref cancel));
            Assert.True(cancel);
        }

        [Fact]
        public void InfoDialog_KeepsItsSizeBetweenOpenings()
        {
            // Deleting Layouts.txt beside the assembly clears any size kept from earlier runs, so
            // the first opening shows the default size.
            File.Delete(Path.Combine(ilStandardLIB.ExecutingAssemblyFolder, "Layouts.txt"));
            var sizes = new List<Size>();
            // A WinForms timer ticks through the UI thread's message loop, which the modal dialog
            // keeps pumping, so the handler runs while Execute waits inside the dialog.
            using (var timer = new Timer { Interval = 200 })
            {
                // As a person would: look at the dialog, resize it, click OK.
                timer.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        sizes.Add(f.Size);
                        // The first dialog is set to 421 by 360 (sizes.Count is 1 by then) and the
                        // second to 422 by 360; only the first resize is checked. AcceptButton
                        // must be a Button, or the cast throws.
                        f.Size = new Size(420 + sizes.Count, 360);
                        ((Button)f.AcceptButton).PerformClick();
                    }
                };
                timer.Start();
                for (int i = 0; i < 2; i++)
                {
                    Pick(0, 0, 3, 4);
                    new MsrmntInfo(ctrl).Execute("LENGTH");
                }
            }

            // The first size must differ from 421 by 360, or the second check would pass without
            // any size being kept.
            Assert.NotEqual(new Size(421, 360), sizes[0]);
            Assert.Equal(new Size(421, 360), sizes[1]);
        }

        [Fact]
        public void FigToLayer_GivesLayerColourByLayerHatchFillAndLineWeight()
        {
            var lr = h.Add("Wall").MSRMNTLayer;
            var plain = new vdPolyline { PenColor = new vdColor(Color.Red), LineWeight = VdConstLineWeight.LW_50 };
            var hatched = new vdPolyline { PenColor = new vdColor(Color.Red), LineWeight = VdConstLineWeight.LW_50, HatchProperties = new vdHatchProperties() };
            // Both figures start red with weight LW_50, so the asserts show they take the layer's
            // values rather than keep their own.
            foreach (var fig in new[] { plain, hatched })
            {
                new FigMover(h.Proj).Move(fig, lr);
                Assert.Same(lr, fig.Layer);
                Assert.True(fig.PenColor.ByLayer);
                Assert.Equal(lr.LineWeight, fig.LineWeight);
            }

            // A figure without hatch gets none added; the hatched one's fill reads red and is
            // marked ByLayer.
            Assert.Null(plain.HatchProperties);
            Assert.Equal(Color.Red, hatched.HatchProperties.FillColor.SystemColor);
            Assert.True(hatched.HatchProperties.FillColor.ByLayer);
        }

        [Fact]
        public void GetInsPointAndCmTodu_TopRightElseUpperLeftPastLayersTables()
        {
            var doc = h.Doc;
            var lr = h.Add("Wall").MSRMNTLayer;
            var tables = new MsrmntsTable(h.Proj);
            // An empty document gives the origin for the top-right placement.
            Assert.Equal(new gPoint(0, 0), tables.GetInsPoint(doc, lr, true));

            // The outline lies on the first layer, not the measurement layer, and spans (0,0) to
            // (100,50). Its top-right corner and its upper-left corner (0,50) are the two expected
            // points.
            var outline = new vdPolyline { Layer = doc.Layers[0] };
            outline.VertexList.AddRange(new[] { new gPoint(0, 0), new gPoint(100, 50) });
            doc.ActiveLayOut.Entities.Add(outline);
            Assert.Equal(new gPoint(100, 50), tables.GetInsPoint(doc, lr, true));
            Assert.Equal(new gPoint(0, 50), tables.GetInsPoint(doc, lr, false));

            // Each table has one row of two 4 by 2 cells, so its box, as vdAlcCell computes it,
            // reaches 8 right of and 2 below its insertion point.
            Action<vdLayer, gPoint> addTable = (layer, at) =>
                doc.ActiveLayOut.Entities.Add(new vdAlcTable(doc, 1, 2, 4, 2) { InsertionPoint = at, Layer = layer });
            // This table spans y 48 to 50. The expected point (5,47.5) lies 0.5 below it and 5
            // right of its left edge, and the other layer's table placed exactly there does not
            // move it.
            addTable(lr, new gPoint(0, 50));
            addTable(doc.Layers[0], new gPoint(5, 47.5));
            Assert.Equal(new gPoint(5, 47.5), tables.GetInsPoint(doc, lr, false));
            // A second table of the layer at (5,47.5) spans y 45.5 to 47.5, and the expected point
            // (10,45) is again 0.5 below it and 5 to the right.
            addTable(lr, new gPoint(5, 47.5));
            Assert.Equal(new gPoint(10, 45), tables.GetInsPoint(doc, lr, false));
            // 250 must give 2500, a factor of ten for this document.
            Assert.Equal(2500, tables.cmTodu(doc, 250));
        }
    }
}

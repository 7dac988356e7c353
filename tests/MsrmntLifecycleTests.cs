using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyreLor;
using exnLib;
using Host;
using ILVSLib;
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
            h.AddSaved("First");
            var calls = new List<MsrmntCallbackType>();
            var m = h.Add("Wall", cb: (msrmnt, mct) => calls.Add(mct));

            Assert.Equal(MsrmntCallbackType.NewMsrmnt, Assert.Single(calls));
            Assert.Equal(2, m.ObjPos);
            Assert.Equal(h.SheetId, m.MSRMNTDRNGGID);
            Assert.Equal(h.Proj.ProjGID, m.MSRMNTProjGID);
            Assert.Equal("Wall", m.MSRMNTLayer.Name);
            Assert.Equal(m.MSRMNTColor, m.MSRMNTLayer.PenColor.SystemColor.ToArgb());
            Assert.Equal(MeasurementSettings.MsrmntSettings.LineWeight, (int)m.MSRMNTLayer.LineWeight);
            Assert.Same(m.MSRMNTLayer, h.Doc.GetLayerOnXProp("MSRMNTGID", m.MSRMNTGID.ToString()));

            Assert.Equal("Msrmnt" + h.Add("").MSRMNTGID, h.Doc.Layers.Last().Name);
            var nonDrawing = h.Add("Count", 0);
            Assert.Null(nonDrawing.MSRMNTLayer);
            Assert.Equal(DataRowState.Added, nonDrawing.MsrmntRowState);
        }

        [Fact]
        public void GetMeasurementByLayer_ClassFromDocumentModeElseStoredType()
        {
            var h2 = new TestHost();
            var m2 = h2.AddSaved("2D");
            var found = h2.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, m2.MSRMNTLayer) as MsrmntBase;
            Assert.IsType<HostMsrmnt>(found);
            Assert.Equal(m2.MSRMNTGID, found.MSRMNTGID);
            Assert.Same(m2.MSRMNTLayer, found.MSRMNTLayer);

            var h3 = new TestHost(DrawingOperationMode.Drawings3d);
            var m3 = h3.AddSaved("3D", 1, MsrmntClassType.MsrmntDD);
            Assert.IsType<HostMsrmntDD>(h3.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, m3.MSRMNTLayer));

            var h = new TestHost(DrawingOperationMode.NotSet);
            var drawing = h.AddSaved("Type 99", 99);
            var dd = h.AddSaved("Type 100", 100);
            Assert.IsType<HostMsrmnt>(h.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, drawing.MSRMNTLayer));
            Assert.IsType<HostMsrmntDD>(h.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, dd.MSRMNTLayer));

            Assert.Throws<InvalidOperationException>(() => h.Proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, h.Doc.Layers[0]));
            Assert.Null(MsrmntBase.LoadMeasurement(h.Proj.OperationId, h.Proj, Guid.NewGuid(), MsrmntClassType.MsrmntDrng, null));
        }
    }
}

// Stand-in for the application's half of the measurements module: the drawing and 3D
// measurements, the recalculation, the undo list and the drawing control that MsrmntInfo runs in.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyreLor;
using DevExpress.XtraBars;
using exnLib;
using exnMediatorLib;
using exnMediatorLib.ParameterClasses;
using HostServices;
using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace Host
{
    /// <summary>A drawing measurement: one row of the measurements table in its dataset.</summary>
    public class HostMsrmnt : MsrmntBase
    {
        public HostMsrmnt(Guid operationId, IProjectDomainExt proj, MsrmntCallbackFunc msrmntCallBack) : base(operationId, proj, msrmntCallBack) { }

        public override MsrmntClassType MsrmntClassType { get { return MsrmntClassType.MsrmntDrng; } }
        public override DataTable TblMsrmnt { get { return MsrmntDataset.Tables[DataItem.Measurements.ToString()]; } }
        public override DataRow MsrmntRow { get { return TblMsrmnt.Rows.Count > 0 ? TblMsrmnt.Rows[0] : null; } }

        protected override void Load(Guid msrmntGID, DataSet ds)
        {
            AssignDataset(ds ?? Proj.Services.LoadData(OperationId, null, new[] { DataItem.Measurements }, null,
                new object[] { new MsrmntsLoadParams { MsrmntId = msrmntGID } }, ObjectUseMode.Edit, null));
            AfterLoad();
        }
    }

    /// <summary>A 3D measurement.</summary>
    public class HostMsrmntDD : HostMsrmnt
    {
        public HostMsrmntDD(Guid operationId, IProjectDomainExt proj, MsrmntCallbackFunc msrmntCallBack) : base(operationId, proj, msrmntCallBack) { }

        public override MsrmntClassType MsrmntClassType { get { return MsrmntClassType.MsrmntDD; } }
    }

    /// <summary>Recalculates by counting each sheet's measurement layers.</summary>
    public class HostCalculation : MsrmntsCalculation
    {
        public HostCalculation(Guid operationId, IProjectDomainExt proj, CalcMsrmntsPrms prms) : base(operationId, proj, prms) { }

        protected override int CalcSheet(Guid sheetId, vdDocument aDoc)
        {
            return aDoc.Layers.Count(exnLibExt.IsMeasurementLayer);
        }
    }

    /// <summary>The undo list: each action keeps the state after its edit.</summary>
    public class HostActionsList : IActionsList
    {
        public List<IAction> Actions { get; } = new List<IAction>();

        public void Add(IAction action, object info)
        {
            action.StoreActionInfo(info, false);
            if (!Actions.Contains(action))
                Actions.Add(action);
        }

        public void DeleteLast() { Actions.RemoveAt(Actions.Count - 1); }

        /// <summary>Undoes the last action and drops it.</summary>
        public void Undo()
        {
            var action = Actions.Last();
            action.Undo(null);
            Actions.Remove(action);
        }
    }

    /// <summary>The drawing control: its framed control with the active document, and its bar items.</summary>
    public class HostDrngControl : IDrngControl
    {
        public IProjectDomainExt Proj { get; private set; }
        public BarManager BarManager { get; } = new BarManager();
        public vdFramedControl vdFrmdCtrl { get; } = new vdFramedControl();
        public bool IsAuxAction { get; private set; }
        public bool IsRecording { get; private set; }

        public HostDrngControl(IProjectDomainExt proj, vdDocument doc)
        {
            Proj = proj;
            vdFrmdCtrl.BaseControl.ActiveDocument = doc;
            foreach (BarMngrItem item in Enum.GetValues(typeof(BarMngrItem)))
                BarManager.Items.Add(new BarItem { Name = item.ToString() });
        }

        public void SetAuxAction(bool isAux) { IsAuxAction = isAux; }
        public void SetActiveLayer(vdLayer lr) { vdFrmdCtrl.BaseControl.ActiveDocument.ActiveLayer = lr; }
        public void SetRecording(bool isRecording) { IsRecording = isRecording; }
    }
}

/*
 * Declares the contracts that tie a measurement to its saving and undo. IMsrmntBase gives read
 * access to a measurement's stored values and layer, plus a Save that takes IMsrmntSaveParams;
 * those parameters carry the document, the save flags, the undo info and the IAction to record.
 * Each IAction points back to the IActionsList that holds it, and that list adds actions with
 * their info and can drop the last one.
 */
using System;
using System.Collections.Generic;
using exnLib;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace cyreLor
{
    /// <summary>
    /// One undoable edit, kept in its parent actions list.
    /// </summary>
    public interface IAction
    {
        IActionsList Actions { get; }
        void StoreActionInfo(object info, bool isSource);
        void Undo(IUndoInfo undoInfo);
    }

    /// <summary>
    /// The undo list that a measurement's save adds its action to.
    /// </summary>
    public interface IActionsList
    {
        void Add(IAction action, object info);
        void DeleteLast();
    }

    /// <summary>
    /// Has no members; IMsrmntSaveParams.MsrmntsExx holds a list of these.
    /// </summary>
    public interface IMsrmntActionSet
    {
    }

    public interface IMsrmntBase
    {
        Guid MSRMNTGID { get; }
        Guid ObjParentGID { get; }
        Guid MSRMNTDRNGGID { get; }
        Guid MSRMNTOwnerGID { get; }
        Guid MSRMNTMCGID { get; }
        string MSRMNTDescr { get; }
        string MSRMNTComments { get; }
        string MSRMNTLabel { get; }
        int ObjPos { get; }
        int MSRMNTColor { get; }
        int MSRMNTType { get; }
        double MSRMNTValue { get; }
        vdLayer MSRMNTLayer { get; }
        void Save(IMsrmntSaveParams msrmntSaveParams);
    }

    public interface IMsrmntSaveParams
    {
        List<IMsrmntActionSet> MsrmntsExx { get; }
        bool SaveMeasurementDoc { get; set; }
        IAction Action { get; set; }
        bool DoSave { get; }
        bool SkipLabelling { get; }
        vdDocument Doc { get; }
        bool NotifyAfterSave { get; }
        Guid FocusToNodeId { get; }
        IUndoInfo UndoInfo { get; }
    }
}

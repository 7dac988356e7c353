// Stand-in for HostServices (the application's data services): the data items, load modes and
// service interfaces the measurements module calls.
using System;
using System.Data;

namespace HostServices
{
    /// <summary>The names are the tables' names in the loaded DataSets.</summary>
    public enum DataItem { SheetMsrmnts, MsrmntParams, MsrmntFormulae, Measurements, MsrmntPropsAndLabels, Drawings, DIMsrmntTree }
    public enum ObjectUseMode { Edit, Exclusive, LockRetainOwnership }

    public class TreesLoadParams { public Guid ParentId { get; set; } }

    public interface IProjectDomain { }

    public interface IDatastore
    {
        DataTable CreateAndLoadDatatable(string tableName, string sql);
    }

    public interface IAppMngmntHostServices
    {
        void ClearObjectsInUse(DataItem[] items, string[] codes);
    }

    public interface IProjectsHostServices
    {
        IDatastore Datastore { get; }
        string GuidToStr(Guid id);
        int GetMaxBranchPos(Guid parentId);
        void StartMsrmntSave(IProjectDomain proj, object msrmnt);
        void EndMeasurementSave(IProjectDomain proj, object msrmnt);
        void AfterMeasurementSave(IProjectDomain proj, object msrmnt, object transaction);
        DataTable LoadSheetsOfDrawing(Guid drawingId, string fields);
    }
}

using exnLib;
using System;
using System.Collections.Generic;
using VectorDraw.Professional.vdObjects;

namespace cyreLor
{
  /// <summary>
  /// Options for saving a measurement. Labelling is skipped and saving is enabled by default.
  /// </summary>
  public class MsrmntSaveParams : IMsrmntSaveParams
  {
    public bool NotifyAfterSave { get; set; }
    public bool SaveMeasurementDoc { get; set; }
    public bool SkipMeasurementValuesCalculation { get; set; }
    /// <summary>
    /// If true, the instypes of type PointIOP will not be generated on save. Use it for partial saving
    /// </summary>
    public bool SkipLabelling { get; set; }
    public bool ClearInstances { get; set; }
    /// <summary>
    /// MsrmntsExx is never null after construction, because it starts as an empty list.
    /// </summary>
    public List<IMsrmntActionSet> MsrmntsExx { get; set; } // measurements that were created and saved in local DB (in the cldMsrmntsRecordSetActs). Not used here
    public bool DoSave { get; set; }
    public IAction Action { get; set; }
    public vdDocument Doc { get; set; }
    /// <summary>
    /// FocusToNodeId and UndoInfo are not set in Init, so they start as Guid.Empty and null.
    /// </summary>
    public Guid FocusToNodeId { get; set; }
    public IUndoInfo UndoInfo { get; set; }

    #region Constructors
    public MsrmntSaveParams()
    {
      Init();
    }
    private void Init()
    {
      NotifyAfterSave = false;
      SaveMeasurementDoc = false;
      SkipMeasurementValuesCalculation = false;
      SkipLabelling = true;
      ClearInstances = false;
      DoSave = true;
      Action = null;
      MsrmntsExx = new List<IMsrmntActionSet>();
      Doc = null;
    }
    #endregion // Constructors    

  }
}

/*
 * Carries the settings for duplicating a measurement as a settable property bag implementing
 * exnLib.IMsrmntDuplicateInfo, with no behaviour of its own.
 */
using System;

using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdCollections;

namespace cyreLor
{
  public class MsrmntDuplicateInfo : exnLib.IMsrmntDuplicateInfo
  {
    /// <summary>
    /// Starts with empty ids, no new layer and position zero; KeepSameLayer and KeepSameId are not
    /// assigned here, so they start as false, the bool default.
    /// </summary>
    public MsrmntDuplicateInfo()
    {
      ParentId            = Guid.Empty;
      AddLayer            = false;
      ObjPos              = 0;
      NewLayer            = null;
      SourceMsrmntId      = Guid.Empty;
    }

    public Guid ParentId                                                  { get; set; }
    public bool AddLayer                                                  { get; set; }
    public int ObjPos                                                     { get; set; }
    public vdLayer NewLayer                                               { get; set; }
    public Guid SourceMsrmntId                                            { get; set; }
    public bool KeepSameLayer                                             { get; set; }
    public bool KeepSameId                                                { get; set; }
  }
}

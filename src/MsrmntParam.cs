/*
 * Plain settable record of a parameter's type, code and numeric value, implementing
 * exnLib.IMsrmntParam.
 */
using System;
using exnLib;

namespace cyreLor
{
  public class MsrmntParam : IMsrmntParam
  {
    #region IMsrmntParam Members
    public int Type { get; set; }
    public string Code { get; set; }
    public double Value { get; set; }
    #endregion
    public MsrmntParam()
    {
    }
  }

}

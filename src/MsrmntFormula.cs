/*
 * Plain settable record of a formula's code, description, expression text and numeric value,
 * implementing exnLib.IMsrmntFormula.
 */
using VectorDraw.Professional.vdObjects;

namespace cyreLor
{
  public class MsrmntFormula : exnLib.IMsrmntFormula
  {
    public string Code { get; set; }
    public string Descr { get; set; }
    public string Formula { get; set; }
    public double Value { get; set; }
    public MsrmntFormula()
    {
    }
  }
}

using System;
using cyreLor;
using exnLib;
using exnMediatorLib;
using Host;

namespace example
{
    /// <summary>
    /// Starts the module in the host stand-in: adds a measurement named from the command line,
    /// saves it, finds it again by its layer and counts the project's measurements.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var proj = new HostProject();
            var sheetId = proj.AddSheet(proj.AddDrawing(2, "m"), "Sheet 1", DrawingOperationMode.Drawings2d, true);
            new MsrmntsBaseIntfc(proj.Mediator, proj);

            var msrmnt = MsrmntBase.AddMeasurement(proj.OperationId, proj, sheetId, sheetId, MsrmntClassType.MsrmntDrng, "Msrmnt", null,
                proj.CurDoc, 1, args.Length > 0 ? args[0] : "Measurement");
            msrmnt.Save(new MsrmntSaveParams { SaveMeasurementDoc = true });
            Console.WriteLine("Added: {0}, position {1}", msrmnt.MSRMNTDescr, msrmnt.ObjPos);

            var found = (IMsrmntBase)proj.MdtrExec(ProjMdtrActions.GetMeasurementByLayer, msrmnt.MSRMNTLayer);
            Console.WriteLine("Found by layer {0}: {1} ({2})", msrmnt.MSRMNTLayer.Name, found.MSRMNTDescr, found.MSRMNTGID);

            var prms = new CalcMsrmntsPrms { CalcMode = MsrmntsCalcMode.mcmAll };
            proj.MdtrExec(ProjMdtrActions.BuildMeasurementsTable, prms);
            Console.WriteLine("Measurements counted: {0}", prms.RecalcCount);
        }
    }
}

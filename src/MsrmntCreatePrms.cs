using System;
using exnLib;

namespace cyreLor
{
    /// <summary>
    /// What the measurement module's creator needs to build a measurement.
    /// </summary>
    public class MsrmntCreatePrms
    {
        public Guid OperationId { get; set; }
        public IProjectDomainExt Proj { get; set; }
        public MsrmntBase.MsrmntCallbackFunc MsrmntCallBack { get; set; }

        public MsrmntCreatePrms(Guid operationId, IProjectDomainExt proj, MsrmntBase.MsrmntCallbackFunc msrmntCallBack)
        {
            OperationId = operationId;
            Proj = proj;
            MsrmntCallBack = msrmntCallBack;
        }
    }
}

// Stand-in for exnMediatorLib (the maker's mediator): a mediator that asks its interfaces in turn,
// and the parameter classes the measurements module reads.
using System;
using System.Collections.Generic;
using exnLib;

namespace exnMediatorLib
{
    public class MediatorBase
    {
        readonly List<MediatorIntfc> m_Intfcs = new List<MediatorIntfc>();

        internal void Add(MediatorIntfc intfc) { m_Intfcs.Add(intfc); }

        /// <summary>The first answer that is not null.</summary>
        public object MdtrExec(ProjMdtrActions actionId, object prms)
        {
            foreach (var intfc in m_Intfcs)
            {
                var res = intfc.IntfcExec(actionId, prms);
                if (res != null)
                    return res;
            }
            return null;
        }
    }

    public abstract class MediatorIntfc
    {
        protected MediatorIntfc(MediatorBase mediatorBase) { mediatorBase.Add(this); }

        public abstract object IntfcExec(ProjMdtrActions actionId, object prms);
    }

    public enum MsrmntsCalcMode { mcmAll, mcmFiguresOnly, mcmDatabaseOnly }

    public class CalcMsrmntsPrms
    {
        public bool IsRecalc { get; set; }
        public MsrmntsCalcMode CalcMode { get; set; }
        public int RecalcCount { get; set; }
        public Guid DrawingId { get; set; }
        public Guid SheetId { get; set; }
    }
}

namespace exnMediatorLib.ParameterClasses
{
    public class HyperlinkPrms
    {
        public Guid Id { get; set; }
        public string Hyperlink { get; set; }
    }

    public class MsrmntsLoadParams { public Guid MsrmntId { get; set; } }
}

/*
 * Holds one Msrmnt and one IAction as a pair; both can be replaced after construction.
 */
using System;

namespace cyreLor
{
    public class MsrmntActionSet : IMsrmntActionSet
    {
        public IMsrmntBase Msrmnt { get; set; }
        public IAction Action { get; set; }

        /// <summary>
        /// Requires a concrete MsrmntBase but stores it as IMsrmntBase.
        /// </summary>
        public MsrmntActionSet(MsrmntBase msrmnt, IAction action)
        {
            Msrmnt = msrmnt;
            Action = action;
        }
    }
}

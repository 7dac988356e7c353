/*
 * Groups the measurements affected by one undoable step in an ordered list, which starts empty.
 */
using System.Collections.Generic;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdObjects;

namespace cyreLor
{
    public class MsrmntsUndoItemNU
    {
        public List<MsrmntBase> Msrmnts { get; set; }

        public MsrmntsUndoItemNU()
        {
            Msrmnts = new List<MsrmntBase>();
        }

        public void Add(MsrmntBase msrmnt)
        {
            Msrmnts.Add(msrmnt);
        }
    }
}

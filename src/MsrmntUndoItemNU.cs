/*
 * Keeps undo snapshots of one measurement. UpdateAfterLoad copies its dataset and, when its type
 * is nonzero and it has a layer, its drawing layer as well. UpdateBeforeSave copies the dataset
 * again just before saving.
 */
using System.Data;
using HostServices;
using ILVSLib;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdObjects;
using exnLib;

namespace cyreLor
{
    public class MsrmntUndoItemNU
    {
        private const string LayerLoaded = "LayerLoaded";
        private const string LayerBeforeSave = "LayerBeforeSave";

        public DataSet MsrmntLoaded { get; set; }
        public DataSet MsrmntBeforeSave { get; set; }

        public vdDocument MsrmntLayerDoc { get; set; }

        public void UpdateAfterLoad(MsrmntBase msrmnt)
        {
            MsrmntLoaded = msrmnt.MsrmntDataset.Copy();
            if(msrmnt.MSRMNTType != 0 && msrmnt.MSRMNTLayer != null)
            {
                // The layer goes into a new document created just for this snapshot, separate from
                // the measurement's own document.
                MsrmntLayerDoc = new VectorDraw.Professional.Components.vdDocumentComponent().Document;
                vdDocumentExt.CopyLayer(MsrmntLayerDoc, msrmnt.MSRMNTLayer, msrmnt.MSRMNTLayer.Name, true);
            }
        }

        public void UpdateBeforeSave(MsrmntBase msrmnt)
        {
            MsrmntBeforeSave = msrmnt.MsrmntDataset.Copy();
        }

        public void Undo()
        {
            if (MsrmntLayerDoc != null)
            {

            }
        }
    }
}

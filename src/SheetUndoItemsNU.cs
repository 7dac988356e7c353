/*
 * Keeps a sheet's undo history: up to fifty measurement groups, plus a separate document holding
 * copies of the sheet's measurement layers as last stored. StoreSheet refills that document from a
 * whole sheet, StoreLayer replaces one measurement's copy, and GetLayerFromDB hands out a copy of
 * a stored layer. Clear empties both and, when given a document, stores it again.
 */
using System;
using System.Collections.Generic;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdObjects;
using exnLib;
using HostServices;
using ILVSLib;
using VectorDraw.Professional.vdPrimaries;

namespace cyreLor
{
    public class SheetUndoItemsNU
    {
        private const int MaxUndoItemsNo = 50;

        private List<MsrmntsUndoItemNU> Items { get; set; }
        private vdDocument m_DocInDB { get; set; }
        public bool HasItems
        {
            get
            {
                return Items.Count > 0;
            }
        }
        vdDocument m_CurrentDoc = null;

        public SheetUndoItemsNU()
        {
            Clear(null);
        }

        public void Clear(vdDocument doc)
        {
            Items = new List<MsrmntsUndoItemNU>();
            m_DocInDB = null;
            if (doc != null) StoreSheet(doc);
        }

        public void StoreSheet(vdDocument doc)
        {
            m_CurrentDoc = doc;
            if (m_DocInDB != null)
            {
                m_DocInDB.ClearAll();
                m_DocInDB.EnsureDefaults();
            }
            else
                m_DocInDB = new vdDocumentComponent().Document;
            // Only layers with a non-empty measurement GID are copied, and any earlier contents
            // were first wiped by ClearAll and EnsureDefaults.
            foreach (vdLayer layer in m_CurrentDoc.Layers)
                if (!string.IsNullOrEmpty(vdLayerExt.MeasurementGID(layer)))
                    vdDocumentExt.CopyLayerAction(m_DocInDB, layer, null);
        }
        public void StoreLayer(vdDocument doc, Guid msrmntId)
        {
            if (doc == null) return;
            if (m_DocInDB == null)
                m_DocInDB = new vdDocumentComponent().Document;

            // Any old copy is deleted and the erased items cleared before the current layer is
            // copied in. If the sheet no longer has that layer, the stored copy is simply removed.
            vdLayer lr = vdDocumentExt.GetLayerOnXProp(m_DocInDB, MsrmntFields.MSRMNTGID.ToString(), msrmntId.ToString());
            if (lr != null)
            {
                lr.Delete();
                m_DocInDB.ClearEraseItems();
            }

            vdLayer layerSource = vdDocumentExt.GetLayerOnXProp(doc, MsrmntFields.MSRMNTGID.ToString(), msrmntId.ToString());
            if (layerSource != null)
                vdDocumentExt.CopyLayerAction(m_DocInDB, layerSource, null);
        }
        public vdLayer GetLayerFromDB(Guid msrmntId)
        {
            if (m_DocInDB != null)
            {
                vdLayer lr = vdDocumentExt.GetLayerOnXProp(m_DocInDB, "MSRMNTGID", msrmntId.ToString());
                if (lr != null)
                {
                    // The stored layer is copied into a new document, so the caller receives a
                    // separate layer rather than the stored one.
                    vdDocument doc = new vdDocumentComponent().Document;
                    return vdDocumentExt.CopyLayerAction(doc, lr, null);
                }
            }
            return null;
        }
        public void Add(MsrmntsUndoItemNU item)
        {
            if (item != null)
            {
                Items.Add(item);
                // Past fifty entries the oldest, at index 0, is dropped, so adding a 51st item
                // keeps the newest fifty.
                if (Items.Count > MaxUndoItemsNo) Items.RemoveAt(0);
            }
        }

        public void Undo()
        {
        }
    }
}

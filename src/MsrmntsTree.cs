/*
 * Provides shared operations over a flat BindingList of tree nodes linked by ParentId, for derived
 * trees to use once Load fills it. These operations prune empty group nodes, rename a node,
 * renumber siblings, swap a node with its neighbour and collect a subtree. Elements must be
 * MsrmntTreeNode instances, or the casts yield null. As a notification client the tree groups by
 * the project's GID, and the base handler accepts every message without acting on it.
 */
using exnLib;
using DevExpress.Data.Extensions;
using HostServices;
using ILStandardLIB;
using ILVSLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace cyreLor
{
    public class MsrmntsTree : IMsrmntsTree, INotificationClient
    {
        protected IProjectDomainExt Proj;

        public virtual Guid NtfctnClientId
        {
            get
            {
                return Guid.Empty;
            }
        }
        public Guid NtfctnGroupId
        {
            get
            {
                return Proj.ProjGID;
            }
        }
        public NotificationClientClass NtfctnClass
        {
            get
            {
                return NotificationClientClass.clsMsrmntsTree;
            }
        }
        protected int IsLoading = 0;

        public MsrmntsTree(IProjectDomainExt proj)
        {
            Proj = proj;
        }

        public virtual void Load(int groupId, bool clearSheets) { }

        /// <summary>
        /// Removes folder and drawing nodes, and sheet nodes too when clearSheets is true, that no
        /// other node names as its parent. Removing inside foreach would break the enumeration, so
        /// each removal restarts the scan. Repeating the scan also drops parents emptied by earlier
        /// removals. Example: when clearSheets is true, a drawing whose only child is an empty
        /// sheet is removed on the second pass.
        /// </summary>
        protected void ClearEmptyEntries<T>(BindingList<T> nodes, bool clearSheets)
        {
            int minNodeType = clearSheets ? MsrmntTreeNodeType.NodeIsMsrmnt : MsrmntTreeNodeType.NodeIsSheet;
            bool removed;
            while (true)
            {
                removed = false;
                foreach (T node in nodes)
                {
                    MsrmntTreeNode msrmntNode = node as MsrmntTreeNode;
                    if (msrmntNode.NodeType >= minNodeType) continue;

                    int ind = nodes.FindIndex(s => (s as MsrmntTreeNode).ParentId == msrmntNode.Id);
                    if (ind >= 0) continue;

                    nodes.Remove(node);
                    removed = true;
                    break;
                }
                if (removed == false) break;
            }
        }

        public void UpdateDescr<T>(BindingList<T> nodes, Guid id, string descr)
        {
            int ind = nodes.FindIndex(s => (s as MsrmntTreeNode).Id == id);
            if (ind >= 0)
                (nodes[ind] as MsrmntTreeNode).Descr = descr;
        }

        /// <summary>
        /// Gives the children of parentId the positions 1..n in their current Pos order. OrderBy
        /// sorts the whole set before yielding, so changing Pos inside the loop does not reorder
        /// it. Example: positions 2, 5 and 9 become 1, 2 and 3.
        /// </summary>
        public void Renumber<T>(BindingList<T> nodes, Guid parentId)
        {
            IEnumerable<T> childNodes = nodes.Where(s => (s as MsrmntTreeNodeBase).ParentId == parentId).OrderBy(x => (x as MsrmntTreeNodeBase).Pos);
            int i = 0;
            foreach (T node in childNodes)
                (node as MsrmntTreeNodeBase).Pos = ++i;
        }

        /// <summary>
        /// Swaps the node with the sibling just above or below it, first in the database rows for
        /// the parent and then in memory. The end checks assume sibling positions run 1..n, as
        /// Renumber leaves them. With four siblings, Pos 4 moving down or Pos 1 moving up returns
        /// early.
        /// </summary>
        public void Move<T>(BindingList<T> nodes, Guid id, bool moveUp)
        {
            IEnumerable<T> sourceTreeNodes = nodes.Where(s => (s as MsrmntTreeNode).Id == id);
            if (sourceTreeNodes == null || sourceTreeNodes.Count() == 0) return;
            MsrmntTreeNode sourceTreeNode = sourceTreeNodes.First() as MsrmntTreeNode;

            if (sourceTreeNode.Pos == 1 & moveUp) return;
            sourceTreeNodes = nodes.Where(s => (s as MsrmntTreeNode).ParentId == sourceTreeNode.ParentId);
            if (sourceTreeNode.Pos == sourceTreeNodes.Count() && !moveUp) return;

            int sourceTreeNodePos = sourceTreeNode.Pos;
            int targetTreeNodePos = moveUp ? (sourceTreeNode.Pos - 1) : (sourceTreeNode.Pos + 1);

            sourceTreeNodes = nodes.Where(s => (s as MsrmntTreeNode).ParentId == sourceTreeNode.ParentId && (s as MsrmntTreeNode).Pos == targetTreeNodePos);
            if (sourceTreeNodes.Count() == 0) return;
            MsrmntTreeNode targetTreeNode = sourceTreeNodes.First() as MsrmntTreeNode;

            DataSet ds = Proj.Services.LoadData(Guid.Empty, null,
                    new HostServices.DataItem[] { HostServices.DataItem.DIMsrmntTree },
                    new string[] { Proj.ProjGID.ToString() },
                    new Object[] { new TreesLoadParams() { ParentId = sourceTreeNode.ParentId } },
                    HostServices.ObjectUseMode.LockRetainOwnership, null);

            // Rows are picked by ObjPos within the parent's loaded table; each of the two
            // positions must have a row, or indexing [0] throws.
            DataRow[] sourceDr = ds.Tables[0].Select(string.Format("ObjPos = {0}", sourceTreeNode.Pos));
            DataRow[] targetDr = ds.Tables[0].Select(string.Format("ObjPos = {0}", targetTreeNodePos));
            sourceDr[0]["ObjPos"] = targetTreeNodePos;
            targetDr[0]["ObjPos"] = sourceTreeNode.Pos;
            Proj.Services.SaveData(Guid.Empty, ds, null, null, null, false, false);

            targetTreeNode.Pos = sourceTreeNode.Pos;
            sourceTreeNode.Pos = targetTreeNodePos;
        }

        /// <summary>
        /// Collects the node with this id and, recursively, all its descendants in depth-first
        /// preorder; an unknown id adds nothing. Pass null to start a new list.
        /// </summary>
        public List<IMsrmntTreeNode> GetNodes<T>(BindingList<T> nodes, Guid id, List<IMsrmntTreeNode> nodesLst)
        {
            if (nodesLst == null)
                nodesLst = new List<IMsrmntTreeNode>();

            IEnumerable<T> childNodes = nodes.Where(s => (s as MsrmntTreeNode).Id == id);
            if (childNodes.Count() > 0)
            {
                IMsrmntTreeNode childMsrmntNode = childNodes.First() as IMsrmntTreeNode;
                nodesLst.Add(childMsrmntNode);
                IEnumerable<T> grandChildNodes = nodes.Where(s => (s as MsrmntTreeNode).ParentId == id);
                foreach (T node in grandChildNodes)
                {
                    childMsrmntNode = node as IMsrmntTreeNode;
                    nodesLst = GetNodes<T>(nodes, childMsrmntNode.Id, nodesLst);
                }
            }
            return nodesLst;
        }

        public virtual bool HandleNotification(INotificationMessage message)
        {
            return true;
        }
    }
}

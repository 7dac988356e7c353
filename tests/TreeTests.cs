/*
 * Tests the measurement tree. MsrmntsIntfc is an interface over the open sheet's loaded tree
 * table: it stores and reads hyperlinks and refreshes on notifications. MsrmntTreeNode takes its
 * fields from a measurement, a datastore row or both. Tree covers renaming, moving, renumbering,
 * subtree selection and pruning. Node builds detached tree nodes with fresh ids for the structure
 * tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using cyreLor;
using exnMediatorLib;
using exnMediatorLib.ParameterClasses;
using HostServices;
using ILVSLib.Notifications;
using Xunit;

namespace tests
{
    public class TreeTests
    {
        /// <summary>The module's interface over the sheet's measurements table, as its callers write it.</summary>
        class MsrmntsIntfc : MsrmntsBaseIntfc
        {
            readonly DataTable m_Dt;
            public int Refreshed;

            public MsrmntsIntfc(TestHost h) : base(h.Proj.Mediator, h.Proj)
            {
                // Loads the DIMsrmntTree data for the fixture's sheet in edit mode and keeps its
                // first table as MsrmntsDt.
                m_Dt = h.Proj.LoadData(h.Proj.OperationId, null, new[] { DataItem.DIMsrmntTree }, null,
                    new object[] { new TreesLoadParams { ParentId = h.SheetId } }, ObjectUseMode.Edit, null).Tables[0];
            }

            protected override DataTable MsrmntsDt { get { return m_Dt; } }
            /// <summary>
            /// Counts refresh requests so that the notification test can check how many codes
            /// trigger one.
            /// </summary>
            protected override void Refresh() { Refreshed++; }
            public string Get(Guid id) { return GetMsrmntHyperlink(id); }
            public void Store(Guid id, string link) { StoreMsrmntHyperlink(new HyperlinkPrms { Id = id, Hyperlink = link }); }
        }

        [Fact]
        public void Hyperlink_IsReadAndStoredInMemoryAndInTheDatastore()
        {
            var h = new TestHost();
            var m = h.AddSaved("A");
            var intfc = new MsrmntsIntfc(h);

            // Stored once here, the link is then checked both in the in-memory table and in a
            // fresh props load from the datastore.
            intfc.Store(m.MSRMNTGID, "http://example.org/a");

            Assert.Equal("http://example.org/a", intfc.Get(m.MSRMNTGID));
            Assert.Equal("http://example.org/a", h.Proj.LoadData(h.Proj.OperationId, null, new[] { DataItem.MsrmntPropsAndLabels }, null,
                new object[] { new MsrmntsLoadParams { MsrmntId = m.MSRMNTGID } }, ObjectUseMode.Edit, null).Tables[0].Rows[0]["MSRMNTHyperlink"]);
            // An unknown id yields an empty string, not null.
            Assert.Equal("", intfc.Get(Guid.NewGuid()));
        }

        [Fact]
        public void HandleNotification_RefreshesOnDataChangedAndRecalculateOnly()
        {
            var intfc = new MsrmntsIntfc(new TestHost());
            // Sends one message for every notification code; only two of them (data changed and
            // recalculate) should call Refresh.
            foreach (ProjectDomainNotificationCode code in Enum.GetValues(typeof(ProjectDomainNotificationCode)))
                intfc.HandleNotification(new ProjectDomainNotificationMessage(code, Guid.Empty));
            Assert.Equal(2, intfc.Refreshed);
        }

        [Fact]
        public void UpdateNode_FromMeasurementAndRow_RaisesOnlyRealChanges()
        {
            var h = new TestHost();
            var m = h.AddSaved("A");
            var node = new MsrmntTreeNode();
            var changed = new List<string>();
            node.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Filled from the measurement alone: id, its sheet as parent, description, position 1
            // and visible 1.
            node.UpdateNode(m, null);
            Assert.Equal(new object[] { m.MSRMNTGID, h.SheetId, "A", 1, 1 }, new object[] { node.Id, node.ParentId, node.Descr, node.Pos, node.Visible });
            Assert.True(node.IsModified);
            Assert.Contains("Descr", changed);

            // After a reset, an identical update must raise no PropertyChanged and leave
            // IsModified false.
            node.IsModified = false;
            changed.Clear();
            node.UpdateNode(m, null);
            Assert.False(node.IsModified);
            Assert.Empty(changed);

            // With a frozen layer and the row's description changed to B, only Descr is raised and
            // Visible becomes 0.
            m.MSRMNTLayer.Frozen = true;
            h.Row(m.MSRMNTGID)["MSRMNTDescr"] = "B";
            node.UpdateNode(m, h.Row(m.MSRMNTGID));
            Assert.Equal(new[] { "Descr" }, changed);
            Assert.Equal(0, node.Visible);
            m.MSRMNTLayer.Frozen = false;
            // With only a row, Visible stays 0 even though the layer has been unfrozen.
            node.UpdateNode(null, h.Row(m.MSRMNTGID));
            Assert.Equal(0, node.Visible);
        }

        class Tree : MsrmntsTree
        {
            public Tree(TestHost h) : base(h.Proj) { }
            public void Clear(BindingList<MsrmntTreeNode> nodes, bool clearSheets) { ClearEmptyEntries(nodes, clearSheets); }
        }

        static MsrmntTreeNode Node(Guid parent, int type, int pos = 1)
        {
            return new MsrmntTreeNode { Id = Guid.NewGuid(), ParentId = parent, NodeType = type, Pos = pos };
        }

        [Fact]
        public void Tree_RenamesRenumbersAndMovesNodes()
        {
            var h = new TestHost();
            // Saved in order, so the stored ObjPos values start as 1, 2, 3.
            var ms = new[] { "A", "B", "C" }.Select(d => h.AddSaved(d)).ToList();
            var nodes = new BindingList<MsrmntTreeNode>();
            foreach (var m in ms)
            {
                var n = new MsrmntTreeNode();
                n.UpdateNode(m, null);
                nodes.Add(n);
            }
            var tree = new Tree(h);

            tree.UpdateDescr(nodes, ms[0].MSRMNTGID, "First");
            Assert.Equal("First", nodes[0].Descr);

            // Moving B up swaps it with A, in both the store and the nodes: 1,2,3 becomes 2,1,3.
            tree.Move(nodes, ms[1].MSRMNTGID, true);
            Assert.Equal(new object[] { 2, 1, 3 }, ms.Select(m => h.Row(m.MSRMNTGID)["ObjPos"]).ToArray());
            Assert.Equal(new[] { 2, 1, 3 }, nodes.Select(n => n.Pos));
            // B is now first and C is last, so these two moves change nothing.
            tree.Move(nodes, ms[1].MSRMNTGID, true);
            tree.Move(nodes, ms[2].MSRMNTGID, false);
            Assert.Equal(new[] { 2, 1, 3 }, nodes.Select(n => n.Pos));
            tree.Move(nodes, ms[1].MSRMNTGID, false);
            Assert.Equal(new object[] { 1, 2, 3 }, ms.Select(m => h.Row(m.MSRMNTGID)["ObjPos"]).ToArray());

            // Gaps 2, 5, 9 are packed to 1, 2, 3 in list order.
            nodes[0].Pos = 2; nodes[1].Pos = 5; nodes[2].Pos = 9;
            tree.Renumber(nodes, h.SheetId);
            Assert.Equal(new[] { 1, 2, 3 }, nodes.Select(n => n.Pos));
        }

        [Fact]
        public void Tree_GetsSubtreesAndPrunesEmptyEntries()
        {
            var tree = new Tree(new TestHost());
            // Folder, drawing, sheet and two measurements form one chain, and an empty folder
            // stands at the root; the list order is deliberately mixed.
            var folder = Node(Guid.Empty, MsrmntTreeNodeType.NodeIsFolder);
            var drawing = Node(folder.Id, MsrmntTreeNodeType.NodeIsDrawing);
            var sheet = Node(drawing.Id, MsrmntTreeNodeType.NodeIsSheet);
            var m1 = Node(sheet.Id, MsrmntTreeNodeType.NodeIsMsrmnt);
            var m2 = Node(sheet.Id, MsrmntTreeNodeType.NodeIsMsrmnt, 2);
            var emptyFolder = Node(Guid.Empty, MsrmntTreeNodeType.NodeIsFolder);
            var nodes = new BindingList<MsrmntTreeNode> { folder, m2, drawing, sheet, m1, emptyFolder };

            // The subtree comes out parent first, and siblings keep their list order: m2 precedes
            // m1 despite its higher Pos.
            Assert.Equal(new[] { folder, drawing, sheet, m2, m1 }, tree.GetNodes(nodes, folder.Id, null));

            // Without clearSheets only the empty folder goes; a sheet left without measurements
            // keeps its chain.
            tree.Clear(nodes, false);
            Assert.DoesNotContain(emptyFolder, nodes);
            nodes.Remove(m1);
            nodes.Remove(m2);
            tree.Clear(nodes, false);
            Assert.Equal(new[] { folder, drawing, sheet }, nodes);
            // With clearSheets the empty sheet is removed, which leaves its drawing and then the
            // folder empty, so all of them go.
            tree.Clear(nodes, true);
            Assert.Empty(nodes);
        }
    }
}

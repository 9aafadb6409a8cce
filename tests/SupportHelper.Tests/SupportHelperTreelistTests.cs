/*
 * Exercises the support tree's check boxes, group lookup and file visibility through a subclass
 * that focuses a node and sends it a Space key. Each test builds SupportGroupItem trees from
 * ReportFileItem entries backed by fresh temporary files and adds them with AddSupportItem. Before
 * reading group states, tests call RefreshParentCanCheck and then RefreshParentCheckedState.
 */
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using Vector.SupportAssistant;
using Xunit;

namespace SupportHelper.Tests
{
    public class SupportHelperTreelistTests
    {
        /// <summary>
        /// The tree as a user works it: Space on the focused node.
        /// </summary>
        private class UserTreelist : SupportHelperTreelist
        {
            /// <summary>
            /// The key and parent field names are assigned before CreateBindingList is called; each
            /// test relies on this constructor alone to prepare the tree.
            /// </summary>
            internal UserTreelist()
            {
                KeyFieldName = "ID";
                ParentFieldName = "ParentID";
                CreateBindingList();
            }

            /// <summary>
            /// KeyEventArgs carries no node, so the node is focused first and the key handler takes
            /// its target from FocusedNode.
            /// </summary>
            internal void PressSpace(TreeListNode node)
            {
                FocusedNode = node;
                OnKeyDown(new KeyEventArgs(Keys.Space));
            }
        }

        /// <summary>
        /// Both leading flags of the ReportFileItem come from the one argument, and the last is
        /// false. The content equals the name, and each file sits in its own new folder, so equal
        /// names never clash.
        /// </summary>
        private static ReportFileItem File(string name, bool canCheck)
        {
            return new ReportFileItem(new FileInfo(TestSupport.NewFile(name, name)), canCheck, canCheck, false);
        }

        [Fact]
        public void UserChecksReachCheckableChildrenMixedGroupsShowIndeterminateAndRefusedNodesStay()
        {
            var group = new SupportGroupItem("Product", "Product", true, true);
            group.SupportChildItem.Add(File("a.txt", true));
            group.SupportChildItem.Add(File("b.txt", true));
            group.SupportChildItem.Add(File("fixed.txt", false));
            using (var tree = new UserTreelist())
            {
                TreeListNode groupNode = tree.AddSupportItem(group, ReportFileCategory.ProductFile, false);
                tree.RefreshParentCanCheck();
                tree.RefreshParentCheckedState();
                // Children keep insertion order, so index 2 is the file built with canCheck false.
                TreeListNode a = groupNode.Nodes[0], b = groupNode.Nodes[1], fixedNode = groupNode.Nodes[2];
                Assert.Equal(CheckState.Checked, groupNode.CheckState);   // the file that cannot be checked does not count

                tree.PressSpace(groupNode);   // checked -> unchecked, down to the checkable children
                Assert.False(a.Checked);
                Assert.False(b.Checked);
                Assert.False(group.SupportChildItem[0].Checked);
                Assert.False(fixedNode.Checked);

                // Rechecking one of the two checkable children is written back to the item, not
                // only the node, and leaves the group Indeterminate.
                tree.PressSpace(a);
                Assert.True(group.SupportChildItem[0].Checked);
                Assert.Equal(CheckState.Indeterminate, groupNode.CheckState);

                // Space on the file that cannot be checked leaves it unchecked.
                tree.PressSpace(fixedNode);
                Assert.False(fixedNode.Checked);

                // b is still unchecked from the group press, and with IsTestBenchMode set Space no
                // longer checks it.
                tree.IsTestBenchMode = true;
                tree.PressSpace(b);
                Assert.False(b.Checked);
            }
        }

        [Fact]
        public void GroupsInsideAGroupThatCannotBeCheckedGetTheirStateFromTheirFiles()
        {
            var inner = new SupportGroupItem("Logs", "Logs", true, true);
            inner.SupportChildItem.Add(File("on.txt", true));
            // This file differs from the one above only in its first flag being false.
            inner.SupportChildItem.Add(new ReportFileItem(new FileInfo(TestSupport.NewFile("off.txt", "off")), false, true, false));
            // The outer group's last flag is false, while the inner group's is true.
            var outer = new SupportGroupItem("Internal", "Internal", true, false);
            outer.SupportChildItem.Add(inner);
            using (var tree = new UserTreelist())
            {
                TreeListNode outerNode = tree.AddSupportItem(outer, ReportFileCategory.InternalFile, false);
                tree.RefreshParentCanCheck();
                tree.RefreshParentCheckedState();
                // The inner group ends Indeterminate because its two files differ; the outer
                // group's flag does not force its state.
                Assert.Equal(CheckState.Indeterminate, outerNode.Nodes[0].CheckState);
            }
        }

        [Fact]
        public void AGroupShownInTheDefaultLanguageIsFoundAgainWhenItIsAddedOnceMore()
        {
            using (var tree = new UserTreelist())
            {
                // Both calls pass the same two names and true as the last argument. The second
                // call finds the existing root instead of adding a second one.
                tree.AddSupportItem(new SupportGroupItem("Produkt", "Product", true, true), ReportFileCategory.ProductFile, true);
                TreeListNode node = tree.AddSupportItem(new SupportGroupItem("Produkt", "Product", true, true), ReportFileCategory.ProductFile, true);

                Assert.Single(tree.Nodes);
                // The presenter shows the second name, "Product", not "Produkt".
                Assert.Equal("Product", ((SupportItemPresenter)tree.GetDataRecordByNode(node)).Name);
            }
        }

        [Fact]
        public void OnlyFilesThatCanBeCheckedOrAreCheckedCanBeShown()
        {
            var group = new SupportGroupItem("Product", "Product", true, true);
            group.SupportChildItem.Add(File("shown.txt", true));
            group.SupportChildItem.Add(File("hidden.txt", false));
            using (var tree = new UserTreelist())
            {
                TreeListNode groupNode = tree.AddSupportItem(group, ReportFileCategory.ProductFile, false);
                // Index 0 is the checkable file and index 1 is the one built with canCheck false.
                var shown = (SupportItemPresenter)tree.GetDataRecordByNode(groupNode.Nodes[0]);
                var hidden = (SupportItemPresenter)tree.GetDataRecordByNode(groupNode.Nodes[1]);

                Assert.True(tree.CanShowSupportFile(shown));
                Assert.False(tree.CanShowSupportFile(hidden));
                // A group row is not a showable file.
                Assert.False(tree.CanShowSupportFile((SupportItemPresenter)tree.GetDataRecordByNode(groupNode)));
            }
        }
    }
}

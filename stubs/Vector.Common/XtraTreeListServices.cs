// Stand-in of the shared utility library (assembly Vector.Common): the services that give a tree
// list the common look and keyboard handling.
using System.Drawing;
using System.Windows.Forms;
using global::DevExpress.XtraTreeList;

namespace Vector.Common.DevExpress
{
    /// <summary>
    /// Gives a tree list the common colors.
    /// </summary>
    public class XtraTreeListGeneralService
    {
        private readonly TreeList mTreeList;

        public XtraTreeListGeneralService(TreeList treeList)
        {
            mTreeList = treeList;
        }

        public void InitAppearance()
        {
            mTreeList.BackColor = SystemColors.Window;
            mTreeList.ForeColor = SystemColors.WindowText;
        }
    }

    /// <summary>
    /// Left collapses the focused group or moves to its parent; Right expands it or moves to its
    /// first child.
    /// </summary>
    public class XtraTreeListKeyboardNavigationService
    {
        private readonly TreeList mTreeList;

        public XtraTreeListKeyboardNavigationService(TreeList treeList)
        {
            mTreeList = treeList;
            mTreeList.KeyDown += OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            var node = mTreeList.FocusedNode;
            if (node == null)
            {
                return;
            }
            if (e.KeyCode == Keys.Left)
            {
                if (node.HasChildren && node.Expanded)
                {
                    node.Expanded = false;
                }
                else if (node.ParentNode != null)
                {
                    mTreeList.FocusedNode = node.ParentNode;
                }
            }
            else if (e.KeyCode == Keys.Right && node.HasChildren)
            {
                if (!node.Expanded)
                {
                    node.Expanded = true;
                }
                else
                {
                    mTreeList.FocusedNode = node.Nodes[0];
                }
            }
        }
    }
}

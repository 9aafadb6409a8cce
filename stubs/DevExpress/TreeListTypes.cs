// Stand-in of the tree-list control library: nodes, columns, hit information and event arguments.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNodes : List<TreeListNode>
    {
    }

    /// <summary>
    /// A node made for one record of the tree's data source.
    /// </summary>
    public class TreeListNode
    {
        private readonly TreeList mTreeList;
        private CheckState mCheckState = CheckState.Unchecked;
        /// <summary>
        /// Nodes start expanded in this stub, while in the library a new node starts collapsed
        /// until it or the whole tree is expanded.
        /// </summary>
        private bool mExpanded = true;

        internal TreeListNode(TreeList treeList, TreeListNode parentNode, object record)
        {
            mTreeList = treeList;
            ParentNode = parentNode;
            Record = record;
            Nodes = new TreeListNodes();
        }

        internal object Record { get; private set; }

        public TreeListNode ParentNode { get; private set; }

        public TreeListNodes Nodes { get; private set; }

        public bool HasChildren
        {
            get { return Nodes.Count > 0; }
        }

        public int Level
        {
            get { return ParentNode == null ? 0 : ParentNode.Level + 1; }
        }

        public CheckState CheckState
        {
            get { return mCheckState; }
            set
            {
                mCheckState = value;
                mTreeList.Invalidate();
            }
        }

        public bool Checked
        {
            get { return mCheckState == CheckState.Checked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        public bool Expanded
        {
            get { return mExpanded; }
            set
            {
                mExpanded = value;
                mTreeList.UpdateRows();
            }
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    /// <summary>
    /// A column showing one property (FieldName) of the records.
    /// </summary>
    public class TreeListColumn
    {
        public TreeListColumn()
        {
            Width = 100;
        }

        public string FieldName { get; set; }

        public string Caption { get; set; }

        public int Width { get; set; }
    }
}

namespace DevExpress.XtraTreeList.ViewInfo
{
    /// <summary>
    /// Tooltip target of one cell: equal for the same node and column.
    /// </summary>
    public class TreeListCellToolTipInfo
    {
        public TreeListCellToolTipInfo(TreeListNode node, TreeListColumn column, object cellInfo)
        {
            Node = node;
            Column = column;
        }

        public TreeListNode Node { get; private set; }

        public TreeListColumn Column { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as TreeListCellToolTipInfo;
            return other != null && other.Node == Node && other.Column == Column;
        }

        public override int GetHashCode()
        {
            return (Node == null ? 0 : Node.GetHashCode()) ^ (Column == null ? 0 : Column.GetHashCode());
        }
    }
}

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// This stub lists only seven hit kinds, while the library's HitInfoType has more (for example
    /// the row indicator and the state and select images), so a point over such an element cannot
    /// be told apart here.
    /// </summary>
    public enum HitInfoType
    {
        None,
        Column,
        Empty,
        RowIndent,
        Button,
        NodeCheckBox,
        Cell
    }

    public class TreeListHitInfo
    {
        public HitInfoType HitInfoType { get; internal set; }

        public TreeListNode Node { get; internal set; }

        public TreeListColumn Column { get; internal set; }
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; private set; }
    }

    /// <summary>
    /// Raised before a user's check: CanCheck = false refuses the change.
    /// </summary>
    public class CheckNodeEventArgs : NodeEventArgs
    {
        public CheckNodeEventArgs(TreeListNode node, CheckState state) : base(node)
        {
            State = state;
            CanCheck = true;
        }

        public CheckState State { get; set; }

        public bool CanCheck { get; set; }
    }

    public class CustomDrawNodeCellEventArgs : NodeEventArgs
    {
        public CustomDrawNodeCellEventArgs(TreeListNode node, TreeListColumn column, AppearanceObject appearance)
            : base(node)
        {
            Column = column;
            Appearance = appearance;
        }

        public TreeListColumn Column { get; private set; }

        public AppearanceObject Appearance { get; private set; }
    }

    public class CustomDrawNodeCheckBoxEventArgs : NodeEventArgs
    {
        public CustomDrawNodeCheckBoxEventArgs(TreeListNode node, ObjectInfoArgs objectArgs) : base(node)
        {
            ObjectArgs = objectArgs;
        }

        public ObjectInfoArgs ObjectArgs { get; private set; }
    }
}

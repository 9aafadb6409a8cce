/*
 * Shows report items as a checkable tree bound to a binding list of presenters, and keeps node
 * check marks, presenter Checked flags and CanCheck flags in step. Callers bind the list with
 * CreateBindingList, add items with AddSupportItem (which recurses into groups), then call
 * RefreshParentCanCheck and RefreshParentCheckedState to derive group states from their leaves. A
 * user's check click is gated by the presenter's IsEnabled for the current TestBench mode, pushed
 * down to checkable descendants, rolled up through every ancestor and announced through
 * CheckedChanged. Read-only properties then collect the focused, selected or checked file leaves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Vector.SupportAssistant;

using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

using Vector.Common.DevExpress;

namespace SupportHelper
{
  //============================================================================
  /// <summary>
  /// Tree list displaying the support data that will be in the support report
  /// </summary>
  //============================================================================
  public class SupportHelperTreelist : TreeList
  {
    #region members

    /// <summary>
    /// Text color used for rows whose presenter is not enabled in the current mode.
    /// </summary>
    private Color                             cDisableForeColor = System.Drawing.SystemColors.GrayText;
    /// <summary>
    /// Passed to every IsEnabled call, so it decides which nodes can be checked and which are drawn
    /// grayed.
    /// </summary>
    private bool                              mIsTestBenchMode  = false;
    private XtraTreeListGeneralService        mTreeListService;
    private XtraTreeListKeyboardNavigationService mKeyboardNavigationService;
    /// <summary>
    /// Data source of the tree once CreateBindingList has run; adding or removing presenters here
    /// is what adds or removes nodes.
    /// </summary>
    private System.ComponentModel.BindingList<SupportItemPresenter>  mSupportItemList
      = new System.ComponentModel.BindingList<SupportItemPresenter>();
    #endregion members

    #region constructor

    //==========================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    //==========================================================================
    public SupportHelperTreelist()
    {
      // Check changes go through two handlers: the first can refuse a click, the second spreads
      // the new state through the tree.
      BeforeCheckNode                += OnBeforeCheckNode;
      AfterCheckNode                 += OnAfterCheckNode;
      CustomDrawNodeCell             += OnCustomDrawNodeCell;
      CustomDrawNodeCheckBox         += OnCustomDrawNodeCheckBox;
      DoubleClick                    += OnDoubleClick;

      // A tooltip controller of its own lets OnGetActiveObjectInfo supply per-cell text;
      // CloseOnClick hides the tip as soon as the user clicks.
      ToolTipController               = new XtraToolTipController();
      ToolTipController.GetActiveObjectInfo += OnGetActiveObjectInfo;
      ToolTipController.CloseOnClick         = DefaultBoolean.True;

      mTreeListService                = new XtraTreeListGeneralService(this);
      mKeyboardNavigationService      = new XtraTreeListKeyboardNavigationService(this);
      mTreeListService.InitAppearance();
    }

    #endregion constructor
		
    #region methods

    //==========================================================================
    /// <summary>
    /// Creates the binding list
    /// </summary>
    //==========================================================================
    internal void CreateBindingList()
    {
      // Call this before adding items, because AddSupportItem relies on finding the node made from
      // each new list entry to give it its initial check mark.
      DataSource = mSupportItemList;
    }


    //==========================================================================
    /// <summary>
    /// Adds the given support item
    /// </summary>
    //==========================================================================
    internal TreeListNode AddSupportItem(ReportTreeItem   supportItem, 
                                         ReportFileCategory    fileCategory,
                                         bool             useDefaultLanguage,
                                         SupportItemPresenter parentPresenter = null)
    {
      // A null item adds nothing and yields a null node, also when it turns up as a child of a
      // group.
      if (supportItem == null)
      {
        return null;
      }

      TreeListNode newNode = null;
        
      // if this supportItem is already in the SupportItemList, the original gets replaced by the new one
      SupportItemPresenter itemPresenter = FindItemPresenterBySupportItem(supportItem,
                                                                          FindNodeByKeyID(parentPresenter));
      // The lookup above searches only the parent's direct children, or the roots when there is no
      // parent, so equal items under different parents stay separate. On a match the old check
      // mark is carried over to the new item before it replaces the presenter's item, so reloading
      // keeps the user's choice.
      if (itemPresenter != null)
      {
        newNode = FindNodeByKeyID(itemPresenter);
        supportItem.Checked = itemPresenter.ReportTreeItem.Checked;
        itemPresenter.ReportTreeItem = supportItem;
      }
      else
      {
        // Groups and plain items use different presenter constructors; only groups take the
        // language flag.
        if (supportItem is SupportGroupItem)
        {
          itemPresenter = new SupportItemPresenter(supportItem as SupportGroupItem,
            useDefaultLanguage, fileCategory, parentPresenter);
        }
        else
        {
          itemPresenter = new SupportItemPresenter(supportItem, fileCategory, parentPresenter);
        }

        // Adding to the bound list creates the node, which is then looked up with the presenter
        // itself as key and given the presenter's check mark; group marks are recomputed later by
        // RefreshParentCheckedState.
        mSupportItemList.Add(itemPresenter);
        newNode = FindNodeByKeyID(itemPresenter);
        if (newNode != null)
        {
          newNode.Checked = itemPresenter.Checked;
        }
      }

      // Children are added after their group's presenter exists, so each is searched for and
      // created under the right parent; this also runs for replaced groups, so new children of an
      // existing group are merged in.
      var fileGroupItem = supportItem as SupportGroupItem;
      if (fileGroupItem != null)
      {
        foreach (var child in fileGroupItem.SupportChildItem)
        {
          AddSupportItem(child, fileCategory, 
                         useDefaultLanguage, itemPresenter);
        }
      }

      // May be null when no node was found for the presenter.
      return newNode;
    }
    

    //==========================================================================
    /// <summary>
    /// Refresh the parent checked states
    /// </summary>
    //==========================================================================
    internal void RefreshParentCheckedState()
    {
      // Visits root nodes only; GetSetCheckState recurses into each subtree and sets group states
      // from their children.
      foreach (TreeListNode node in Nodes)
      {
        GetSetCheckState(node);
      }
    }


    //==========================================================================
    /// <summary>
    /// Refresh the parent can-check state
    /// </summary>
    //==========================================================================
    internal void RefreshParentCanCheck()
    {
      // Post-order pass that can only turn a group's CanCheck off, never back on.
      foreach (TreeListNode node in Nodes)
      {
        GetSetCanCheckState(node);
      }
    }


    //==========================================================================
    /// <summary>
    /// Clear the tree list
    /// </summary>
    //==========================================================================
    internal void Clear()
    {
      // Emptying the data source removes every node; presenters are created anew by the next
      // AddSupportItem calls.
      mSupportItemList.Clear();
    }

    
    //==========================================================================
    /// <summary>
    /// Checks if it is possible to show the support file
    /// </summary>
    //==========================================================================
    internal bool CanShowSupportFile(SupportItemPresenter selectedItem)
    {
      // Groups and items without file info have nothing to open.
      if (selectedItem == null || selectedItem.FileInfo == null)
      {
        return false;
      }

      var selectedNode = FindNodeByKeyID(selectedItem.ID);
      if (selectedNode == null)
      {
        return false;
      }

      // A file may be shown if it can be checked or is already checked; an unchecked file that
      // cannot be checked is refused.
      return selectedItem.CanCheck || selectedNode.Checked;
    }
    #endregion methods

    #region properties

    //==========================================================================
    /// <summary>
    /// The selected support item (if no support item is selected: null)
    /// </summary>
    //==========================================================================
    internal SupportItemPresenter SelectedChildItem
    {
      get
      {
        SupportItemPresenter selectedItem = null;
        var selectedNode = FocusedNode;

        // Only a focused leaf counts; a focused group gives null even when it has file children.
        if (selectedNode != null && !selectedNode.HasChildren)
        {
          selectedItem = GetDataRecordByNode(selectedNode) as SupportItemPresenter;
        }

        return selectedItem;
      }
    }


    //==========================================================================
    /// <summary>
    /// The selected child items (if no child support item is selected: empty list)
    /// </summary>
    //==========================================================================
    internal IList<SupportItemPresenter> SelectedChildItems
    {
      get
      {
        var selectedItems = new List<SupportItemPresenter>();
        // Selected leaves add themselves and selected groups add every file leaf below them;
        // Contains keeps a file once when it is both selected and under a selected group.
        for (var i = 0; i < Selection.Count; i++)
        {
          if (!Selection[i].HasChildren)
          {
            var newItem = GetDataRecordByNode(Selection[i]) as SupportItemPresenter;
            if (newItem != null && newItem.FileInfo != null && !selectedItems.Contains(newItem))
            {
              selectedItems.Add(newItem);
            }
            // Leaves without file info are skipped here, as in AppendFileItemFromNode.
            continue;
          }

          foreach (TreeListNode childNode in Selection[i].Nodes)
          {
            AppendFileItemFromNode(selectedItems, childNode);
          }
        }

        return selectedItems;
      }
    }


    //==========================================================================
    /// <summary>
    /// The checked file items (if no file item is checked: empty list)
    /// </summary>
    //==========================================================================
    internal IList<SupportItemPresenter> CheckedFileItemPresenter
    {
      get
      {
        var checkedItemPresenter = new List<SupportItemPresenter>();

        // A root without a presenter is skipped together with its whole subtree.
        foreach (TreeListNode node in Nodes)
        {
          var item = GetDataRecordByNode(node) as SupportItemPresenter;
          if (item == null)
          {
            continue;
          }

          // Unchecked subtrees are left out, while checked and indeterminate groups are descended,
          // so partly checked groups still contribute their checked files.
          AppendCheckedFileItemFromNode(node, checkedItemPresenter);
        }

        return checkedItemPresenter;
      }
    }


    //==========================================================================
    /// <summary>
    /// The TestBench mode (true if support has been started from a TestBench)
    /// </summary>
    //==========================================================================
    internal bool IsTestBenchMode
    {
      get
      {
        return mIsTestBenchMode;
      }
      set
      {
        // Only stored; it takes effect at the next check click and repaint, and existing check
        // marks are not changed.
        mIsTestBenchMode = value;
      }
    }

    //==========================================================================
    /// <summary>
    /// True if a node with data is clicked
    /// </summary>
    //==========================================================================
    internal bool IsClickedOnDataRow(EventArgs e)
    {
      // Any event args that are not mouse event args give false, as do mouse positions that hit
      // anything other than a cell.
      var isClickedOnDataRow = true;
      var mouseEvent = e as MouseEventArgs;
      if (mouseEvent == null)
      {
        isClickedOnDataRow = false;
      }
      else
      {
        var treeListInfo = CalcHitInfo(mouseEvent.Location);
        if (treeListInfo == null || treeListInfo.HitInfoType != HitInfoType.Cell)
          {
            isClickedOnDataRow = false;
          }
        }

      return isClickedOnDataRow;
    }

    #endregion properties
    #region event

    /// <summary>
    /// CheckedChanged is raised after each user check with null event args; DoubleClicked passes on
    /// the control's DoubleClick args unchanged.
    /// </summary>
    internal event EventHandler CheckedChanged;
    internal event EventHandler DoubleClicked;

    #endregion event

    #region privat methods
    //==========================================================================
    /// <summary>
    /// Returns the support item presenter of the given support item
    /// </summary>
    //==========================================================================
    private SupportItemPresenter FindItemPresenterBySupportItem(ReportTreeItem supportItem,
                                                                TreeListNode parentNode)
    {
      // Search scope is the parent's child nodes, or the roots when no parent node is given.
      var nodes = Nodes;
      if (parentNode != null)
      {
        nodes = parentNode.Nodes;
      }
      foreach (TreeListNode node in nodes)
      {
        var itemPresenter = GetDataRecordByNode(node) as SupportItemPresenter;
        if (itemPresenter == null)
        {
          continue;
        }

        // Matching uses the presenter's Equals with the report item, so that method decides what
        // counts as the same item.
        if (itemPresenter.Equals(supportItem))
        {
          return itemPresenter;
        }
      }

      return null;
    }
    
    //==========================================================================
    /// <summary>
    /// Appends the file items of the given node
    /// </summary>
    //==========================================================================
    private void AppendFileItemFromNode(IList<SupportItemPresenter> itemList,
                                                TreeListNode node)
    {
      // Groups are only descended; only leaves with file info are added, each at most once.
      if (node.HasChildren)
      {
        foreach (TreeListNode childNode in node.Nodes)
        {
          AppendFileItemFromNode(itemList, childNode);
        }
      }
      else
      {
        var fileItem = GetDataRecordByNode(node) as SupportItemPresenter;
        if (fileItem != null && fileItem.FileInfo != null && !itemList.Contains(fileItem))
        {
          itemList.Add(fileItem);
        }
      }
    }



    //==========================================================================
    /// <summary>
    /// Appends the checked file items of the given node
    /// </summary>
    //==========================================================================
    private void AppendCheckedFileItemFromNode(TreeListNode node,
                                               IList<SupportItemPresenter> checkedItemPresenter)
    {
      // An unchecked node excludes its whole subtree, so files below it are never collected
      // whatever their own marks.
      if (node.CheckState == CheckState.Unchecked)
      {
        return;
      }

      if (node.HasChildren)
      {
        foreach (TreeListNode childNode in node.Nodes)
        {
          AppendCheckedFileItemFromNode(childNode, checkedItemPresenter);
        }
      }
      else
      {
        var fileItem = GetDataRecordByNode(node) as SupportItemPresenter;
        if (fileItem != null && fileItem.FileInfo != null)
        {
          // No duplicate test here; each leaf is reached once along its single path from the root.
          checkedItemPresenter.Add(fileItem);
        }
      }
    }


    //==========================================================================
    /// <summary>
    /// Sets the checked state for the given node and its children
    /// </summary>
    //==========================================================================
    private void SetCheckedForChildren(TreeListNode node, bool isChecked)
    {
      // A node that cannot be checked stops the walk, so it and all its descendants keep their
      // current state.
      var itemPresenter = GetDataRecordByNode(node) as SupportItemPresenter;
      if (itemPresenter == null || !itemPresenter.CanCheck)
      {
        return;
      }

      // Node and presenter are set together so the data side matches the visible mark.
      node.Checked = isChecked;
      itemPresenter.Checked = isChecked;
      foreach (TreeListNode childNode in node.Nodes)
      {
        SetCheckedForChildren(childNode, isChecked);
      }
    }
    

    //==========================================================================
    /// <summary>
    /// Sets the checked state for the parent of the given node
    /// </summary>
    //==========================================================================
    private void SetCheckedStateForParent(TreeListNode node)
    {
      // Example: children Checked and Unchecked give Indeterminate; any Indeterminate child gives
      // Indeterminate; all Checked gives Checked; all Unchecked, or no children, gives Unchecked.
      var oneChildChecked   = false;
      var oneChildNotChecked= false;
      var oneChildIndeterm  = false;

      foreach (TreeListNode childNode in node.Nodes)
      {
        if (childNode.CheckState == CheckState.Checked)
        {
          oneChildChecked = true;
          continue;
        }
        if (childNode.CheckState == CheckState.Unchecked)
        {
          oneChildNotChecked = true;
          continue;
        }
        oneChildIndeterm = true;
      }

      var itemPresenter = GetDataRecordByNode(node) as SupportItemPresenter;
      // A group that cannot be checked keeps its state, but the walk still goes on to its
      // ancestors.
      if (itemPresenter != null && itemPresenter.CanCheck)
      {
        if (oneChildIndeterm || (oneChildChecked && oneChildNotChecked))
        {
          node.CheckState = CheckState.Indeterminate;
          // A partly checked group counts as checked on the data side.
          itemPresenter.Checked = true;
        }
        else if (oneChildChecked)
        {
          node.CheckState = CheckState.Checked;
          itemPresenter.Checked = true;
        }
        else
        {
          node.CheckState = CheckState.Unchecked;
          itemPresenter.Checked = false;
        }
      }

      // Recurses up to the root, recomputing each ancestor from its already updated children.
      if (node.ParentNode != null)
      {
        SetCheckedStateForParent(node.ParentNode);
      }
    }


    //==========================================================================
    /// <summary>
    /// GetSets the CheckState for a Node, based on the states of its childNode
    /// </summary>
    //==========================================================================
    private CheckState GetSetCheckState(TreeListNode node)
    {
      // Leaves return their own state unchanged; groups take theirs from their recursively
      // evaluated children.
      if (node.HasChildren)
      {
        var oneChildChecked   = false;
        var oneChildNotChecked= false;
        var oneChildIndeterm  = false;

        foreach (TreeListNode childNode in node.Nodes)
        {
          var itemPresenter = GetDataRecordByNode(childNode) as SupportItemPresenter;
          if (itemPresenter.CanCheck)
          {
            var state = GetSetCheckState(childNode);
            if (state == CheckState.Checked)
            {
              oneChildChecked   = true;
            }
            else if (state == CheckState.Unchecked)
            {
              oneChildNotChecked= true;
            }
            else
            {
              oneChildIndeterm  = true;
            }
          }
        }
        if (node.Nodes.Count == 0)
        {
          node.CheckState = CheckState.Unchecked;
        }
        else if(!oneChildChecked && !oneChildNotChecked && !oneChildIndeterm)
        {
          // When no child was evaluated, the group copies its first child's current state.
          node.CheckState = node.Nodes[0].CheckState;
        }
        else if (oneChildIndeterm || (oneChildChecked && oneChildNotChecked))
        {
          // Same rule as SetCheckedStateForParent, but only node states are set here; presenter
          // Checked flags are left as they are.
          node.CheckState = CheckState.Indeterminate;
        }
        else if (oneChildChecked)
        {
          node.CheckState = CheckState.Checked;
        }
        else
        {
          node.CheckState = CheckState.Unchecked;
        }
      }

      return node.CheckState;
    }



    //==========================================================================
    /// <summary>
    /// GetSets the CanCheckState for a Node, based on the states of its childNode
    /// </summary>
    //==========================================================================
    private bool GetSetCanCheckState(TreeListNode node)
    {
      // Null nodes and nodes without a presenter report true, so they never make a parent
      // non-checkable.
      if (node == null)
      {
        return true;
      }

      var itemPresenter = GetDataRecordByNode(node) as SupportItemPresenter;
      if (itemPresenter == null)
      {
        return true;
      }

      if (node.HasChildren)
      {
        var oneChildCanCheck = false;
        foreach (TreeListNode childNode in node.Nodes)
        {
          // Every child is visited even after a checkable one is found, so each subtree gets
          // updated; the result is a logical OR.
          var childCanCheck = GetSetCanCheckState(childNode);
          oneChildCanCheck = oneChildCanCheck || childCanCheck;
        }
        if (node.Nodes.Count == 0)
        {
          oneChildCanCheck = true;
        }
        // Example: a group whose two children both return false becomes non-checkable; one true
        // child leaves the group's flag as it was.
        if (!oneChildCanCheck)
        {
          itemPresenter.CanCheck = false;
        }
      }

      return itemPresenter.CanCheck;
    }


    //==========================================================================
    /// <summary>
    /// Allows checking only for enabled items
    /// </summary>
    //==========================================================================
    private void OnBeforeCheckNode(object sender, CheckNodeEventArgs e)
    {
      var itemPresenter = GetDataRecordByNode(e.Node) as SupportItemPresenter;
      if (itemPresenter != null)
      {
        // The same IsEnabled test drives the gray text and the disabled checkbox, so what looks
        // disabled is exactly what cannot be checked.
        e.CanCheck = itemPresenter.IsEnabled(mIsTestBenchMode);
      }
    }


    //==========================================================================
    /// <summary>
    /// Sets the Check statewith the new value
    /// </summary>
    //==========================================================================
    private void OnAfterCheckNode(object sender, NodeEventArgs e)
    {
      // A click that leaves a group Indeterminate is turned into Checked, so clicking a partly
      // checked group checks it fully.
      if (e.Node.CheckState == CheckState.Indeterminate)
      {
        e.Node.CheckState = CheckState.Checked;
      }

      // The new state is pushed down before the ancestors are recomputed, because
      // SetCheckedStateForParent reads only the states of direct children.
      if (e.Node.HasChildren)
      {
        var isChecked = e.Node.Checked;
        foreach (TreeListNode childNode in e.Node.Nodes)
        {
          SetCheckedForChildren(childNode, isChecked);
        }
      }

      if (e.Node.ParentNode != null)
      {
        SetCheckedStateForParent(e.Node.ParentNode);
      }

      var itemPresenter = GetDataRecordByNode(e.Node) as SupportItemPresenter;
      if (itemPresenter != null)
      {
        // Synced after the ancestor walk, which never touches this node itself.
        itemPresenter.Checked = e.Node.Checked;
      }

      // Raised once per user check, after the whole tree has been updated.
      if (CheckedChanged != null)
      {
        CheckedChanged(this, null);
      }
    }


    //==========================================================================
    /// <summary>
    /// Changes the color for the RowCell text to gray, when the item is not enabled
    /// </summary>
    //==========================================================================
    private void OnCustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
    {
      var itemPresenter = GetDataRecordByNode(e.Node) as SupportItemPresenter;
      if (itemPresenter != null && !itemPresenter.IsEnabled(mIsTestBenchMode))
      {
        // Only the appearance for this draw call changes; enabled rows keep the default color.
        e.Appearance.ForeColor      = cDisableForeColor;
      }
    }


    //==========================================================================
    /// <summary>
    /// Draws the RowCell checkbox disabled, when the item is not enabled
    /// </summary>
    //==========================================================================
    private void OnCustomDrawNodeCheckBox(object sender, CustomDrawNodeCheckBoxEventArgs e)
    {
      var itemPresenter = GetDataRecordByNode(e.Node) as SupportItemPresenter;
      if (itemPresenter != null && !itemPresenter.IsEnabled(mIsTestBenchMode))
      {
        e.ObjectArgs.State      = ObjectState.Disabled;
      }
    }


    //==========================================================================
    /// <summary>
    /// Shows the file path or a hint as tooltip for a cell
    /// </summary>
    //==========================================================================
    private void OnGetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
    {
      if (e.SelectedControl is TreeList)
      {
        var treeList = (TreeList)e.SelectedControl;
        var hitInfo      = treeList.CalcHitInfo(e.ControlMousePosition);

        // Only cells get a tooltip; the info object built from node and column makes the
        // controller treat each cell as a separate target.
        if (hitInfo != null && hitInfo.HitInfoType == HitInfoType.Cell)
        {
          object info = new TreeListCellToolTipInfo(hitInfo.Node, hitInfo.Column, null);
          var    text = "";

          var supportItemPresenter = GetDataRecordByNode(hitInfo.Node) as SupportItemPresenter;
          if (supportItemPresenter != null)
          {
            // An item that cannot be checked and is unchecked shows the not-included hint instead
            // of its path; rows without file info get empty text.
            if (!supportItemPresenter.CanCheck && !hitInfo.Node.Checked)
            {
              text = Resources.GlobalStringResources.FileNotIncludedInReport;
            }
            else if (supportItemPresenter.FileInfo != null)
            {
              text = supportItemPresenter.FileInfo.FullName;
            }
          }

          e.Info = new ToolTipControlInfo(info, text);
        }
      }
    }
    

    //==========================================================================
    /// <summary>
    /// Raises the event Doubleclicked
    /// </summary>
    //==========================================================================
    private void OnDoubleClick(object sender, EventArgs e)
    {
      // Forwarded only when a handler is attached.
      if (DoubleClicked != null)
      {
        DoubleClicked(this, e);
      }
    }
    #endregion private methods
  }
}

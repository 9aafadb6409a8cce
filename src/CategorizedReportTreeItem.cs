/*
 * Pairs a report item with its file category and a parent id, and holds plain file items in their
 * extended form.
 */
namespace SupportHelper
{
  using Vector.SupportAssistant;

  //============================================================================
  /// <summary>
  /// Support category of a support item
  /// </summary>
  /// <remarks>Internal used</remarks>
  //============================================================================
  internal class CategorizedReportTreeItem
  {
    #region members
    private ReportTreeItem mReportTreeItem;
    private ReportFileCategory  mCategory;
    /// <summary>
    /// The constructor always overwrites this default.
    /// </summary>
    private int           mParentId     = -1;

    #endregion members

    #region constructor

    //==========================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    //==========================================================================
    internal CategorizedReportTreeItem(ReportTreeItem item, ReportFileCategory category, int parentId)
    {
      // Plain file items are wrapped in a ReportExtFileItem with an empty original path, so every
      // file item held here has OriginalPath and UniquePath; groups and items that are already
      // extended are kept as given.
      if (item is ReportFileItem && !(item is ReportExtFileItem))
      {
        item = new ReportExtFileItem("", item as ReportFileItem);
      }
      mReportTreeItem   = item;
      mCategory         = category;
      // Stored as given, with no check of the value.
      mParentId         = parentId;
    }

    #endregion constructor

    #region properties

    //==========================================================================
    /// <summary>
    /// The Category
    /// </summary>
    //==========================================================================
    internal ReportFileCategory Category
    {
      get
      {
        return mCategory;
      }
    }

    //==========================================================================
    /// <summary>
    /// The ParentId
    /// </summary>
    //==========================================================================
    internal int ParentId
    {
      get
      {
        return mParentId;
      }
    }


    //==========================================================================
    /// <summary>
    /// The ReportTreeItem
    /// </summary>
    //==========================================================================
    internal ReportTreeItem ReportTreeItem
    {
      get
      {
        return mReportTreeItem;
      }
    }

    #endregion properties
  }
}

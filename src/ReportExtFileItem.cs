/*
 * Extends a report file item with an original path and a unique path, built from an existing
 * item's file info, check flags and zip-path flag.
 */
using Vector.SupportAssistant;

namespace SupportHelper
{
  //============================================================================
  /// <summary>
  /// Extension of FileItem
  /// </summary>
  //============================================================================
  internal class ReportExtFileItem : ReportFileItem
  {
    #region constructor

    //==========================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    //==========================================================================
    internal ReportExtFileItem(string originalPath, ReportFileItem fileItem)
     :   base(fileItem.FileInfo, fileItem.Checked, fileItem.CanCheck, fileItem.ConsiderPathInZip)
    {
      // UniquePath always starts empty; OriginalPath may be empty as well, as when
      // CategorizedReportTreeItem wraps a plain item.
      OriginalPath = originalPath;
      UniquePath   = "";
    }

    #endregion constructor
    #region properties

    //==========================================================================
    /// <summary>
    /// The OriginalPath
    /// </summary>
    //==========================================================================
    internal string OriginalPath
    {
      get;
      set;
    }


    //==========================================================================
    /// <summary>
    /// The UniquePath
    /// </summary>
    //==========================================================================
    internal string UniquePath
    {
      get;
      set;
    }

    #endregion properties
  }
}

/*
 * Adapts a report tree item, file or group node, into a row for display: name, checkbox state,
 * size and modification date. The check state is not stored here but passed through to the wrapped
 * ReportTreeItem, and file-only values come from the item when it is a ReportFileItem. Each
 * presenter keeps its parent presenter, so the rows form the same tree as the items.
 */
using System;
using System.IO;
using Vector.SupportAssistant;

namespace SupportHelper
{
    /// <summary>
    /// Class to present the support files to the customer
    /// </summary>
    public class SupportItemPresenter
    {       
        // ctor for data files 
        public SupportItemPresenter(ReportTreeItem supportItem, ReportFileCategory fileCategory, SupportItemPresenter parent = null)
        {
            this.ParentID = parent;
            Name = supportItem.Name;
            CanCheck = supportItem.CanCheck;
            Checked = supportItem.Checked;
            ReportTreeItem = supportItem;
            this.FileCategory = fileCategory;
            // Only file items with file information get size and date; group nodes leave both
            // null.
            if (ReportFileItem != null && FileInfo != null)
            {
                if (FileInfo.Exists)
                {
                    long length = FileInfo.Length;
                    // Size in KB rounded up: 1500 bytes give 1, plus 1 for the remainder of 476,
                    // so 2 KB; 0 bytes give 0 KB.
                    long size = length / 1024; //KB as default
                    
                    if (length % 1024 > 0)
                        size++;

                    FileSize = size.ToString() + Resources.GlobalStringResources.KiloByte;
                    ModificationDate = FileInfo.LastWriteTime.ToString();
                }
                else
                {
                    // A listed file that no longer exists cannot be selected, and setting Checked
                    // here also clears the flag on the wrapped item.
                    CanCheck = false;
                    Checked = false;
                }
            }

        }

        // ctor for structure elements (group nodes)
        public SupportItemPresenter(SupportGroupItem supportItem, bool useDefaultLanguage, ReportFileCategory fileCategory, SupportItemPresenter parent = null)
            : this(supportItem, fileCategory,parent)
        {
            // Group nodes may show their default-language name instead of the localized one.
            Name = useDefaultLanguage ? supportItem.NameInDefaultLanguage : supportItem.Name;
        }

        // equals only uses the ReportTreeItem as base for comparison
        public bool Equals(ReportTreeItem supportItem)
        {
            bool equal = false;

            if (supportItem != null)
            {
                // A presenter is a file item exactly when FileInfo is set; file items compare by
                // full path and group nodes by the wrapped item's name, and mixing the two kinds
                // returns false.
                if (FileInfo != null)  // check if file item! This if important - SupportGroup or File
                {
                    ReportFileItem item = supportItem as ReportFileItem;
                    if (item != null && item.FileInfo != null)
                        equal = item.FileInfo.FullName.Equals(FileInfo.FullName);
                    
                }
                else // so we have a group node
                {
                    SupportGroupItem item = supportItem as SupportGroupItem;
                    if (item != null)
                        equal = item.Name.Equals(ReportTreeItem.Name);
                }
            }

            return equal;
        }
        
        // attributes
        public SupportItemPresenter ID { get { return this; } }
        public SupportItemPresenter ParentID { get; private set; }
        public bool CanCheck { get; set; }
        public bool Checked 
        {
            get
            { 
                // Without a wrapped item the row reads as unchecked and setting it has no effect.
                return (ReportTreeItem == null ? false : ReportTreeItem.Checked);
            }
            set
            {
                if (ReportTreeItem != null)
                    ReportTreeItem.Checked = value;
            }
        }
        public string Name { get; private set; }
        public string ModificationDate { get; private set; }
        public string FileSize { get; private set; }
        public FileInfo FileInfo { get { return ReportFileItem == null ? null : ReportFileItem.FileInfo; } }
        public ReportFileCategory FileCategory { get; private set; }
        public bool ConsiderPathInZip { get { return ReportFileItem == null ? false : ReportFileItem.ConsiderPathInZip; } }
        public ReportFileItem  ReportFileItem { get { return ReportTreeItem as ReportFileItem; } }
        public ReportTreeItem ReportTreeItem { get; set; }

        // methods
        public bool IsEnabled(bool isTestBenchMode)
        { 
            // In test bench mode only customer files are enabled; e.g. a checkable file of another
            // category is disabled there but enabled otherwise.
            return ( CanCheck && (!isTestBenchMode || FileCategory == ReportFileCategory.CustomerFile) );
        }
    }
}

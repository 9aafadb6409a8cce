// Stand-in of the provider contract (assembly Vector.SupportProvider): the items of the report tree.
using System.Collections.Generic;
using System.IO;

namespace Vector.SupportAssistant
{
    /// <summary>
    /// An entry of the report tree: a file or a group.
    /// </summary>
    public abstract class ReportTreeItem
    {
        protected ReportTreeItem(bool isChecked, bool canCheck)
        {
            Checked = isChecked;
            CanCheck = canCheck;
        }

        public abstract string Name { get; }

        public bool Checked { get; set; }

        public bool CanCheck { get; set; }
    }

    /// <summary>
    /// A file of the report.
    /// </summary>
    public class ReportFileItem : ReportTreeItem
    {
        public ReportFileItem(FileInfo fileInfo, bool isChecked, bool canCheck, bool considerPathInZip)
            : base(isChecked, canCheck)
        {
            FileInfo = fileInfo;
            ConsiderPathInZip = considerPathInZip;
        }

        public override string Name
        {
            get { return FileInfo == null ? "" : FileInfo.Name; }
        }

        public FileInfo FileInfo { get; private set; }

        public bool ConsiderPathInZip { get; private set; }
    }

    /// <summary>
    /// A group of report items with a name in the GUI language and in the default language.
    /// </summary>
    public class SupportGroupItem : ReportTreeItem
    {
        private readonly string mName;

        public SupportGroupItem(string name, string nameInDefaultLanguage, bool isChecked, bool canCheck)
            : base(isChecked, canCheck)
        {
            mName = name;
            NameInDefaultLanguage = nameInDefaultLanguage;
            SupportChildItem = new List<ReportTreeItem>();
        }

        public override string Name
        {
            get { return mName; }
        }

        public string NameInDefaultLanguage { get; private set; }

        public IList<ReportTreeItem> SupportChildItem { get; private set; }
    }
}

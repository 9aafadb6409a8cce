// Stand-in of a product's support provider plug-in. What it reports comes from its settings file
// beside the dll and from the files it finds; the 2.0 class creates reports, the 1.1 class also
// opens legacy reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Vector.SupportAssistant;

namespace StandIn.SupportProvider
{
    /// <summary>
    /// What both contract versions share: settings, the product group and the late product file.
    /// </summary>
    public abstract class StandInSupportProviderBase : IDisposable
    {
        protected readonly object mLock = new object();
        protected readonly List<ReportFileItem> mProductFiles = new List<ReportFileItem>();
        protected readonly List<ReportFileItem> mInternalFiles = new List<ReportFileItem>();
        private readonly Dictionary<string, Dictionary<string, string>> mSettings;
        private readonly string mFolder;

        protected StandInSupportProviderBase()
        {
            string settingsFile = Path.ChangeExtension(GetType().Assembly.Location, ".ini");
            mFolder = Path.GetDirectoryName(settingsFile);
            mSettings = ReadSettings(settingsFile);
        }

        public event EventHandler SupportTreeItemsAdded;

        public int CountryCode
        {
            get { return int.Parse(Setting("Product", "CountryCode", "1")); }
        }

        public string ProductInfo
        {
            get { return Setting("Product", "Info", "-"); }
        }

        public string ProductDetails
        {
            get { return Setting("Product", "Details", "-"); }
        }

        public string ProductShortName
        {
            get { return Setting("Product", "ShortName", "-"); }
        }

        /// <summary>
        /// A new group named after the product, with a new item for each product file, at every
        /// call: the caller may change what it gets while the late file is added.
        /// </summary>
        public IList<ReportTreeItem> SupportTreeItems
        {
            get
            {
                var group = new SupportGroupItem(ProductShortName, ProductShortName, true, true);
                lock (mLock)
                {
                    foreach (ReportFileItem file in mProductFiles)
                    {
                        group.SupportChildItem.Add(new ReportFileItem(file.FileInfo, true, true, file.ConsiderPathInZip));
                    }
                }
                return new List<ReportTreeItem> { group };
            }
        }

        public IList<ReportTreeItem> InternalSupportTreeItems
        {
            get
            {
                var items = new List<ReportTreeItem>();
                lock (mLock)
                {
                    foreach (ReportFileItem file in mInternalFiles)
                    {
                        items.Add(new ReportFileItem(file.FileInfo, true, false, false));
                    }
                }
                return items;
            }
        }

        public bool GetSpecificSubsidiaries(ref IDictionary<string, string> subsidiaries, ref string defaultSubsidiary)
        {
            Dictionary<string, string> section;
            if (!mSettings.TryGetValue("Subsidiaries", out section) || section.Count == 0)
            {
                return false;
            }
            subsidiaries = new Dictionary<string, string>(section);
            defaultSubsidiary = Setting("Product", "DefaultSubsidiary", "");
            return true;
        }

        public bool PreShowSupportForm(string[] args, SupportReason reason, DateTime supportTime)
        {
            return true;
        }

        /// <summary>
        /// Writes the product log into the report folder and offers it with every file of the
        /// configured product folder; the settings file is the internal item. SupportTreeItemsAdded
        /// announces one more product file, which is written a moment later.
        /// </summary>
        public bool CreateSupportReport(string supportDir, SupportReason reason, DateTime supportTime)
        {
            string log = Path.Combine(supportDir, "ProductLog.txt");
            File.WriteAllText(log, "Support reason: " + reason + Environment.NewLine +
                "Support time: " + supportTime.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
            lock (mLock)
            {
                mProductFiles.Clear();
                mProductFiles.Add(new ReportFileItem(new FileInfo(log), true, true, false));
                string productFolder = Path.Combine(mFolder, Setting("Product", "ProductFolder", ""));
                if (Directory.Exists(productFolder))
                {
                    foreach (string file in Directory.GetFiles(productFolder, "*", SearchOption.AllDirectories))
                    {
                        mProductFiles.Add(new ReportFileItem(new FileInfo(file), true, true, true));
                    }
                }
                mInternalFiles.Clear();
                mInternalFiles.Add(new ReportFileItem(new FileInfo(Path.ChangeExtension(GetType().Assembly.Location, ".ini")), true, false, false));
            }

            // The program reads the items again five seconds after SupportTreeItemsAdded, and silent
            // mode waits only for an event raised while the report is being created: the event is
            // raised at once from a thread of its own, and the late file follows within that time.
            int delay = int.Parse(Setting("Product", "LateFileDelay", "0"));
            var raising = new ManualResetEvent(false);
            StartThread(() =>
            {
                raising.Set();
                EventHandler handler = SupportTreeItemsAdded;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
            StartThread(() => AddLateFile(supportDir, delay));
            raising.WaitOne();
            return true;
        }

        public void Dispose()
        {
        }

        private void AddLateFile(string supportDir, int delay)
        {
            Thread.Sleep(delay);
            string lateFile = Path.Combine(supportDir, "ProductLateInfo.txt");
            try
            {
                File.WriteAllText(lateFile, ProductInfo + Environment.NewLine + ProductDetails + Environment.NewLine);
            }
            catch (IOException)
            {
                // the report folder is gone: the program has made a new report meanwhile
                return;
            }
            lock (mLock)
            {
                mProductFiles.Add(new ReportFileItem(new FileInfo(lateFile), true, true, false));
            }
        }

        private static void StartThread(ThreadStart start)
        {
            var thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        private string Setting(string section, string key, string defaultValue)
        {
            Dictionary<string, string> values;
            string value;
            if (mSettings.TryGetValue(section, out values) && values.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        private static Dictionary<string, Dictionary<string, string>> ReadSettings(string fileName)
        {
            var settings = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.Exists(fileName) ? File.ReadAllLines(fileName) : new string[0])
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    settings[line.Substring(1, line.Length - 2).Trim()] = section;
                }
                else if (section != null && !line.StartsWith(";") && line.IndexOf('=') > 0)
                {
                    section[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return settings;
        }
    }

    /// <summary>
    /// The provider as contract version 2.0 sees it.
    /// </summary>
    public class StandInSupportProvider2 : StandInSupportProviderBase, ISupportProvider2
    {
    }

    /// <summary>
    /// The provider as contract version 1.1 sees it; the program loads it to open legacy reports.
    /// </summary>
    public class StandInSupportProvider : StandInSupportProviderBase, ISupportProvider
    {
        /// <summary>
        /// Offers the files of an unpacked report folder as product files.
        /// </summary>
        public bool OpenSupportReport(string supportDir, SupportReason reason, DateTime supportTime)
        {
            lock (mLock)
            {
                mProductFiles.Clear();
                mInternalFiles.Clear();
                foreach (string file in Directory.GetFiles(supportDir, "*", SearchOption.AllDirectories))
                {
                    mProductFiles.Add(new ReportFileItem(new FileInfo(file), true, true, false));
                }
            }
            return true;
        }
    }
}

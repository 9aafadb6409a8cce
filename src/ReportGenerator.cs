using System;
using System.Collections.Generic;
using Vector.SupportAssistant;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SupportHelper
{
    /// <summary>
    /// Singleton for the report generation
    /// </summary>
    internal class ReportGenerator : IDisposable
    {
        private static ReportGenerator mInstance = null;
        private SupportProviderWrapper mSupportProviderWrapper = null;
        private Dictionary<string, SupportProviderWrapper> mISupportProviderToSupportProvider = new Dictionary<string, SupportProviderWrapper>();
        private Dictionary<string, SupportProviderWrapper> mISupportProvider2ToSupportProvider = new Dictionary<string, SupportProviderWrapper>();
        private Dictionary<string, string> mISupportProviderToPath = new Dictionary<string, string>();
        private CustomerInfo mCustomerInfo = null;
        private GeneralInfo mGeneralInfo = null;
        private ReportFilesInfo mReportFilesInfo = null;
        internal event EventHandler SupportTreeItemsAdded;

        private int mCountryCodeOfReport = (int)CountryCode.Usa;

        private ReportGenerator()
        {
        }

        /// <summary>
        ///  Singleton
        /// </summary>
        static internal ReportGenerator Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ReportGenerator();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Loads a support provider from a dll file. Stored by id (for ISupportProvider)
        /// </summary>
        /// <param name="filename">file name of a dll containing the support provider</param>
        /// <returns>the SupportProviderWrapper</returns>
        internal SupportProviderWrapper LoadSupportProvider(string filename)
        {
            SupportProviderWrapper provider = LoadSupportProvider(filename, "Vector.SupportAssistant.ISupportProvider2");
            if (provider == null)
            {
                provider = LoadSupportProvider(filename, "Vector.SupportAssistant.ISupportProvider");
            }
            if (provider == null)
            {
                provider = LoadSupportProvider("", "Vector.SupportAssistant.ISupportProvider2");
            }

            if (null != provider)
            {
                provider.SupportTreeItemsAdded -= new EventHandler(wrapper_SupportTreeItemsAdded);
                provider.SupportTreeItemsAdded += new EventHandler(wrapper_SupportTreeItemsAdded);
            }
            return provider;
        }
        /// <summary>
        /// Loads a support provider from a dll file.
        /// </summary>
        /// <param name="filename">file name of a dll containing the support provider</param>
        /// <param name="interfaceName">name of the interface to load</param>
        /// <returns>the SupportProviderWrapper</returns>
        internal SupportProviderWrapper LoadSupportProvider(string filename, string interfaceName)
        {
            SupportProviderWrapper loadedProvider = null;
            bool useWithPath = false;
            Dictionary<string, SupportProviderWrapper> providerDictionary = null;

            if (interfaceName == "ISupportProvider" || interfaceName == "Vector.SupportAssistant.ISupportProvider")
            {
                providerDictionary = mISupportProviderToSupportProvider;
                useWithPath = true;
            }
            else if (interfaceName == "ISupportProvider2" || interfaceName == "Vector.SupportAssistant.ISupportProvider2")
            {
                providerDictionary = mISupportProvider2ToSupportProvider;
            }

            // try to get the name of the file
            string keyFilename = "";
            bool canProviderBeLoaded = true;
            try
            {
                keyFilename = Path.GetFileName(filename);
            }
            catch (Exception)
            {
                // can not read it, so it is not valid
                canProviderBeLoaded = false;
            }
            // look for provider for this filename
            if (false == providerDictionary.TryGetValue(keyFilename, out loadedProvider))
            {
                // load new provider and store it into a dictionary
                if (filename != "" && canProviderBeLoaded)
                {
                    if (useWithPath && Path.GetPathRoot(filename) == "")
                    {
                        string pathName = "";
                        mISupportProviderToPath.TryGetValue(keyFilename, out pathName);
                        if (!String.IsNullOrEmpty(pathName))
                        {
                            filename = pathName;
                        }
                    }
                }
                try
                {
                    // get path to support provider
                    if (filename != "" && canProviderBeLoaded)
                    {
                        if (Path.GetPathRoot(filename) == "")
                        {
                            string startDir = Application.StartupPath;
                            filename = Path.Combine(startDir, filename);
                        }
                    }
                }
                catch (Exception)
                {
                    // file is not existing...
                    filename = "";
                }
                if (filename != "" && canProviderBeLoaded != false)
                {
                    // real support provider - trying to load it
                    loadedProvider = Util.LoadSupportProvider(filename, interfaceName);
                }
                else
                {
                    // default info when support provider cannot be found
                    loadedProvider = SupportProviderWrapperFactory.CreateSupportProviderWrapper();
                }

                if (loadedProvider != null)
                {
                    providerDictionary.Add(keyFilename, loadedProvider);
                    if (!useWithPath && !mISupportProviderToPath.ContainsKey(keyFilename))
                    {
                        mISupportProviderToPath.Add(keyFilename, filename);
                    }
                }
            }
            else
            {
                // clear old stored support tree items (are refilled in CreateReport if called)
                loadedProvider.SupportTreeItems.Clear();
                loadedProvider.InternalSupportTreeItems.Clear();
            }
            mSupportProviderWrapper = loadedProvider;
            return loadedProvider;
        }

        /// <summary>
        /// Creates the report.
        /// </summary>
        /// <param name="providerAssembly">the assembly of the support provider</param>
        /// <param name="supportReason">the support reason</param>
        /// <param name="supportTime">the support time</param>
        /// <returns>list of report files (for tree)</returns>
        internal IList<CategorizedReportTreeItem> CreateReport(string providerAssembly, SupportReason supportReason, DateTime supportTime)
        {
            IList<CategorizedReportTreeItem> items = new List<CategorizedReportTreeItem>();
            try
            {
                if (!String.IsNullOrEmpty(DirectoryAndFiles.SupportDirectory))
                {
                    mCustomerInfo = CustomerInfo.Create();
                    mGeneralInfo = GeneralInfo.Create(providerAssembly, supportReason, supportTime);
                    mReportFilesInfo = ReportFilesInfo.Create("");
                }
                if (mCustomerInfo != null && mGeneralInfo != null && mSupportProviderWrapper != null &&
                    mSupportProviderWrapper.CreateSupportReport(DirectoryAndFiles.SupportDirectory))
                {
                    // first request
                    // the country code is not directly read from the support provider, because
                    // it may be changed by the user during the creation process
                    mCountryCodeOfReport = mSupportProviderWrapper.CountryCode;
                    FillList(items);
                    ProductShortName = mSupportProviderWrapper.ProductShortName;
                    ProductDetails = mSupportProviderWrapper.ProductDetails;
                    ProductInfo = mSupportProviderWrapper.ProductInfo;
                }
            }
            catch
            {
            }
            return items;
        }

        /// <summary>
        /// Updates the report.
        /// Is only called for ISupportProvider2
        /// </summary>
        /// <returns>list of report files (for tree)</returns>
        internal IList<CategorizedReportTreeItem> UpdateReport()
        {
            IList<CategorizedReportTreeItem> items = new List<CategorizedReportTreeItem>();
            // first request of SupportTreeItems
            FillList(items);
            return items;
        }

        /// <summary>
        /// Property for support time.
        /// </summary>
        internal DateTime SupportTime
        {
            get
            {
                return mGeneralInfo.SupportTime;
            }
            set
            {
                mGeneralInfo.SupportTime = value;
            }
        }

        /// <summary>
        /// Property for support reason.
        /// </summary>
        internal SupportReason SupportReason
        {
            get
            {
                return mGeneralInfo.SupportReason;
            }
        }

        /// <summary>
        /// Property for operating system.
        /// </summary>
        internal string OperationSystem
        {
            get
            {
                return mGeneralInfo.OperationSystem;
            }
            set
            {
                mGeneralInfo.OperationSystem = value;
            }
        }

        internal string ProductShortName
        {
            get
            {
                return mGeneralInfo.ProductShortName;
            }
            set
            {
                mGeneralInfo.ProductShortName = value;
            }
        }

        internal string ProductInfo
        {
            get
            {
                return mGeneralInfo.ProductInfo;
            }
            set
            {
                mGeneralInfo.ProductInfo = value;
            }
        }

        internal string ProductDetails
        {
            get
            {
                return mGeneralInfo.ProductDetails;
            }
            set
            {
                mGeneralInfo.ProductDetails = value;
            }
        }

        internal string Comment
        {
            get
            {
                return ProductInfo + Environment.NewLine + OperationSystem + Environment.NewLine + SupportTime;
            }
        }

        /// <summary>
        /// gets specific subsidiaries from the support provider
        /// </summary>
        /// <param name="subsidiaries">a list of subsidiaries (KeyValuePair(shortname,description))</param>
        /// <param name="defaultSubsidiary">the shortname of the default subsidiary</param>
        /// <returns>true if support provider handles subsidiaries, false if standard should be used</returns>
        internal bool GetSpecificSubsidiaries(out IDictionary<string, string> subsidiaries, out string defaultSubsidiary)
        {
            subsidiaries = null;
            defaultSubsidiary = "";
            return mSupportProviderWrapper.GetSpecificSubsidiaries(ref subsidiaries, ref defaultSubsidiary);
        }

        /// <summary>
        /// Reads the customer info if customer file exists.
        /// </summary>
        /// <param name="contactData">the string of the contact data</param>
        /// <param name="problemDescription">the string of the problem description</param>
        /// <returns>true if ok, false if error occurred</returns>
        internal bool ReadCustomerInfo(out string contactData, out string problemDescription)
        {
            if (mCustomerInfo == null)
            {
                mCustomerInfo = CustomerInfo.Create();
                contactData = "";
                problemDescription = "";
                return true;
            }
            return mCustomerInfo.Read(out contactData, out problemDescription);
        }

        /// <summary>
        /// Writes the customer info file.
        /// </summary>
        /// <param name="usedPW">true if password is used</param>
        /// <param name="contactData">the user data to be written</param>
        /// <param name="problemDescription">the problem description to be written</param>
        internal void WriteCustomerInfo(string usedPW, string contactData, string problemDescription)
        {
            if (mCustomerInfo != null)
            {
                mCustomerInfo.Write(usedPW, contactData, problemDescription);
            }
        }

        /// <summary>
        /// Updates the general info file to the current file format.
        /// </summary>
        internal void UpdateVersionGeneralInfo()
        {
            mGeneralInfo.UpdateToNewVersion();
        }

        /// <summary>
        /// Writes the report files info file.
        /// </summary>
        /// <param name="items">list of report items (files which will be added to the report)</param>
        internal void WriteReportFilesInfo(IList<CategorizedReportTreeItem> items)
        {
            mReportFilesInfo.Write(mCountryCodeOfReport, items);
        }

        /// <summary>
        /// Loads a report.
        /// </summary>
        /// <param name="newSupportDir">the directory of the support report</param>
        /// <param name="items">list of report items (files which will be added to the report)</param>
        /// <param name="errmsg">empty if everything was ok, non-empty why the loading failed</param>
        /// <returns>true of everything went ok, false if an error occurred</returns>
        internal bool LoadReport(string newSupportDir, out IList<CategorizedReportTreeItem> items, out string errmsg)
        {
            bool result = false;
            errmsg = "";
            items = new List<CategorizedReportTreeItem>();

            GeneralInfo generalInfo = GeneralInfo.Open(newSupportDir);
            if (generalInfo != null)
            {
                ReportFilesInfo reportFilesInfo = ReportFilesInfo.Open(newSupportDir);
                if (generalInfo.FormatVersion > 1)
                {
                    if (reportFilesInfo != null)
                    {
                        int countryCodeAtCreation;
                        if (reportFilesInfo.Read(out countryCodeAtCreation, out items))
                        {
                            mCountryCodeOfReport = countryCodeAtCreation;
                            mCustomerInfo = CustomerInfo.Open(newSupportDir);
                            mGeneralInfo = generalInfo;
                            mReportFilesInfo = reportFilesInfo;
                            result = true;
                        }
                        else
                        {
                            errmsg = String.Format(global::SupportHelper.Resources.GlobalStringResources.ReportFilesInfoInvalidVersion, ReportFilesInfo.FileName);
                            result = false;
                        }
                    }
                    else
                    {
                        errmsg = String.Format(global::SupportHelper.Resources.GlobalStringResources.ReportFilesInfoInvalidVersion, ReportFilesInfo.FileName);
                    }
                }
                else
                {
                    // the provider is resolved by its file name only (known provider path or application folder)
                    string providerFileName;
                    try
                    {
                        providerFileName = Path.GetFileName(generalInfo.SupportProviderAssembly);
                    }
                    catch (ArgumentException)
                    {
                        providerFileName = "";
                    }
                    SupportProviderWrapper previousProvider = mSupportProviderWrapper;
                    SupportProviderWrapper loadedProvider = LoadSupportProvider(providerFileName, "Vector.SupportAssistant.ISupportProvider");
                    if (loadedProvider == null)
                    {
                        mSupportProviderWrapper = previousProvider;
                        errmsg = String.Format(global::SupportHelper.Resources.GlobalStringResources.SupportProviderMissingAssembly,
                            generalInfo.SupportProviderAssembly);
                        return false;
                    }
                    if (loadedProvider.OpenSupportReport(newSupportDir))
                    {
                        mCountryCodeOfReport = loadedProvider.CountryCode;
                        mGeneralInfo = generalInfo;
                        mReportFilesInfo = reportFilesInfo;
                        mSupportProviderWrapper = loadedProvider;
                        DirectoryAndFiles.SupportDirectory = newSupportDir;
                        mCustomerInfo = CustomerInfo.Open(newSupportDir);
                        FillList(items);
                        ProductShortName = loadedProvider.ProductShortName;
                        ProductInfo = loadedProvider.ProductInfo;
                        ProductDetails = loadedProvider.ProductDetails;
                        result = true;
                    }
                    else
                    {
                        mSupportProviderWrapper = previousProvider;
                        if (loadedProvider != previousProvider)
                        {
                            mISupportProviderToSupportProvider.Remove(providerFileName);
                            loadedProvider.Dispose();
                        }
                        errmsg = String.Format(global::SupportHelper.Resources.GlobalStringResources.SupportProviderReadError, generalInfo.SupportProviderAssembly);
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the country code initially read from the support provider.
        /// </summary>
        /// <returns>the country code used by the support provider when creating</returns>
        internal int CountryCodeOfReport
        {
            get
            {
                return mCountryCodeOfReport;
            }
        }

        private void wrapper_SupportTreeItemsAdded(object sender, EventArgs e)
        {
            Thread.Sleep(5000);
            if (null != SupportTreeItemsAdded)
            {
                SupportTreeItemsAdded.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Fills the list with the files.
        /// </summary>
        /// <param name="items">list of report items which will be added</param>
        private void FillList(IList<CategorizedReportTreeItem> items)
        {
            if (mSupportProviderWrapper != null)
            {
                try
                {
                    foreach (ReportTreeItem treeItem in mSupportProviderWrapper.SupportTreeItems)
                    {
                        AddCategorizedReportTreeItem(items, treeItem, ReportFileCategory.ProductFile, -1);
                    }

                    SupportGroupItem itemInternal = new SupportGroupItem(global::SupportHelper.Resources.GlobalStringResources.NodeInternalFiles,
                        Util.GetDefaultString(global::SupportHelper.Resources.GlobalStringResources.NodeInternalFiles),
                        true, false);
                    CategorizedReportTreeItem categorizedReportTreeItemInternal = new CategorizedReportTreeItem(itemInternal, ReportFileCategory.InternalFile, -1);
                    items.Add(categorizedReportTreeItemInternal);
                    int parentIdInternal = items.Count - 1;

                    // add customer file, general info file and report files info file
                    ReportFileItem item = null;
                    ReportExtFileItem extItem = null;
                    if (mCustomerInfo != null)
                    {
                        item = new ReportFileItem(new FileInfo(mCustomerInfo.FilePath), true, false, false);
                        extItem = new ReportExtFileItem(Path.GetDirectoryName(mCustomerInfo.FilePath), item);
                        items.Add(new CategorizedReportTreeItem(extItem, ReportFileCategory.InternalFile, parentIdInternal));
                        itemInternal.SupportChildItem.Add(extItem);
                    }

                    item = new ReportFileItem(new FileInfo(mGeneralInfo.FilePath), true, false, false);
                    extItem = new ReportExtFileItem(Path.GetDirectoryName(mGeneralInfo.FilePath), item);
                    items.Add(new CategorizedReportTreeItem(extItem, ReportFileCategory.InternalFile, parentIdInternal));
                    itemInternal.SupportChildItem.Add(extItem);

                    item = new ReportFileItem(new FileInfo(mReportFilesInfo.FullName), true, false, false);
                    extItem = new ReportExtFileItem(Path.GetDirectoryName(mReportFilesInfo.FullName), item);
                    items.Add(new CategorizedReportTreeItem(extItem, ReportFileCategory.InternalFile, parentIdInternal));
                    itemInternal.SupportChildItem.Add(extItem);

                    // add ReportTreeItems from support provider
                    foreach (ReportTreeItem treeItem in mSupportProviderWrapper.InternalSupportTreeItems)
                    {
                        // internal files need to be checked to be included in zip file
                        // checked state is stored in model
                        treeItem.Checked = true;
                        treeItem.CanCheck = false;
                        AddCategorizedReportTreeItem(items, treeItem, ReportFileCategory.InternalFile, parentIdInternal);
                        itemInternal.SupportChildItem.Add(treeItem);
                    }

                    // add map of customer files
                    List<string> customerFiles = new List<string>();
                    GetCustomerFilesInDir(Path.Combine(DirectoryAndFiles.SupportDirectory, DirectoryAndFiles.CustomerFilesSubFolderName), customerFiles);

                    if (customerFiles.Count > 0)
                    {
                        SupportGroupItem groupItem = new SupportGroupItem(global::SupportHelper.Resources.GlobalStringResources.NodeCustomerFiles,
                            Util.GetDefaultString(global::SupportHelper.Resources.GlobalStringResources.NodeCustomerFiles),
                            true, true);
                        items.Add(new CategorizedReportTreeItem(groupItem, ReportFileCategory.CustomerFile, -1));
                        int parentId = items.Count - 1;
                        foreach (string customerFile in customerFiles)
                        {
                            item = new ReportFileItem(new FileInfo(customerFile), true, true, true);
                            extItem = new ReportExtFileItem(item.FileInfo.DirectoryName, item);
                            groupItem.SupportChildItem.Add(extItem);
                            items.Add(new CategorizedReportTreeItem(extItem, ReportFileCategory.CustomerFile, parentId));
                        }
                    }

                    // remove all normal FileInfos
                    // they are only stored within an extended version
                    foreach (CategorizedReportTreeItem treeItem in items)
                    {
                        SupportGroupItem supportGroupItem = treeItem.ReportTreeItem as SupportGroupItem;
                        if (supportGroupItem != null)
                        {
                            for (int i = supportGroupItem.SupportChildItem.Count - 1; i >= 0; --i)
                            {
                                if (supportGroupItem.SupportChildItem[i] is ReportFileItem)
                                {
                                    supportGroupItem.SupportChildItem.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            extItem = treeItem.ReportTreeItem as ReportExtFileItem;
                            if (extItem != null && treeItem.ParentId > -1)
                            {
                                SupportGroupItem parentGroupItem = items[treeItem.ParentId].ReportTreeItem as SupportGroupItem;
                                if (parentGroupItem != null)
                                {
                                    parentGroupItem.SupportChildItem.Add(extItem);
                                }
                            }

                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        private void GetCustomerFilesInDir(string customerDir, List<string> customerFiles)
        {
            try
            {
                if (Directory.Exists(customerDir))
                {
                    string[] filesInDir = Directory.GetFiles(customerDir);
                    customerFiles.AddRange(filesInDir);

                    string[] dirs = Directory.GetDirectories(customerDir);
                    foreach (string dir in dirs)
                    {
                        GetCustomerFilesInDir(dir, customerFiles);
                    }
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Method which converts a ReportItem and adds it to the given list.
        /// </summary>
        /// <param name="items">list of report items where the converted report item should be added</param>
        /// <param name="item">the ReportTreeItem (from support provider)</param>
        /// <param name="category">the category of the file</param>
        /// <param name="parentId">the parent id in the given list</param>
        private void AddCategorizedReportTreeItem(IList<CategorizedReportTreeItem> items, ReportTreeItem item, ReportFileCategory category, int parentId)
        {
            ReportTreeItem actReportTreeItem = item;
            ReportFileItem reportFileItem = item as ReportFileItem;
            bool fileAlreadyListed = false;
            try
            {
                if (reportFileItem != null)
                {
                    // file info found -> extend to ReportExtFileItem
                    // convert the ReportFileItem to a extended version
                    foreach (CategorizedReportTreeItem member in items)
                    {
                        if (member.ParentId == parentId)
                        {
                            ReportFileItem compareItem = member.ReportTreeItem as ReportFileItem;
                            if (compareItem != null &&
                                compareItem.FileInfo != null && reportFileItem.FileInfo != null &&
                                compareItem.FileInfo.FullName == reportFileItem.FileInfo.FullName)
                            {
                                fileAlreadyListed = true;
                                break;
                            }
                        }
                    }
                    if (!fileAlreadyListed)
                    {
                        actReportTreeItem = new ReportExtFileItem(Path.GetDirectoryName(reportFileItem.FileInfo.FullName), reportFileItem);
                    }
                }
                if (!fileAlreadyListed)
                {
                    CategorizedReportTreeItem currentItem = new CategorizedReportTreeItem(actReportTreeItem, category, parentId);
                    items.Add(currentItem);
                    SupportGroupItem groupItem = currentItem.ReportTreeItem as SupportGroupItem;
                    if (groupItem != null)
                    {
                        parentId = items.Count - 1;
                        foreach (ReportTreeItem childItem in groupItem.SupportChildItem)
                        {
                            AddCategorizedReportTreeItem(items, childItem, category, parentId);
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        public void Dispose()
        {
            if (mSupportProviderWrapper != null)
            {
                mSupportProviderWrapper.Dispose();
            }
        }
    }
}

/*
 * Holds the state of one support report and carries out what the GUI or a silent caller asks of
 * it: loading a saved report, adding customer files, and producing output as a zip file, an e-mail
 * attachment or a copied folder tree. The constructor prepares a fresh support directory and asks
 * the shared ReportGenerator for the report tree items. Later calls work on that flat item list,
 * where a group entry has parent index -1 and its children hold the group's list index. Every
 * output path first writes customer info and report files info through ReportGenerator, then zips
 * or copies the items. Zipping runs on a BackgroundWorker behind a modal progress window when a
 * form is attached outside silent mode, and on the calling thread otherwise.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using Vector.SupportAssistant;
using SupportHelper.Resources;

namespace SupportHelper
{
    class SupportController
    {

        /// <summary>
        /// Upper bounds that UpdateCustomerInfoAndSaveToFolder compares against the longest
        /// computed target directory and target file path; exceeding either returns PathLengthError
        /// before anything is copied.
        /// </summary>
        private const int cMaxPathLength = 247;
        private const int cMaxFilenameLength = 259;

        /// <summary>
        /// Cancel is the starting value and is also what DoZipping returns when the progress dialog
        /// closes before the worker reports its result.
        /// </summary>
        private enum ZippingResult { OK, Failed, Cancel }
        private SupportReason mSupportReason;  // support reason 
        private DateTime mSupportTime;         // support time
        private bool mSilentMode;            // if silent mode is on then no MBs should be used

		private bool mCloseDueFatalError = false;

        internal event EventHandler SupportTreeItemsAdded;

        private string mReportName = "";  // name of the report to use
        /// <summary>
        /// Only this text, never the password itself, goes into the customer info and the e-mail,
        /// and it states which kind of password protects the zip.
        /// </summary>
        private string cDefaultPW = "The default password has been used.";
        private string cCustomPW = "A user-defined password has been used.";
        /// <summary>
        /// Flat list of all report entries; each entry has a category and a parent index, where -1
        /// marks a group and any other value is the list position of its group.
        /// </summary>
        private IList<CategorizedReportTreeItem> mReportTreeItems;
        private int mGuiCountryCode = (int)Vector.SupportAssistant.CountryCode.Usa; // gui countrycode initialized to default country code Usa.
        private string mSupportProviderAssembly = ""; // report creator assembly

        private ZippingResult mZippingResult = ZippingResult.Cancel;
        private BackgroundWorker mZipFileStarter;
        private ProgressBarWindow mProgressBarWindow;
        private Form mUsedForm;

        /// <summary>
        /// Auto-reset signal raised when new support tree items arrive and no form is attached; the
        /// silent path of the launcher waits up to five seconds on it before calling UpdateReport.
        /// </summary>
        public static readonly AutoResetEvent ExtraItemAdded = new AutoResetEvent(false);

        // used for correct Zip file creation, if files with special characterset are found; set by SupportForm
        // default value: ANSI code page of current operation system
        private int mCurrentCodePageUsed = System.Text.Encoding.Default.WindowsCodePage;

		/// <summary>
		/// Order matters here: the support directory must be set before CreateReport, and without a
		/// directory mReportTreeItems stays null, so ReportAvailable is false and the launcher
		/// shows its fatal error in GUI mode.
		/// </summary>
		internal SupportController(int guiCountryCode, string providerAssembly,
			SupportReason supportReason, DateTime supportTime, bool silentMode)
		{
			mSupportReason = supportReason;
			mSupportTime = supportTime;
            mSilentMode = silentMode;
            mGuiCountryCode = guiCountryCode;

			// set initial password for zip compression
			// will be overwritten by user data
			Password = ZIPWrapper.DefaultPassword;
			UseDefaultPassword = true;

            // determine report directory before loading the providers
            DirectoryAndFiles.SupportDirectory = DirectoryAndFiles.TryCreateNewSupportDir();

            // Subscribes before the report is created, so no SupportTreeItemsAdded notification
            // raised from then on is missed.
            ReportGenerator.Instance.SupportTreeItemsAdded += new EventHandler(supportController_SupportTreeItemsAdded);
			
			// if support directory creation is not possible then no report can be generated
			if (!string.IsNullOrEmpty(DirectoryAndFiles.SupportDirectory))
			{
				mReportTreeItems = ReportGenerator.Instance.CreateReport(providerAssembly, supportReason, supportTime);
			}
            mSupportProviderAssembly = providerAssembly;

			ContactData = "";
			ProblemDescription = "";
			SelectedFiles = new List<ReportFileItem>();

            // The report name is built from the generator's product short name and the support
            // time; LoadReport later replaces it with the loaded zip's file name.
            mReportName = ZIPWrapper.BuildZipName(ReportGenerator.Instance.ProductShortName, supportTime);

            // create & prepare zip file creation thread
			mZipFileStarter = new BackgroundWorker();
			mZipFileStarter.DoWork += new DoWorkEventHandler(mZipFileStarter_DoWork);
			mZipFileStarter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(mZipFileStarter_RunWorkerCompleted);
        }

        /// <summary>
        /// Gets the GUI country code.
        /// </summary>
		internal int GuiCountryCode
        {
            get
            {
                return mGuiCountryCode;
            }
        }

        internal string ContactData { get; set; }

        internal string ProblemDescription { get; set; }

        internal bool UseDefaultPassword { get; set; }

        internal string Password { get; set; }

        internal bool ReportAvailable
        {
            get
            {
                // Both a null list and an empty list count as no report.
                return (mReportTreeItems != null && mReportTreeItems.Count > 0);
            }
        }

        internal string ReportName 
        { 
            get 
            { 
                return mReportName; 
            } 
            set 
            { 
                mReportName = value; 
            } 
        }

		/// <summary>
		/// If a severe situation occurs then close is required, otherwise closing is not required
		/// </summary>
        internal bool CloseDueFatalError
        {
			get
			{
				return mCloseDueFatalError;
			}
        }

        internal IList<CategorizedReportTreeItem> ReportTreeItems
        {
            get
            {
                return mReportTreeItems;
            }
        }

        internal IList<ReportFileItem> SelectedFiles { get; private set; }

        internal Form UsedForm
        {
            get { return mUsedForm; }
            set { mUsedForm = value; }
        }

        internal int CurrentCodePageUsed
        {
            get { return mCurrentCodePageUsed; }
            set { mCurrentCodePageUsed = value; }
        }

		/// <summary>
		/// With a form attached, the notification is forwarded only if something subscribed to
		/// SupportTreeItemsAdded; without a form it sets ExtraItemAdded, which releases one waiting
		/// thread and then resets itself.
		/// </summary>
		protected void supportController_SupportTreeItemsAdded(object sender, EventArgs e)
		{
			if (mUsedForm != null)
			{
				if (SupportTreeItemsAdded != null)
				{
					SupportTreeItemsAdded.Invoke(sender, e);
				}
			}
			else
			{
				//  for silent mode 
				ExtraItemAdded.Set();
			}
        }

        internal string SupportProviderAssembly
        {
            get
            {
                return mSupportProviderAssembly;
            }
        }

        internal bool UseDefaultLanguage
		{
            // check if country codes are different
			get
			{
				// True when the loaded report was made for a different country code than the GUI
				// uses.
				return (ReportGenerator.Instance.CountryCodeOfReport != mGuiCountryCode);
			}
		}

		/// <summary>
		/// Unzips into a newly created support directory and keeps the current report intact until
		/// the load succeeds. Only on success are the tree items, code page, customer info and
		/// report name replaced and SupportDirectory switched to the new directory; on failure the
		/// new directory is deleted.
		/// </summary>
		internal bool LoadReport(string fileName)
        {
            bool result = false;
            string errorMessage = "";
            // A fresh directory per load, so a failed load never mixes files with the report
            // currently shown.
            string reportDirectory = DirectoryAndFiles.TryCreateNewSupportDir();
            try
            {
                if (string.IsNullOrEmpty(reportDirectory))
                {
                    errorMessage = string.Format(GlobalStringResources.WorkingDirNotCreated, Path.GetTempPath());
					errorMessage += string.Format(GlobalStringResources.DirectoryAccessProblem, Path.GetTempPath());
                }
                else
                {
                    int codePageUsed = 0;
                    // Records the code page found while unzipping so a later re-zip of this report
                    // uses the same character encoding.
                    if (ZIPWrapper.TryUnzipFile(fileName, reportDirectory, out codePageUsed))
                    {
                        IList<CategorizedReportTreeItem> reportTreeItems = null;
                        result = ReportGenerator.Instance.LoadReport(reportDirectory, out reportTreeItems, out errorMessage);
                        if (result)
                        {
                            mCurrentCodePageUsed = codePageUsed;
                            mReportTreeItems = reportTreeItems;

                            string contactData = "";
                            string problemDescription = "";
                            ReportGenerator.Instance.ReadCustomerInfo(out contactData, out problemDescription);
                            ContactData = contactData;
                            ProblemDescription = problemDescription;
                            // The file name part only, for example a load of a zip in the
                            // Downloads folder keeps just its file name as the report name.
                            mReportName = Path.GetFileName(fileName);
                        }
                    }
                }
            }
            catch (Exception)
            { 
                // nothing to do
            }

            if (!result)
            {
                // An unzip failure or an exception leaves the message empty, so the directory is
                // removed without a message box.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = errorMessage + " " + GlobalStringResources.UnableToDisplayReport;
                    ErrorMessage.ShowErrorMessage(errorMessage);
                }
                DirectoryAndFiles.DeleteDirectory(reportDirectory);
            }
            else
            {
                DirectoryAndFiles.SupportDirectory = reportDirectory;
            }
            return result;
        }

        /// <summary>
        /// Regenerates the report and then appends customer files as a group; a null or empty
        /// regenerated list keeps the old items.
        /// </summary>
        internal void UpdateReport(IList<ReportTreeItem> customerFiles)
		{
            IList<CategorizedReportTreeItem> updatedReportTreeItems = ReportGenerator.Instance.UpdateReport();
            if ((updatedReportTreeItems != null) && (updatedReportTreeItems.Count > 0))
            {
                mReportTreeItems = updatedReportTreeItems;
            }

            if ((customerFiles != null) && (customerFiles.Count > 0))
            {
                // The first SupportGroupItem in customerFiles becomes the group entry; all other
                // items become its children.
                SupportGroupItem groupItem = null;
                foreach (ReportTreeItem item in customerFiles)
                {
                    if (item is SupportGroupItem)
                    {
                        groupItem = item as SupportGroupItem;
                        break;
                    }
                }

                if (null == groupItem) 
				{ 
					// should not happen that no group items are in customerfiles
					return; 
				}

                {
                    // Example: with 10 entries already in the list, the group lands at index 10
                    // with parent -1, and two further files land at 11 and 12 with parent index
                    // 10.
                    CategorizedReportTreeItem categorizedTreeItem = new CategorizedReportTreeItem(groupItem, ReportFileCategory.CustomerFile, -1);
                    mReportTreeItems.Add(categorizedTreeItem);

                    int index = mReportTreeItems.Count - 1;
                    foreach (ReportTreeItem item in customerFiles)
                    {
                        if (item != groupItem)
                        {
                            CategorizedReportTreeItem customerFile = new CategorizedReportTreeItem(item, ReportFileCategory.CustomerFile, index);
                            mReportTreeItems.Add(customerFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the zip in the support directory and hands it to the mail client. The return
        /// value is true only for SendResult.CancelByUser; every other outcome, including a missing
        /// mail client or an exception, returns false.
        /// </summary>
        internal bool SendReport(string supportEmail, IntPtr windowHandle)
		{
			bool result = false;
			string fileName = "";
			if (MapiStarter.IsEMailClientInstalled)
			{
				try
				{
					// The zip name comes from the generator's product short name and support time,
					// not from ReportName.
					fileName = ZIPWrapper.BuildZipName(ReportGenerator.Instance.ProductShortName, ReportGenerator.Instance.SupportTime);
					fileName = Path.Combine(DirectoryAndFiles.SupportDirectory, fileName);

                    if (UpdateCustomerInfoAndCreateZipFile(fileName))
                    {
                        string password = UseDefaultPassword ? cDefaultPW : cCustomPW;
                        SendResult sendResult = MapiStarter.SendMail(windowHandle, fileName, password, supportEmail);
                        if (sendResult == SendResult.CancelByUser)
                        {
                            result = true;
                        }
                        else if (sendResult == SendResult.Error)
                        {
                            ErrorMessage.ShowFatalErrorMessage(GlobalStringResources.EmailNotSend);
                        }
                    }
				}
				catch (Exception)
				{
					ErrorMessage.ShowFatalErrorMessage(string.Format(GlobalStringResources.UnableToSendInvalidFile, fileName));
				}
			}
			else
			{
				ErrorMessage.ShowFatalErrorMessage(GlobalStringResources.NoEMailClientInstalled);				
			}
            return result;
        }

        internal void WriteCustomerInfo()
        {
            // Passes only the text saying which kind of password is used.
            string password = UseDefaultPassword ? cDefaultPW : cCustomPW;
            ReportGenerator.Instance.WriteCustomerInfo(password, ContactData, ProblemDescription);
        }

        internal void CalculateUniquePathAndWriteReportFilesInfo()
        {
            // UniquePath values must be assigned before the list is handed to
            // WriteReportFilesInfo.
            CalculateUniquePathForReportTreeItems();

            ReportGenerator.Instance.WriteReportFilesInfo(mReportTreeItems);
        }

		/// <summary>
		/// Updated the customer information (e.g. email, problem description etc.) and 
        /// creates the zip file for emailing
		/// </summary>
	    internal bool UpdateCustomerInfoAndCreateZipFile(string zipfile)
	    {
		    // Customer info, unique paths with file info, and version info are all written before
		    // zipping, so the zip contains their current state.
		    WriteCustomerInfo();
            CalculateUniquePathAndWriteReportFilesInfo();

            ReportGenerator.Instance.UpdateVersionGeneralInfo();
		    // OK returns true, Cancel returns false with no message, and Failed returns false with
		    // an error message outside silent mode.
		    ZippingResult result = DoZipping(zipfile);
		    if (ZippingResult.OK == result)
		    {
			    return true;
		    }
		    else if (ZippingResult.Cancel == result)
		    {
			    return false;
		    }
		    else
		    {
				if (!mSilentMode)
				{
					// The inner try falls back to the plain fatal message if building the detailed
					// text throws, for example on a zip path that Path.GetFileName rejects.
					try
					{
						string errorMessage = string.Format(GlobalStringResources.ZipNotCreated,Path.GetFileName(zipfile));
						errorMessage = errorMessage + " " +
							string.Format(GlobalStringResources.DirectoryAccessProblem, Path.GetDirectoryName(zipfile));
						ErrorMessage.ShowFatalErrorMessage(errorMessage);
					}
					catch (Exception)
					{
						ErrorMessage.ShowFatalErrorMessage();
					}
				}
			    return false;
		    }
	    }


        /// <summary>
        /// Copies all checked file entries into a new subfolder of the given folder. On return,
        /// folder holds the target path built from the zip name, which carries a unique suffix if
        /// that directory already existed. Path lengths are checked before copying, and a
        /// PathLengthError during copying triggers one retry under a shorter folder name.
        /// </summary>
        internal CopyResult UpdateCustomerInfoAndSaveToFolder(ref string folder)
        {
            bool result = true;
            CopyResult copyResult = CopyResult.OK;
            try
            {
                WriteCustomerInfo();

                CalculateUniquePathAndWriteReportFilesInfo();

                DirectoryAndFiles.ReportStoreDirectory = folder;

                string customerFolder = "";
                string folderName = ZIPWrapper.BuildZipName(ReportGenerator.Instance.ProductShortName, ReportGenerator.Instance.SupportTime);
                // Drops the last 12 characters and keeps the last 16 of what remains; for a
                // 40-character name this keeps zero-based characters 12 through 27. A name shorter
                // than 28 characters makes Substring throw, which ends in CopyResult.Failed.
                folderName = folderName.Substring(0, (folderName.Length - 12));
                folderName = folderName.Substring(folderName.Length - 16);
                folder = Path.Combine(folder, folderName);
                // Keeps the path before any unique suffix, so the retry below can place the short
                // name next to it in the same parent directory.
                string temp = folder; // for possibly length exceeded problem
                if (Directory.Exists(folder))
                {
                    folder = Util.GetUniqueDirectoryName(folder);
                }

                List<ReportExtFileItem> selectedProductFilesWithTree = new List<ReportExtFileItem>();
                List<ReportExtFileItem> selectedProductFilesWithoutTree = new List<ReportExtFileItem>();
                List<ReportExtFileItem> selectedInternalFiles = new List<ReportExtFileItem>();
                List<ReportExtFileItem> selectedCustomerFiles = new List<ReportExtFileItem>();

				ReportExtFileItem extItem;
                // Only checked ReportExtFileItem entries of the three file categories are taken;
                // product files are split by ConsiderPathInZip into those copied with their source
                // directory tree and those copied flat.
                foreach (CategorizedReportTreeItem item in mReportTreeItems)
                {
                    if ((item.ReportTreeItem is ReportExtFileItem) &&
                        ((item.Category == ReportFileCategory.ProductFile) ||
                         (item.Category == ReportFileCategory.InternalFile) ||
                         (item.Category == ReportFileCategory.CustomerFile)))
                    {
                        extItem = item.ReportTreeItem as ReportExtFileItem;
                        if ((extItem != null) && extItem.Checked)
                        {
                            if (item.Category == ReportFileCategory.ProductFile)
                            {
                                if (extItem.ConsiderPathInZip)
                                {
                                    selectedProductFilesWithTree.Add(extItem);
                                }
                                else
                                {
                                    selectedProductFilesWithoutTree.Add(extItem);
                                }
                            }
                            else if (item.Category == ReportFileCategory.InternalFile)
                            {
                                selectedInternalFiles.Add(extItem);
                            }
                            else if (item.Category == ReportFileCategory.CustomerFile)
                            {
                                selectedCustomerFiles.Add(extItem);
                            }
                        }
                    }
                }

				// The common prefix is computed only from the product files copied with their
				// tree, and only those lists use it.
				int ignoreCharactersIndex = GetIgnorePathLength(selectedProductFilesWithTree);

                int maxPathLength = 0;
                int maxFilenameLength = 0;
                // The & operator lets every call run and accumulate both maxima, while any single
                // failure still makes the result false.
                result &= GetMaxPathAndFilenameLength(selectedProductFilesWithTree, ignoreCharactersIndex, 
                    folder, ref maxPathLength, ref maxFilenameLength);
                result &= GetMaxPathAndFilenameLength(selectedProductFilesWithoutTree, 0, 
                    folder, ref maxPathLength, ref maxFilenameLength);
                result &= GetMaxPathAndFilenameLength(selectedInternalFiles, 0, 
                    folder, ref maxPathLength, ref maxFilenameLength);
                // Customer files are measured under the customer subfolder because DoSaveToFolder
                // copies them there.
                customerFolder = Path.Combine(folder, DirectoryAndFiles.CustomerFilesSubFolderName);
                result &= GetMaxPathAndFilenameLength(selectedCustomerFiles, 0, 
                    customerFolder, ref maxPathLength, ref maxFilenameLength);

                if (result)
                {
                    // Both the longest directory and the longest file path must stay within their
                    // limits; otherwise nothing is copied.
                    if ((maxPathLength <= cMaxPathLength) && (maxFilenameLength <= cMaxFilenameLength))
                    {
						copyResult = DoSaveToFolder(selectedProductFilesWithTree, selectedProductFilesWithoutTree,
							 selectedInternalFiles, selectedCustomerFiles, folder, ignoreCharactersIndex);
						// if saving was not successful then try it once more with a short folder name based on case specific id and FC timestamp
						if(copyResult == CopyResult.PathLengthError)
						{
							// Example: a folder name "A_B.C" becomes "ABC"; DoSaveToFolder has
							// already deleted the failed target, so the retry starts from nothing.
							string shortFolderName = folderName.Replace(".", "");
							shortFolderName = shortFolderName.Replace("_", "");
							temp = Path.Combine(Path.GetDirectoryName(temp), shortFolderName);
							if (Directory.Exists(temp))
							{
								temp = Util.GetUniqueDirectoryName(temp);
							}
							copyResult = DoSaveToFolder(selectedProductFilesWithTree, selectedProductFilesWithoutTree,
								selectedInternalFiles, selectedCustomerFiles, temp, ignoreCharactersIndex);
						}
                    }
                    else
                    {
                        copyResult = CopyResult.PathLengthError;
                    }
                }
                else
                {
                    copyResult = CopyResult.Failed;
                }
            }
            catch (Exception)
            {
                copyResult = CopyResult.Failed;
            }
            return copyResult;
        }

        /// <summary>
        /// Copies each listed file flat into folder, skipping entries whose source is missing.
        /// Existing targets are never overwritten because clashing names get a unique name, and a
        /// failed file does not stop the others. One error message covering the whole folder is
        /// shown if any file failed.
        /// </summary>
        internal bool UpdateCustomerInfoAndSaveSelectedFilesToFolder(string folder, IList<ReportFileItem> selectedList)
        {

            bool result = true;
            WriteCustomerInfo();

            CalculateUniquePathAndWriteReportFilesInfo();

            DirectoryAndFiles.ReportStoreDirectory = folder;

            string destFileName;
            foreach (ReportFileItem item in selectedList)
            {
                if (!string.IsNullOrEmpty(item.FileInfo.FullName) && File.Exists(item.FileInfo.FullName))
                {
                    try
                    {
                        destFileName = Path.Combine(folder, Path.GetFileName(item.FileInfo.FullName));
                        if (File.Exists(destFileName))
                        {
                            destFileName = Util.GetUniqueName(destFileName);
                        }
                        if (string.IsNullOrEmpty(destFileName))
                        { 
                            result = false;
                        }
                        else
                        {
                            File.Copy(item.FileInfo.FullName, destFileName, false);
                        }
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                }
            }
            if (!result)
            {
                string errorMessage = string.Format(GlobalStringResources.UnableToSaveFiles, folder);
                ErrorMessage.ShowErrorMessage(errorMessage);
            }
            return result;
        }

        /// <summary>
        /// Appends each not yet listed file as a child of the first customer-file group, creating
        /// that group if none exists. The returned list holds only what was added, the new group
        /// first if one was created, so the caller can add just those nodes to its view.
        /// </summary>
        internal IList<ReportTreeItem> AddCustomerFiles(string[] fileNames)
        {
            List<ReportTreeItem> newItems = new List<ReportTreeItem>();

            int groupIndex = -1;
            for (int i = 0; i < mReportTreeItems.Count; i++)
            {
                if ((mReportTreeItems[i].Category == ReportFileCategory.CustomerFile) &&
                    (mReportTreeItems[i].ReportTreeItem != null) &&
                    (mReportTreeItems[i].ReportTreeItem is SupportGroupItem))
                {
                    groupIndex = i;
                    break;
                }
            }

            if (groupIndex == -1)
            {
                // A new group gets parent index -1 and sits at the end of the list, so its index
                // is Count - 1 after adding.
                SupportGroupItem groupItem = new SupportGroupItem(GlobalStringResources.NodeCustomerFiles, 
                    Util.GetDefaultString(GlobalStringResources.NodeCustomerFiles), true, true);
                CategorizedReportTreeItem categoryGroup = new CategorizedReportTreeItem(groupItem, ReportFileCategory.CustomerFile, -1);
                mReportTreeItems.Add(categoryGroup);
                newItems.Add(groupItem);
                groupIndex = mReportTreeItems.Count - 1;
            }

            bool exist;
            foreach (string fileName in fileNames)
            {
                try
                {
                    exist = false;
                    // Only entries after the group index are searched; a file counts as present
                    // when its full name matches exactly, so differently cased paths are added
                    // again.
                    for (int i = groupIndex + 1; i < mReportTreeItems.Count; i++)
                    {
                        if ((mReportTreeItems[i].Category == ReportFileCategory.CustomerFile)
                            && (mReportTreeItems[i].ReportTreeItem != null)
                            && (mReportTreeItems[i].ReportTreeItem is ReportExtFileItem))
                        {
                            ReportExtFileItem existingCustomerFile = mReportTreeItems[i].ReportTreeItem as ReportExtFileItem;
                            if ((existingCustomerFile != null) && (existingCustomerFile.FileInfo != null) &&
                                (existingCustomerFile.FileInfo.FullName == fileName))
                            {
                                exist = true;
                                break;
                            }
                        }
                    }

                    // Example: with the group at index 5 and 8 entries, a new "a.txt" is appended
                    // at index 8 with parent index 5 and is also added to the group's child items.
                    if (!exist)
                    {
                        ReportFileItem item = new ReportFileItem(new FileInfo(fileName), true, true, true);
                        if (item != null)
                        {
                            ReportExtFileItem itemExtFile = new ReportExtFileItem(item.FileInfo != null ? item.FileInfo.DirectoryName : "", item);
                            SupportGroupItem groupItem = mReportTreeItems[groupIndex].ReportTreeItem as SupportGroupItem;
                            CategorizedReportTreeItem itemEx = new CategorizedReportTreeItem(itemExtFile, ReportFileCategory.CustomerFile, groupIndex);

                            groupItem.SupportChildItem.Add(itemEx.ReportTreeItem);
                            mReportTreeItems.Add(itemEx);
                            newItems.Add(itemEx.ReportTreeItem);
                        }
                    }
                }
                catch (Exception)
                {
                    // nothing to do
                }
            }

            return newItems;
        }

        /// <summary>
        /// Calculates unique paths for all existing and selected report tree items
        /// </summary>
        private void CalculateUniquePathForReportTreeItems()
		{
            // One list of names per category, indexed by category value minus one; this relies on
            // ProductFile, CustomerFile and InternalFile having values from 1 up to InternalFile,
            // or the index falls outside the array.
            List<string>[] listOfPaths = new List<string>[(int)ReportFileCategory.InternalFile];
			for (int i = 0; i < (int)ReportFileCategory.InternalFile; i++)
			{
				listOfPaths[i] = new List<string>();
			}

			ReportExtFileItem extItem;
            foreach (CategorizedReportTreeItem item in mReportTreeItems)
			{
				if ((item.ReportTreeItem != null) && (item.ReportTreeItem is ReportExtFileItem) &&
						( (item.Category == ReportFileCategory.ProductFile) ||
						  (item.Category == ReportFileCategory.InternalFile) ||
						  (item.Category == ReportFileCategory.CustomerFile) ) )
				{
					extItem = item.ReportTreeItem as ReportExtFileItem;
                    if (extItem != null)
                    { 
						int categoryIndex = (int)item.Category - 1;
						// Names are made unique only within their own category, so equal names in
						// different categories stay unchanged.
						extItem.UniquePath = Util.GetUniquePathForFileName(item.ReportTreeItem.Name, ref listOfPaths[categoryIndex]);
                    }
				}
			}
        }

		/// <summary>
		/// Calculate the minimum length for the ignored path
		/// This prevents for a very long path because NTFS is limited to 260 chars and 256 without drive letter and tool backslash
		/// </summary>
		private int GetIgnorePathLength(List<ReportExtFileItem> selectedFiles)
		{
			// Returns how many leading characters of OriginalPath the copy may skip: the length of
			// the path parts shared by all files, minus the last shared part, with each part
			// counted with one separator. Example: a single file with "C:\a\b" has 3 parts, the
			// count drops to 2, and "C:" plus "a" give 3 + 2 = 5, so "b" remains. With "C:\a\b\x"
			// and "C:\a\c\y" only 2 parts match, the count drops to 1, and the result is 3.
			if (selectedFiles.Count <= 0)
			{
				return 0;
			}
			int result = 0;
			char splitChar = Path.DirectorySeparatorChar;
			string[] paths = selectedFiles[0].OriginalPath.Split(splitChar);
			if (paths.Length == 0)
			{
				return 0;
			}
			int ignorePartCount = paths.Length;
			string[] currentArr;
			for (int i=1; i<selectedFiles.Count; i++)
			{
				currentArr = selectedFiles[i].OriginalPath.Split(splitChar);
				int j = 0;
				// j never passes ignorePartCount, which never exceeds the parts of the first path,
				// so paths[j] stays in range.
				for ( ; j< currentArr.Length && j<ignorePartCount && currentArr[j].Equals (paths[j]); j++)
				{ }
				if (j < ignorePartCount)
				{
					ignorePartCount = j;
				}
			}
			ignorePartCount--; // for filename
			// At least the first part is skipped.
			if (ignorePartCount < 1)
			{
				ignorePartCount = 1;
			}
			// + 1 for backslash
			for (int i=0; i<ignorePartCount; i++)
			{
				result += paths[i].Length + 1;
			}
            // reduce path length
            if (result < 3)
            {
                // The result is never below 3, the length of a drive prefix such as "C:\".
                result = 3;
            }
			return result;
		}

		/// <summary>
		/// Copies the files into folder, optionally below their shortened source path, or for
		/// customer files into numbered subfolders on name clashes. The first exception stops the
		/// loop: PathTooLongException gives PathLengthError and any other exception gives Failed.
		/// An empty unique name marks Failed but the remaining files are still copied.
		/// </summary>
		private CopyResult CopyItemsToFolder(List<ReportExtFileItem> selectedFiles, bool considerPath, string folder, bool withSubFolder, int ignoreCharactersIndex)
		{
            CopyResult result = CopyResult.OK;

            if ((selectedFiles != null) && (selectedFiles.Count > 0))
            {
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    string destDir;
                    string destFileWithPath;
                    foreach (ReportExtFileItem item in selectedFiles)
                    {
                        destDir = folder;
                        destFileWithPath = "";
                        if (considerPath)
                        {
							// Paths no longer than the skipped prefix go straight into folder.
							if (ignoreCharactersIndex > 0 && item.OriginalPath.Length > ignoreCharactersIndex)
							{
								string shortenedPath = GetShortenedOriginalPathWithoutDrive(item.OriginalPath, ignoreCharactersIndex);
								// The shortened path is relative, so Path.Combine places it below
								// folder instead of replacing folder with a rooted path.
								destDir = Path.Combine(folder, shortenedPath);
								if (!Directory.Exists(destDir))
								{
									Directory.CreateDirectory(destDir);
								}
							}
                        }

                        destFileWithPath = Path.Combine(destDir, item.Name);

                        // Example: two customer files named "log.txt" go to "log.txt" and
                        // "1\log.txt", a third to "2\log.txt"; with no clash the directory already
                        // exists and CreateDirectory does nothing.
                        if (withSubFolder)
                        {
                            int count = 0;
                            string destDirIterative = destDir;
                            while (File.Exists(destFileWithPath))
                            {
                                count++;
                                destDirIterative = Path.Combine(destDir, count.ToString());
                                destFileWithPath = Path.Combine(destDirIterative, item.Name);
                            }
                            Directory.CreateDirectory(destDirIterative);
                        }

                        if (File.Exists(destFileWithPath))
                        {
                            destFileWithPath = Util.GetUniqueName(destFileWithPath);
                        }

                        if (string.IsNullOrEmpty(destFileWithPath))
                        { 
                            result = CopyResult.Failed;
                        }
                        else
                        {
                            // Overwrite is false, so an existing file makes the copy throw and the
                            // whole call returns Failed.
                            File.Copy(item.FileInfo.FullName, destFileWithPath, false);
                        }

                    }
                }
				catch (PathTooLongException)
				{
					result = CopyResult.PathLengthError;
				}
                catch (Exception)
                {
                    result = CopyResult.Failed;
                }
            }
            return result;
        }

		private string GetShortenedOriginalPathWithoutDrive(string originalPath, int ignoreCharactersIndex)
		{
			string result = "";
			// With the minimum prefix of 3 and a path starting with a backslash, only two
			// characters are cut, so "\\srv\dir" becomes "srv\dir"; otherwise "C:\a\b" with 5
			// becomes "b".
			if ( (ignoreCharactersIndex == 3) && originalPath.StartsWith("\\"))
			{
				result = originalPath.Substring(ignoreCharactersIndex - 1);
			}
			else
			{
				result = originalPath.Substring(ignoreCharactersIndex);
			}
			return result;
		}

        /// <summary>
        /// Calculates the maximum path and filename length of the current selected report items that shall be saved to a directory
        /// </summary>
        private bool GetMaxPathAndFilenameLength(List<ReportExtFileItem> selectedFiles, 
            int ignoreCharactersIndex, string folder, ref int maxPathLength, ref int maxFilenameLength)
		{
            // Follows the same target path rules as CopyItemsToFolder but only measures and
            // creates nothing; callers pass 0 for lists copied flat, so their directory is folder
            // itself.
            bool result = true;

            if (selectedFiles.Count > 0)
            {
                try
                {
                    string destDir;
                    string destFileWithPath;
                    foreach (ReportExtFileItem item in selectedFiles)
                    {
                        destDir = folder;
                        destFileWithPath = "";
                        if (ignoreCharactersIndex > 0 && item.OriginalPath.Length > ignoreCharactersIndex)
						{
							string shortenedPath = GetShortenedOriginalPathWithoutDrive(item.OriginalPath, ignoreCharactersIndex);
							destDir = Path.Combine(folder, shortenedPath);
						}

                        destFileWithPath = Path.Combine(destDir, item.Name);

                        if (destDir.Length > maxPathLength)
                        {
                            maxPathLength = destDir.Length;
                        }
                        if (destFileWithPath.Length > maxFilenameLength)
                        {
                            maxFilenameLength = destFileWithPath.Length;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, such as characters Path.Combine rejects, makes the result
                    // false and the save ends with CopyResult.Failed.
                    result = false;
                }
            }
            return result;
		}

        private CopyResult DoSaveToFolder(List<ReportExtFileItem> selectedProductFilesWithTree, List<ReportExtFileItem> selectedProductFilesWithoutTree,
            List<ReportExtFileItem> selectedInternalFiles, List<ReportExtFileItem> selectedCustomerFiles, string folder, int ignoreCharactersIndex)
        {
            // Creates the target first so even an all-empty selection leaves a folder; the four
            // lists are copied in order and the first non-OK result skips the rest.
            Directory.CreateDirectory(folder);

			CopyResult result = CopyItemsToFolder(selectedProductFilesWithTree, true, folder, false, ignoreCharactersIndex);
            if (result == CopyResult.OK)
            {
                result = CopyItemsToFolder(selectedProductFilesWithoutTree, false, folder, false, ignoreCharactersIndex);
            }

            if (result == CopyResult.OK)
            {
                result = CopyItemsToFolder(selectedInternalFiles, false, folder, false, ignoreCharactersIndex);
            }

            if ((result == CopyResult.OK) && (selectedCustomerFiles != null) && (selectedCustomerFiles.Count > 0))
            {
                // Customer files go to their own subfolder, which gets a unique name if it already
                // exists.
                string customerFolder = Path.Combine(folder, DirectoryAndFiles.CustomerFilesSubFolderName);
                if (Directory.Exists(customerFolder))
                {
                    customerFolder = Util.GetUniqueDirectoryName(customerFolder);
                }
                result = CopyItemsToFolder(selectedCustomerFiles, false, customerFolder, true, ignoreCharactersIndex);
            }

            if (result != CopyResult.OK)
            {
                // Deletes the whole target tree on failure, which lets the caller retry under
                // another folder name without leftovers.
                Directory.Delete(folder, true);
            }
            return result;
        }


        /// <summary>
        /// starts the zip compression either in Background or in Main thread
        /// </summary>
        private ZippingResult DoZipping(string zipfile)
        { 
            // With a form attached outside silent mode, the worker zips while the modal progress
            // dialog blocks here; the completion handler closes it, and the result read after
            // ShowDialog returns is whatever that handler stored, or Cancel if the dialog closed
            // first.
            if (!mSilentMode && (mUsedForm != null))
            {
                mZippingResult = ZippingResult.Cancel;
                mZipFileStarter.RunWorkerAsync(zipfile);
                mProgressBarWindow = new ProgressBarWindow();
                mProgressBarWindow.ShowDialog(mUsedForm);
                mProgressBarWindow.Dispose();
                mProgressBarWindow = null; // also indicator for cancel in BackgroundWorker process
                return mZippingResult; 
            }
            // Synchronous path used in silent mode or without a form; success needs both a true
            // result and the zip file on disk.
            bool result = ZIPWrapper.TryZipFile(zipfile, ReportTreeItems, Password, mCurrentCodePageUsed, ReportGenerator.Instance.Comment);
            if (result && File.Exists(zipfile))
            {
                return ZippingResult.OK;
            }
            else
            {
                return ZippingResult.Failed;
            }
        }

        /// <summary>
        /// performs dowork functionallity for compression for background thread
        /// </summary>
        private void mZipFileStarter_DoWork(Object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread with the zip path passed to RunWorkerAsync, and reports
            // success the same way as the synchronous path.
            string zipfile = (string)e.Argument;
            bool result = ZIPWrapper.TryZipFile(zipfile, ReportTreeItems, Password, mCurrentCodePageUsed, ReportGenerator.Instance.Comment);
            if (result && File.Exists(zipfile))
            {
                e.Result = true;
            }
            else
            {
                e.Result = false;
            }
        }

        /// <summary>
        /// Handle zip compression result and Close Progress bar of background operation.
        /// </summary>
        private void mZipFileStarter_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread; closing the progress window ends ShowDialog in DoZipping, and
            // if the dialog is already gone the stored result is simply not read for that run.
            mZippingResult = ((bool)e.Result) ? ZippingResult.OK : ZippingResult.Failed;
            if (mProgressBarWindow != null)
            {
                mProgressBarWindow.Close();
            }
        }

    }
}

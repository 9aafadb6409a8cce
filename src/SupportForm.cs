/*
 * The main window: shows the report's files as a checkable tree beside the contact-data and
 * problem-description fields, and lets the user add customer files, choose the password and a
 * subsidiary, save or send the report, save its files to a folder and view a file. The form hands
 * its fields to the controller before every save or send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using DevExpress.XtraTreeList.Columns;
using SupportHelper.Resources;
using Vector.SupportAssistant;

namespace SupportHelper
{
  //============================================================================
  /// <summary>
  /// Main window of the support assistant
  /// </summary>
  //============================================================================
  internal class SupportForm : Form
  {
    #region Members
    private System.ComponentModel.IContainer  mComponents;
    private SupportController                 mController;
    /// <summary>
    /// Short names of the offered subsidiaries, in the order of mCbSubsidiary's items.
    /// </summary>
    private List<string>                      mSubsidiaryKeys = new List<string>();

    private Label                 mLblFiles;
    private SupportHelperTreelist mTreeList;
    private TreeListColumn        mColName;
    private TreeListColumn        mColFileSize;
    private TreeListColumn        mColModificationDate;
    private Button                mBtnAddFiles;
    private Button                mBtnSaveSelectedFiles;
    private Label                 mLblContactData;
    private RichTextBox           mRtbContactData;
    private Label                 mLblProblemDescription;
    private RichTextBox           mRtbProblemDescription;
    private GroupBox              mGrpPassword;
    private RadioButton           mRbDefaultPassword;
    private RadioButton           mRbOwnPassword;
    private TextBox               mTbPassword;
    private Label                 mLblSubsidiary;
    private ComboBox              mCbSubsidiary;
    private Button                mBtnSend;
    private Button                mBtnSave;
    private Button                mBtnSaveToFolder;
    private Button                mBtnClose;
    private ToolTip               mToolTip;
    #endregion

    #region Constructor/Destructor

    //==========================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    //==========================================================================
    internal SupportForm(ref SupportController controller, string providerAssembly, SupportReason reason,
                         DateTime supportTime, bool applicationMode)
    {
      InitializeComponent();

      mController          = controller;
      mController.UsedForm = this;
      this.Text            = GlobalStringResources.Caption + "- " + ReportGenerator.Instance.ProductShortName;

      mTreeList.IsTestBenchMode = applicationMode;
      mTreeList.CreateBindingList();
      FillTree();

      mRtbContactData.ExtendWithContextMenu();
      mRtbProblemDescription.ExtendWithContextMenu();
      mRtbContactData.Text        = mController.ContactData;
      mRtbProblemDescription.Text = mController.ProblemDescription;

      mToolTip.SetToolTip(mBtnAddFiles, GlobalStringResources.AddCustomFilesToolTip);
      FillSubsidiaries();

      // raised off the UI thread when the provider has added items
      mController.SupportTreeItemsAdded += mController_SupportTreeItemsAdded;
    }
    #endregion Constructor/Destructor

    #region private methods

    //==========================================================================
    /// <summary>
    /// Adds the root items of the report and their children to the tree; items that are shown
    /// already keep their check marks.
    /// </summary>
    //==========================================================================
    private void FillTree()
    {
      foreach (CategorizedReportTreeItem item in mController.ReportTreeItems)
      {
        if (item.ParentId == -1)
        {
          mTreeList.AddSupportItem(item.ReportTreeItem, item.Category, mController.UseDefaultLanguage);
        }
      }
      mTreeList.RefreshParentCanCheck();
      mTreeList.RefreshParentCheckedState();
      mTreeList.ExpandAll();
    }

    //==========================================================================
    /// <summary>
    /// Offers the provider's subsidiaries with the default one chosen, or hides the choice
    /// </summary>
    //==========================================================================
    private void FillSubsidiaries()
    {
      IDictionary<string, string> subsidiaries;
      string defaultSubsidiary;
      if (ReportGenerator.Instance.GetSpecificSubsidiaries(out subsidiaries, out defaultSubsidiary) && subsidiaries != null)
      {
        foreach (KeyValuePair<string, string> subsidiary in subsidiaries)
        {
          mSubsidiaryKeys.Add(subsidiary.Key);
          mCbSubsidiary.Items.Add(subsidiary.Value);
        }
        mCbSubsidiary.SelectedIndex = Math.Max(0, mSubsidiaryKeys.IndexOf(defaultSubsidiary));
      }
      mLblSubsidiary.Visible = mSubsidiaryKeys.Count > 0;
      mCbSubsidiary.Visible  = mSubsidiaryKeys.Count > 0;
    }

    //==========================================================================
    /// <summary>
    /// Hands the fields of the window to the controller
    /// </summary>
    //==========================================================================
    private void UpdateController()
    {
      mController.ContactData        = mRtbContactData.Text;
      mController.ProblemDescription = mRtbProblemDescription.Text;
      mController.UseDefaultPassword = mRbDefaultPassword.Checked;
      mController.Password           = mRbDefaultPassword.Checked ? ZIPWrapper.DefaultPassword : mTbPassword.Text;
    }

    //==========================================================================
    /// <summary>
    /// Lets the user choose a folder, starting at the given one
    /// </summary>
    //==========================================================================
    private bool ChooseFolder(ref string folder)
    {
      using (FolderBrowserDialog dialog = new FolderBrowserDialog())
      {
        dialog.SelectedPath = folder;
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
          return false;
        }
        folder = dialog.SelectedPath;
        return true;
      }
    }

    private void mBtnAddFiles_Click(object sender, EventArgs e)
    {
      using (OpenFileDialog dialog = new OpenFileDialog())
      {
        dialog.Filter      = GlobalStringResources.AllFilesFilter;
        dialog.Multiselect = true;
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
          return;
        }
        mController.AddCustomerFiles(dialog.FileNames);
      }
      foreach (CategorizedReportTreeItem item in mController.ReportTreeItems)
      {
        if (item.Category == ReportFileCategory.CustomerFile && item.ReportTreeItem is SupportGroupItem)
        {
          mTreeList.AddSupportItem(item.ReportTreeItem, ReportFileCategory.CustomerFile, mController.UseDefaultLanguage);
        }
      }
      mTreeList.RefreshParentCanCheck();
      mTreeList.RefreshParentCheckedState();
      mTreeList.ExpandAll();
    }

    private void mBtnSave_Click(object sender, EventArgs e)
    {
      using (SaveFileDialog dialog = new SaveFileDialog())
      {
        dialog.Filter           = GlobalStringResources.ZipFilterSave;
        dialog.FileName         = mController.ReportName;
        dialog.InitialDirectory = DirectoryAndFiles.ReportStoreDirectory;
        dialog.AddExtension     = false;
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
          return;
        }
        // the program opens only files with the report extension
        string fileName = dialog.FileName;
        if (!fileName.ToLower().EndsWith(GlobalStringResources.ReportFileExtension))
        {
          fileName += GlobalStringResources.ReportFileExtension;
        }
        UpdateController();
        if (mController.UpdateCustomerInfoAndCreateZipFile(fileName))
        {
          DirectoryAndFiles.ReportStoreDirectory = fileName;
        }
      }
    }

    private void mBtnSaveToFolder_Click(object sender, EventArgs e)
    {
      UpdateController();
      string folder = DirectoryAndFiles.ReportStoreDirectory;
      while (ChooseFolder(ref folder))
      {
        CopyResult result = mController.UpdateCustomerInfoAndSaveToFolder(ref folder);
        if (result == CopyResult.OK)
        {
          break;
        }
        using (AlternativeCopyDialog dialog = new AlternativeCopyDialog())
        {
          if (dialog.ShowDialog(this) != DialogResult.OK || !dialog.SetNewPath)
          {
            break;
          }
        }
        folder = DirectoryAndFiles.ReportStoreDirectory;
      }
    }

    private void mBtnSaveSelectedFiles_Click(object sender, EventArgs e)
    {
      mController.SelectedFiles.Clear();
      foreach (SupportItemPresenter item in mTreeList.SelectedChildItems)
      {
        mController.SelectedFiles.Add(item.ReportFileItem);
      }
      string folder = DirectoryAndFiles.ReportStoreDirectory;
      if (ChooseFolder(ref folder))
      {
        UpdateController();
        mController.UpdateCustomerInfoAndSaveSelectedFilesToFolder(folder, mController.SelectedFiles);
      }
    }

    private void mBtnSend_Click(object sender, EventArgs e)
    {
      UpdateController();
      string subsidiary = mCbSubsidiary.SelectedIndex >= 0 ? mSubsidiaryKeys[mCbSubsidiary.SelectedIndex] : "";
      mController.SendReport(subsidiary, Handle);
    }

    private void mBtnClose_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void mRbOwnPassword_CheckedChanged(object sender, EventArgs e)
    {
      mTbPassword.Enabled = mRbOwnPassword.Checked;
    }

    //==========================================================================
    /// <summary>
    /// Opens a double-clicked file with the system's program for it
    /// </summary>
    //==========================================================================
    private void mTreeList_DoubleClicked(object sender, EventArgs e)
    {
      SupportItemPresenter item = mTreeList.SelectedChildItem;
      if (!mTreeList.IsClickedOnDataRow(e) || !mTreeList.CanShowSupportFile(item))
      {
        return;
      }
      try
      {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
          Process.Start("xdg-open", "\"" + item.FileInfo.FullName + "\"");
        }
        else
        {
          Process.Start(item.FileInfo.FullName);
        }
      }
      catch (Exception)
      {
        ErrorMessage.ShowErrorMessage(string.Format(GlobalStringResources.OpenErrorNotepad, item.FileInfo.FullName));
      }
    }

    private void mController_SupportTreeItemsAdded(object sender, EventArgs e)
    {
      if (IsHandleCreated)
      {
        BeginInvoke(new MethodInvoker(RefreshReport));
      }
    }

    //==========================================================================
    /// <summary>
    /// Reads the report anew with the customer items shown and fills the tree again
    /// </summary>
    //==========================================================================
    private void RefreshReport()
    {
      List<ReportTreeItem> customerItems = new List<ReportTreeItem>();
      foreach (CategorizedReportTreeItem item in mController.ReportTreeItems)
      {
        if (item.Category == ReportFileCategory.CustomerFile)
        {
          customerItems.Add(item.ReportTreeItem);
        }
      }
      mController.UpdateReport(customerItems);
      FillTree();
    }
    #endregion private methods

    #region Windows Form Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && mComponents != null)
      {
        mComponents.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      mComponents = new System.ComponentModel.Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(SupportForm));
      this.mLblFiles = new System.Windows.Forms.Label();
      this.mTreeList = new SupportHelper.SupportHelperTreelist();
      this.mColName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
      this.mColFileSize = new DevExpress.XtraTreeList.Columns.TreeListColumn();
      this.mColModificationDate = new DevExpress.XtraTreeList.Columns.TreeListColumn();
      this.mBtnAddFiles = new System.Windows.Forms.Button();
      this.mBtnSaveSelectedFiles = new System.Windows.Forms.Button();
      this.mLblContactData = new System.Windows.Forms.Label();
      this.mRtbContactData = new System.Windows.Forms.RichTextBox();
      this.mLblProblemDescription = new System.Windows.Forms.Label();
      this.mRtbProblemDescription = new System.Windows.Forms.RichTextBox();
      this.mGrpPassword = new System.Windows.Forms.GroupBox();
      this.mRbDefaultPassword = new System.Windows.Forms.RadioButton();
      this.mRbOwnPassword = new System.Windows.Forms.RadioButton();
      this.mTbPassword = new System.Windows.Forms.TextBox();
      this.mLblSubsidiary = new System.Windows.Forms.Label();
      this.mCbSubsidiary = new System.Windows.Forms.ComboBox();
      this.mBtnSend = new System.Windows.Forms.Button();
      this.mBtnSave = new System.Windows.Forms.Button();
      this.mBtnSaveToFolder = new System.Windows.Forms.Button();
      this.mBtnClose = new System.Windows.Forms.Button();
      this.mToolTip = new System.Windows.Forms.ToolTip(mComponents);
      this.mGrpPassword.SuspendLayout();
      this.SuspendLayout();
      //
      // mLblFiles
      //
      resources.ApplyResources(this.mLblFiles, "mLblFiles");
      this.mLblFiles.Name = "mLblFiles";
      //
      // mTreeList
      //
      this.mColName.FieldName = "Name";
      resources.ApplyResources(this.mColName, "mColName");
      this.mColFileSize.FieldName = "FileSize";
      resources.ApplyResources(this.mColFileSize, "mColFileSize");
      this.mColModificationDate.FieldName = "ModificationDate";
      resources.ApplyResources(this.mColModificationDate, "mColModificationDate");
      this.mTreeList.Columns.AddRange(new TreeListColumn[] { this.mColName, this.mColFileSize, this.mColModificationDate });
      this.mTreeList.KeyFieldName = "ID";
      this.mTreeList.ParentFieldName = "ParentID";
      resources.ApplyResources(this.mTreeList, "mTreeList");
      this.mTreeList.Name = "mTreeList";
      this.mTreeList.DoubleClicked += new System.EventHandler(this.mTreeList_DoubleClicked);
      //
      // mBtnAddFiles
      //
      resources.ApplyResources(this.mBtnAddFiles, "mBtnAddFiles");
      this.mBtnAddFiles.Name = "mBtnAddFiles";
      this.mBtnAddFiles.UseVisualStyleBackColor = true;
      this.mBtnAddFiles.Click += new System.EventHandler(this.mBtnAddFiles_Click);
      //
      // mBtnSaveSelectedFiles
      //
      resources.ApplyResources(this.mBtnSaveSelectedFiles, "mBtnSaveSelectedFiles");
      this.mBtnSaveSelectedFiles.Name = "mBtnSaveSelectedFiles";
      this.mBtnSaveSelectedFiles.UseVisualStyleBackColor = true;
      this.mBtnSaveSelectedFiles.Click += new System.EventHandler(this.mBtnSaveSelectedFiles_Click);
      //
      // mLblContactData
      //
      resources.ApplyResources(this.mLblContactData, "mLblContactData");
      this.mLblContactData.Name = "mLblContactData";
      //
      // mRtbContactData
      //
      resources.ApplyResources(this.mRtbContactData, "mRtbContactData");
      this.mRtbContactData.Name = "mRtbContactData";
      //
      // mLblProblemDescription
      //
      resources.ApplyResources(this.mLblProblemDescription, "mLblProblemDescription");
      this.mLblProblemDescription.Name = "mLblProblemDescription";
      //
      // mRtbProblemDescription
      //
      resources.ApplyResources(this.mRtbProblemDescription, "mRtbProblemDescription");
      this.mRtbProblemDescription.Name = "mRtbProblemDescription";
      //
      // mGrpPassword
      //
      this.mGrpPassword.Controls.Add(this.mRbDefaultPassword);
      this.mGrpPassword.Controls.Add(this.mRbOwnPassword);
      this.mGrpPassword.Controls.Add(this.mTbPassword);
      resources.ApplyResources(this.mGrpPassword, "mGrpPassword");
      this.mGrpPassword.Name = "mGrpPassword";
      this.mGrpPassword.TabStop = false;
      //
      // mRbDefaultPassword
      //
      resources.ApplyResources(this.mRbDefaultPassword, "mRbDefaultPassword");
      this.mRbDefaultPassword.Checked = true;
      this.mRbDefaultPassword.Name = "mRbDefaultPassword";
      this.mRbDefaultPassword.TabStop = true;
      this.mRbDefaultPassword.UseVisualStyleBackColor = true;
      //
      // mRbOwnPassword
      //
      resources.ApplyResources(this.mRbOwnPassword, "mRbOwnPassword");
      this.mRbOwnPassword.Name = "mRbOwnPassword";
      this.mRbOwnPassword.UseVisualStyleBackColor = true;
      this.mRbOwnPassword.CheckedChanged += new System.EventHandler(this.mRbOwnPassword_CheckedChanged);
      //
      // mTbPassword
      //
      resources.ApplyResources(this.mTbPassword, "mTbPassword");
      this.mTbPassword.Enabled = false;
      this.mTbPassword.Name = "mTbPassword";
      this.mTbPassword.UseSystemPasswordChar = true;
      //
      // mLblSubsidiary
      //
      resources.ApplyResources(this.mLblSubsidiary, "mLblSubsidiary");
      this.mLblSubsidiary.Name = "mLblSubsidiary";
      //
      // mCbSubsidiary
      //
      this.mCbSubsidiary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.mCbSubsidiary, "mCbSubsidiary");
      this.mCbSubsidiary.Name = "mCbSubsidiary";
      //
      // mBtnSend
      //
      resources.ApplyResources(this.mBtnSend, "mBtnSend");
      this.mBtnSend.Name = "mBtnSend";
      this.mBtnSend.UseVisualStyleBackColor = true;
      this.mBtnSend.Click += new System.EventHandler(this.mBtnSend_Click);
      //
      // mBtnSave
      //
      resources.ApplyResources(this.mBtnSave, "mBtnSave");
      this.mBtnSave.Name = "mBtnSave";
      this.mBtnSave.UseVisualStyleBackColor = true;
      this.mBtnSave.Click += new System.EventHandler(this.mBtnSave_Click);
      //
      // mBtnSaveToFolder
      //
      resources.ApplyResources(this.mBtnSaveToFolder, "mBtnSaveToFolder");
      this.mBtnSaveToFolder.Name = "mBtnSaveToFolder";
      this.mBtnSaveToFolder.UseVisualStyleBackColor = true;
      this.mBtnSaveToFolder.Click += new System.EventHandler(this.mBtnSaveToFolder_Click);
      //
      // mBtnClose
      //
      resources.ApplyResources(this.mBtnClose, "mBtnClose");
      this.mBtnClose.Name = "mBtnClose";
      this.mBtnClose.UseVisualStyleBackColor = true;
      this.mBtnClose.Click += new System.EventHandler(this.mBtnClose_Click);
      //
      // SupportForm
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.mLblFiles);
      this.Controls.Add(this.mTreeList);
      this.Controls.Add(this.mBtnAddFiles);
      this.Controls.Add(this.mBtnSaveSelectedFiles);
      this.Controls.Add(this.mLblContactData);
      this.Controls.Add(this.mRtbContactData);
      this.Controls.Add(this.mLblProblemDescription);
      this.Controls.Add(this.mRtbProblemDescription);
      this.Controls.Add(this.mGrpPassword);
      this.Controls.Add(this.mLblSubsidiary);
      this.Controls.Add(this.mCbSubsidiary);
      this.Controls.Add(this.mBtnSend);
      this.Controls.Add(this.mBtnSave);
      this.Controls.Add(this.mBtnSaveToFolder);
      this.Controls.Add(this.mBtnClose);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.Name = "SupportForm";
      this.mGrpPassword.ResumeLayout(false);
      this.mGrpPassword.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion Windows Form Designer generated code
  }
}

/*
 * Asks how to go on after a file copy has failed: choose a new folder or cancel, with a flat copy
 * as a further outcome. Each handler sets DialogResult before closing, so the caller of ShowDialog
 * reads the result first and then SetNewPath. Enter triggers the choose-folder button and Escape
 * the cancel button. SetNewPath is true only after the choose-folder button and stays false on
 * cancel or when the window is closed any other way.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SupportHelper
{
  //============================================================================
  /// <summary>
  /// Dialog will be displayed, if system.io.file copy failed
  /// </summary>
  //============================================================================
  public class AlternativeCopyDialog : Form
  {
    #region Members

    private System.ComponentModel.IContainer      components;
    private System.Windows.Forms.Label label1;

    private System.Windows.Forms.Button mBtnChooseFolder;
    private System.Windows.Forms.Button mBtnCancel;

    /// <summary>
    /// Defaults to false, so it only becomes true through mBtnChooseFolder_Click.
    /// </summary>
    private bool                                  mSetNewPath;

    #endregion

    #region Constructor/Destructor

    //==========================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    //==========================================================================
    public AlternativeCopyDialog()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    #endregion Constructor/Destructor

    #region private methods

    //==========================================================================
    /// <summary>
    /// Closes the dialog to choose a new folder
    /// </summary>
    //==========================================================================
    private void mBtnChooseFolder_Click(object sender, EventArgs e)
    {
      DialogResult  = DialogResult.OK;
      mSetNewPath   = true;
      Close();
    }

    //==========================================================================
    /// <summary>
    /// Closes the dialog without a new path
    /// </summary>
    //==========================================================================
    private void mBtnUseFlatCopy_Click(object sender, EventArgs e)
    {
      // Gives the same OK result as choosing a folder; only SetNewPath tells the two apart.
      DialogResult    = DialogResult.OK;
      mSetNewPath     = false;
      Close();
    }

    //==========================================================================
    /// <summary>
    /// Cancels the dialog
    /// </summary>
    //==========================================================================
    private void mBtnCancel_Click(object sender, EventArgs e)
    {
      // The button's own DialogResult is Cancel as well, so the outcome is Cancel either way.
      DialogResult    = DialogResult.Cancel;
      Close();
    }
    #endregion private methods

    #region public properties

    //==========================================================================
    /// <summary>
    /// True if a new path should be set for the support framework data
    /// </summary>
    //==========================================================================
    public bool SetNewPath
    {
      // Meaningful only when the dialog returned OK.
      get
      {
        return mSetNewPath;
      }
    }
    #endregion public properties

    #region Windows Form Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(AlternativeCopyDialog));
      this.label1 = new System.Windows.Forms.Label();
      this.mBtnChooseFolder = new System.Windows.Forms.Button();
      this.mBtnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      //
      // label1
      //
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      //
      // mBtnChooseFolder
      //
      resources.ApplyResources(this.mBtnChooseFolder, "mBtnChooseFolder");
      this.mBtnChooseFolder.Name = "mBtnChooseFolder";
      this.mBtnChooseFolder.UseVisualStyleBackColor = true;
      this.mBtnChooseFolder.Click += new System.EventHandler(this.mBtnChooseFolder_Click);
      //
      // mBtnCancel
      //
      resources.ApplyResources(this.mBtnCancel, "mBtnCancel");
      this.mBtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.mBtnCancel.Name = "mBtnCancel";
      this.mBtnCancel.UseVisualStyleBackColor = true;
      this.mBtnCancel.Click += new System.EventHandler(this.mBtnCancel_Click);
      //
      // AlternativeCopyDialog
      //
      this.AcceptButton = this.mBtnChooseFolder;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.mBtnCancel;
      this.Controls.Add(this.mBtnCancel);
      this.Controls.Add(this.mBtnChooseFolder);
      this.Controls.Add(this.label1);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AlternativeCopyDialog";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.ResumeLayout(false);
    }
    #endregion Windows Form Designer generated code
  }
}

/*
 * Shows an error notice with an icon, explanation texts and the given version. It returns OK from
 * the Support button or Cancel from the Close button through their DialogResult settings, and a
 * paint handler draws a gray line along the bottom of the white text panel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SupportHelper
{
  //============================================================================
  /// <summary>
  /// Dialog will be displayed, if fatal error occured
  /// </summary>
  //============================================================================
  public class AssertionDialog : Form
  {
    #region Members
    private System.ComponentModel.Container     mComponents = null;
    private Button                              mBtnSupport;
    private Button                              mBtnClose;
    private Panel                               mBorderPanel;
    private Label                               mLblVersion;
    private Label                               mLblExcuseText;
    private Label                               mLblPleaseText1;
    private PictureBox                          mPicError;

    #endregion

    #region Constructor/Destructor

    //==========================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    //==========================================================================
    public AssertionDialog(string caption, string version)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Caption and version set here replace the texts that InitializeComponent loaded from
      // resources.
      this.Text                       = caption;
      mLblVersion.Text                = version;
    }
    #endregion Constructor/Destructor

    #region private methods

    //==========================================================================
    /// <summary>
    /// To draw a bottom border for the panel
    /// </summary>
    //==========================================================================
    private void mPanel_Paint(object sender, PaintEventArgs e)
    {
      var clipRectangle = e.ClipRectangle;
      // Only repaints whose clip region reaches the panel's bottom draw the line, and only across
      // the clip width; with the 94-pixel-high panel the line lies at y 93, the last pixel row.
      if (clipRectangle.Bottom == mBorderPanel.ClientRectangle.Bottom)
      {
        e.Graphics.DrawLine(Pens.DarkGray, new Point(e.ClipRectangle.Left,
          e.ClipRectangle.Bottom - 1), new Point(e.ClipRectangle.Right, e.ClipRectangle.Bottom - 1));
      }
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
      ComponentResourceManager resources = new ComponentResourceManager(typeof(AssertionDialog));
      this.mBtnSupport = new System.Windows.Forms.Button();
      this.mBtnClose = new System.Windows.Forms.Button();
      this.mBorderPanel = new System.Windows.Forms.Panel();
      this.mPicError = new System.Windows.Forms.PictureBox();
      this.mLblPleaseText1 = new System.Windows.Forms.Label();
      this.mLblExcuseText = new System.Windows.Forms.Label();
      this.mLblVersion = new System.Windows.Forms.Label();
      this.mBorderPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.mPicError)).BeginInit();

      this.SuspendLayout();
      //
      // mBtnSupport
      //
      resources.ApplyResources(this.mBtnSupport, "mBtnSupport");
      this.mBtnSupport.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.mBtnSupport.Name = "mBtnSupport";
      this.mBtnSupport.UseVisualStyleBackColor = true;
      //
      // mBtnClose
      //
      resources.ApplyResources(this.mBtnClose, "mBtnClose");
      this.mBtnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.mBtnClose.Name = "mBtnClose";
      this.mBtnClose.UseVisualStyleBackColor = true;
      //
      // mBorderPanel
      //
      this.mBorderPanel.BackColor = System.Drawing.Color.White;
      this.mBorderPanel.Controls.Add(this.mPicError);
      this.mBorderPanel.Controls.Add(this.mLblPleaseText1);
      this.mBorderPanel.Controls.Add(this.mLblExcuseText);
      this.mBorderPanel.Controls.Add(this.mLblVersion);
      resources.ApplyResources(this.mBorderPanel, "mBorderPanel");
      this.mBorderPanel.Name = "mBorderPanel";
      this.mBorderPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.mPanel_Paint);
      //
      // mPicError
      //
      this.mPicError.Image = global::SupportHelper.Properties.Resources.error;
      resources.ApplyResources(this.mPicError, "mPicError");
      this.mPicError.Name = "mPicError";
      this.mPicError.TabStop = false;
      //
      // mLblPleaseText1
      //
      resources.ApplyResources(this.mLblPleaseText1, "mLblPleaseText1");
      this.mLblPleaseText1.Name = "mLblPleaseText1";
      //
      // mLblExcuseText
      //
      resources.ApplyResources(this.mLblExcuseText, "mLblExcuseText");
      this.mLblExcuseText.Name = "mLblExcuseText";
      //
      // mLblVersion
      //
      resources.ApplyResources(this.mLblVersion, "mLblVersion");
      this.mLblVersion.Name = "mLblVersion";
      //
      // AssertionDialog
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.mBorderPanel);
      this.Controls.Add(this.mBtnClose);
      this.Controls.Add(this.mBtnSupport);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AssertionDialog";
      this.ShowIcon = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.mBorderPanel.ResumeLayout(false);
      this.mBorderPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.mPicError)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion Windows Form Designer generated code
  }
}

/*
 * Asks for a password in a masked text box and returns OK or Cancel through the buttons'
 * DialogResult; Enter accepts. The caller may prefill Password before showing the dialog and reads
 * it after the dialog closes.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace SupportHelper
{
  //============================================================================
  /// <summary>
  /// Dialog to enter a password
  /// </summary>
  //============================================================================
  internal class PasswordDialog : Form
  {
    #region Members
    private System.ComponentModel.Container  mComponents = null;

    private Label         mLbPassword;
    private TextBox       mTbPassword;
    private Button        mBtnCancel;
    private Button        mBtnOK;
    #endregion

    #region Constructor/Destructor

    //==========================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    //==========================================================================
    public PasswordDialog()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      // Replaces the resource caption with the tool's shared caption.
      this.Text = SupportHelper.Resources.GlobalStringResources.Caption;
    }
    #endregion Constructor/Destructor

    #region private properties

    //============================================================================
    /// <summary>
    /// The password
    /// </summary>
    //============================================================================
    internal string Password
    {
      get
      {
        // Returns the text as typed, which may be empty.
        return mTbPassword.Text;
      }
      set
      {
        mTbPassword.Text = value;
        // Selecting the prefilled text lets the first keystroke replace it.
        mTbPassword.SelectAll();
      }
    }

    #endregion private properties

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
      ComponentResourceManager resources = new ComponentResourceManager(typeof(PasswordDialog));
      this.mLbPassword = new System.Windows.Forms.Label();
      this.mTbPassword = new System.Windows.Forms.TextBox();
      this.mBtnCancel = new System.Windows.Forms.Button();
      this.mBtnOK = new System.Windows.Forms.Button();
      this.SuspendLayout();
      //
      // mLbPassword
      //
      resources.ApplyResources(this.mLbPassword, "mLbPassword");
      this.mLbPassword.Name = "mLbPassword";
      //
      // mTbPassword
      //
      resources.ApplyResources(this.mTbPassword, "mTbPassword");
      this.mTbPassword.Name = "mTbPassword";
      //
      // mBtnCancel
      //
      resources.ApplyResources(this.mBtnCancel, "mBtnCancel");
      this.mBtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.mBtnCancel.Name = "mBtnCancel";
      this.mBtnCancel.UseVisualStyleBackColor = true;
      //
      // mBtnOK
      //
      resources.ApplyResources(this.mBtnOK, "mBtnOK");
      this.mBtnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.mBtnOK.Name = "mBtnOK";
      this.mBtnOK.UseVisualStyleBackColor = true;
      //
      // PasswordDialog
      //
      this.AcceptButton = this.mBtnOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.mBtnOK);
      this.Controls.Add(this.mBtnCancel);
      this.Controls.Add(this.mTbPassword);
      this.Controls.Add(this.mLbPassword);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PasswordDialog";
      this.ShowIcon = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion Windows Form Designer generated code
  }
}

/*
 * Shows error message boxes with the tool's caption, an OK button and the error icon; the fatal
 * variant adds support contact lines below the text.
 */
using System;
using System.Windows.Forms;

namespace SupportHelper
{
  //============================================================================
  /// <summary>
  /// Displays message box
  /// </summary>
  //============================================================================
  internal class ErrorMessage
  {
    //==========================================================================
    /// <summary>
    /// Displays a erro message with info about a fatal error
    /// </summary>
    //==========================================================================
    internal static void ShowFatalErrorMessage(string msg = null)
    {
      // Null or empty text falls back to the general error message.
      if (string.IsNullOrEmpty(msg))
      {
        msg = Resources.GlobalStringResources.GeneralError;
      }

      // A blank line separates the message from the contact heading, which is followed on the next
      // line by the contact data.
      msg = msg + Environment.NewLine + Environment.NewLine + 
            Resources.GlobalStringResources.SupportContact + Environment.NewLine +
            Resources.GlobalStringResources.SupportContactData;

      ShowErrorMessage(msg);
    }

    //==========================================================================
    /// <summary>
    /// Displays a erro message
    /// </summary>
    //==========================================================================
    internal static void ShowErrorMessage(string msg)
    {
      MessageBox.Show(msg, SupportHelper.Resources.GlobalStringResources.Caption, 
        MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }
}

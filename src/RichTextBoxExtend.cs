/*
 * Gives a RichTextBox a context menu with localized Cut, Copy and Paste items that act directly on
 * that box.
 */
using System.Windows.Forms;
using SupportHelper.Resources;

namespace SupportHelper
{
  //Richtextbox copy, paste menu
  public static class RichTextBoxExtend
  {
    public static void ExtendWithContextMenu(this RichTextBox rtb)
    {
      ContextMenuStrip cms = new ContextMenuStrip();
      ToolStripMenuItem cut = new ToolStripMenuItem(GlobalStringResources.MenuCut, null, (sender, e) => rtb.Cut());
      ToolStripMenuItem copy = new ToolStripMenuItem(GlobalStringResources.MenuCopy, null, (sender, e) => rtb.Copy());
      ToolStripMenuItem paste = new ToolStripMenuItem(GlobalStringResources.MenuPaste, null, (sender, e) => rtb.Paste());
      cms.Items.Add(cut);
      cms.Items.Add(copy);
      cms.Items.Add(paste);
      rtb.ContextMenuStrip = cms;
      // The state is refreshed each time the menu opens: cut and copy need a selection, and paste
      // needs text on the clipboard.
      cms.Opening += (sender, e) =>
        { 
          bool selIsNull = string.IsNullOrEmpty(rtb.SelectedText); 
          cut.Enabled = !selIsNull; 
          copy.Enabled = !selIsNull;
          bool clipboardIsNull = string.IsNullOrEmpty(Clipboard.GetText());
          paste.Enabled = !clipboardIsNull;
        };
    }
  }
}

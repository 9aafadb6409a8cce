// Stand-in of the tree-list control library: the utility types (tooltips, appearance, draw state).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }

    /// <summary>
    /// Colors used to draw one cell.
    /// </summary>
    public class AppearanceObject
    {
        public Color ForeColor { get; set; }
    }

    /// <summary>
    /// What the tooltip shows for an object under the mouse: one target object and its text.
    /// </summary>
    public class ToolTipControlInfo
    {
        public ToolTipControlInfo(object obj, string text)
        {
            Object = obj;
            Text = text;
        }

        public object Object { get; private set; }

        public string Text { get; private set; }
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control selectedControl, Point controlMousePosition)
        {
            SelectedControl = selectedControl;
            ControlMousePosition = controlMousePosition;
        }

        public Control SelectedControl { get; private set; }

        public Point ControlMousePosition { get; private set; }

        public ToolTipControlInfo Info { get; set; }
    }

    /// <summary>
    /// Asks its handlers for the text of the object under the mouse and shows it as a tooltip,
    /// anew whenever the mouse reaches another object.
    /// </summary>
    public class XtraToolTipController
    {
        private readonly ToolTip mToolTip = new ToolTip();
        private object mActiveObject;

        public DefaultBoolean CloseOnClick { get; set; }

        public event EventHandler<ToolTipControllerGetActiveObjectInfoEventArgs> GetActiveObjectInfo;

        internal void ProcessMouseMove(Control control, Point position)
        {
            var args = new ToolTipControllerGetActiveObjectInfoEventArgs(control, position);
            if (GetActiveObjectInfo != null)
            {
                GetActiveObjectInfo(this, args);
            }
            if (args.Info == null || string.IsNullOrEmpty(args.Info.Text))
            {
                HideHint(control);
            }
            else if (!Equals(args.Info.Object, mActiveObject))
            {
                mActiveObject = args.Info.Object;
                mToolTip.Show(args.Info.Text, control, position.X + 12, position.Y + 18, 5000);
            }
        }

        internal void HideHint(Control control)
        {
            if (mActiveObject != null)
            {
                mActiveObject = null;
                mToolTip.Hide(control);
            }
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    public enum ObjectState
    {
        Normal,
        Disabled
    }

    /// <summary>
    /// Draw state of a painted element such as a check box.
    /// </summary>
    public class ObjectInfoArgs
    {
        public ObjectState State { get; set; }
    }
}

using System;
using System.Windows.Forms;

namespace SupportHelper
{
    /// <summary>
    /// Progress bar meant for long operation to show the user that Support Assistant has not crashed.
    /// </summary>
    public partial class ProgressBarWindow : Form
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProgressBarWindow()
        {
            InitializeComponent();
        }


    }
}

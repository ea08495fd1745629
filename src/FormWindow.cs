using System;
using System.Windows.Forms;

namespace IRC
{
    /// <summary>
    /// One view (console, channel or query) shown as an MDI child of MainForm. Its name is the
    /// view key that WindowControl looks it up by.
    /// </summary>
    public class FormWindow : Form
    {
        // True while the view's server connection, or its channel membership, is up.
        public bool			isActive;
        public bool			isFlashing;

        public FormWindow(string _Name, MainForm _mainForm)
        {
            this.Name		    = _Name;
            this.Font		    = _mainForm.Font;
            this.ShowInTaskbar	= false;
        }

        /// <summary>
        /// Mono leaves its MDI handlers on a window that Dock/Undock takes out of MainForm, and
        /// they fail on the window's moves and resizes. Those failures are let pass.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            try {
                base.OnLocationChanged(e);
            } catch (NullReferenceException) when (!this.IsMdiChild) {
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            try {
                base.OnSizeChanged(e);
            } catch (NullReferenceException) when (!this.IsMdiChild) {
            }
        }

        /// <summary>
        /// Mono repaints an MDI child's title bar only when the window's size changes.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (this.IsMdiChild && this.IsHandleCreated && this.WindowState == FormWindowState.Normal) {
                this.Width += 1;
                this.Width -= 1;
            }
        }

        /// <summary>
        /// The AcceptButton is MainForm's SendButton. Mono makes a form's AcceptButton its active
        /// control before clicking it, which fails for a button of another form, so Enter clicks
        /// it directly.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter && this.AcceptButton != null) {
                this.AcceptButton.PerformClick();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
    }
}

namespace TELRAVIK.UpdateService.UpdateView.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using TELRAVIK.UpdateService.Common;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;

    #region HyperlinkControl

    /// <summary>
    /// Control used to display an clickable hyperlink
    /// </summary>
    public class HyperlinkControl : LabelControl
    {
        #region members

        /// <summary>
        /// Occurs when the hyperlink is clicked
        /// </summary>
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Occurs when the hyperlink is clicked.")]
        public event EventHandler ClickHyperlink;

        #endregion

        /// <summary>
        /// Default CTor. Init the appearance so the text look like an hyperlink
        /// </summary>
        public HyperlinkControl()
        {
            // Reflection reaches the non-public "parentAppearance" field of AppearanceObject,
            // because the appearance has no public setter for its parent; a null result here would
            // make the later SetValue throw.
            var parentAppearanceField = typeof(AppearanceObject).GetField("parentAppearance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            AstDisposable.Create<AppearanceObject>(delegate (AppearanceObject parent)
            {
                // A new Font is built from the existing one so that family and size are kept and
                // only the underline style is added.
                parent.Font = new Font(parent.Font, FontStyle.Underline);
                parent.ForeColor = Color.Blue;
                // Setting the parent, rather than Appearance directly, leaves the control's own
                // Appearance values free to override the blue underlined look.
                parentAppearanceField.SetValue(this.Appearance, parent);
            });
        }

        #region overriden

        /// <summary>
        /// Used to raise the ClickHyperlink event if the mouse click occurs on the text label
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // The base handler runs first, so ordinary MouseClick subscribers are notified before
            // ClickHyperlink.
            base.OnMouseClick(e);

            if (e != null && e.Button == MouseButtons.Left)
            {
                // Only clicks inside the drawn text rectangle count, so a click on empty label
                // space raises no ClickHyperlink.
                if (this.ViewInfo.TextRect.Contains(e.Location))
                {
                    this.OnClickHyperlink(e);
                }
            }
        }

        /// <summary>
        /// Used to put the mouse cursor in Hand cursor when it hover the hyperlink
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e != null)
            {
                // The cursor is set before the base handler runs; Cursor.Current holds only until
                // Windows next sets the cursor, so it is reapplied on every move and press.
                this.UpdateCurrentCursor(e.Location);
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Uset to put the mouse cursor in Hand cursor when it is pressure when hover the hyperlink
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e != null)
            {
                this.UpdateCurrentCursor(e.Location);
            }

            base.OnMouseDown(e);
        }

        #endregion

        #region private

        /// <summary>
        /// Used to raise the ClickHyperlink event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnClickHyperlink(EventArgs e)
        {
            // With no subscribers the click is ignored.
            if (this.ClickHyperlink != null)
            {
                this.ClickHyperlink(this, e);
            }
        }

        private void UpdateCurrentCursor(Point location)
        {
            Cursor.Current = this.ViewInfo.TextRect.Contains(location) ? Cursors.Hand : this.DefaultCursor;
        }

        #endregion
    }

    #endregion
}

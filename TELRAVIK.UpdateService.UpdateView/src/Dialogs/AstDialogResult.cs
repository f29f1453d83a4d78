using System;
using System.Windows.Forms;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// The AstDialogResult is an immutable struct that represents the result
    /// of an AST dialog.  UpdateService dialogs that use this struct wish to convey
    /// their result as both a dialog button press, but also the checked state
    /// of their checkbox.  Some of our dialogs pass a reference to a boolean
    /// to store their checkbox state; however we found this style to be
    /// resource litigious.
    /// </summary>
    public struct AstDialogResult : IEquatable<AstDialogResult>
    {
        /// <summary>
        /// Get/set the <see cref="DialogResult"/> that represents the AST
        /// dialog's button clicked.
        /// </summary>
        public DialogResult Result { get; set; }

        /// <summary>
        /// Get/set our status of the checkbox being checked.  In the UpdateService,
        /// we only use this to represent dialogs that support a checkbox.  Some
        /// dialogs support a checkbox, but that doesn't necessarily mean the checkbox
        /// is present (eg. the dialog may actually not be the one with the checkbox).
        /// </summary>
        public bool CheckboxChecked { get; set; }

        /// <summary>
        /// A DialogResult can be implicitly cast to a <see cref="DialogResult"/>
        /// for convenience.
        /// </summary>
        /// <param name="dialogResult">The <see cref="AstDialogResult"/> to cast to a <see cref="DialogResult"/>.</param>
        public static implicit operator DialogResult(AstDialogResult dialogResult) => dialogResult.ToDialogResult();

        /// <summary>
        /// Convert this AstDialogResult to a DialogResult.  Only the DialogResult
        /// is preserved in the conversion.
        /// </summary>
        /// <returns>The <see cref="Result"/>.</returns>
        public DialogResult ToDialogResult() => Result;

        #region Equality

        /// <summary>
        /// Determine if this AstDialogResult is equal to another one.
        /// </summary>
        /// <param name="other">Other one, to determine equality against.</param>
        /// <returns>If the two instances are equal.</returns>
        public bool Equals(AstDialogResult other)
            => this.Result == other.Result &&
            this.CheckboxChecked == other.CheckboxChecked;

        /// <summary>
        /// Determine if this AstDialogResult is equal to some object.
        /// </summary>
        /// <param name="obj">An object to compare to this AstDialogResult.</param>
        /// <returns>If the two are equal.</returns>
        public override bool Equals(object obj)
        {
            // A boxed AstDialogResult is compared on both Result and CheckboxChecked, the same
            // rule as the typed Equals, == and !=. GetHashCode XORs the two hashes, so equal
            // values hash alike, though distinct values can collide. For example, OK (1) with
            // checked (1) and None (0) with unchecked (0) both hash to 0.
            if (obj is AstDialogResult)
            {
                return this.Equals((AstDialogResult)obj);
            }
            // For null or any other type, including a boxed DialogResult, this returns false. That
            // holds even though an AstDialogResult converts implicitly to DialogResult. Comparing
            // against a DialogResult with == uses that conversion and so checks Result only.
            return base.Equals(obj);
        }

        /// <summary>
        /// Determine if one AstDialogResult is equal to another one.
        /// </summary>
        /// <param name="that">One AstDialogResult, to determine if it is equal to an AstDialogResult.</param>
        /// <param name="other">Another AstDialogResult, to determine if it is equal to another.</param>
        /// <returns>If the two instances are equal.</returns>
        public static bool operator ==(AstDialogResult that, AstDialogResult other)
            => that.Equals(other);

        /// <summary>
        /// Determine if one AstDialogResult is not equal to another one.
        /// </summary>
        /// <param name="that">One AstDialogResult, to determine if it is equal to an AstDialogResult.</param>
        /// <param name="other">Another AstDialogResult, to determine if it is equal to another.</param>
        /// <returns>If the two instances are not equal.</returns>
        public static bool operator !=(AstDialogResult that, AstDialogResult other)
            => !that.Equals(other);

        /// <summary>
        /// Obtain a hashcode for this AstDialogResult.
        /// </summary>
        /// <returns>A unique hashcode.</returns>
        public override int GetHashCode()
            => Result.GetHashCode() ^
            CheckboxChecked.GetHashCode();

        #endregion
    }
}

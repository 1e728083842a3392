/*
 * A text box that tells its dialog whether the text bound to it failed to convert or validate.
 */
using System.Windows.Controls;

namespace Cyriza
{
    public class CyrizaTextBox : TextBox
    {
        /// <summary>
        /// True while the binding on this box holds a validation error, e.g. text that does not
        /// convert to the bound number.
        /// </summary>
        public bool IsInError
        {
            get { return Validation.GetHasError(this); }
        }
    }
}

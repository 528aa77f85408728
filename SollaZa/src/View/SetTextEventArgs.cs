using System;

namespace SollaZa.View
{
    /// <summary>
    /// Used to inform the view that the presenter wants it to set some text
    /// in the view
    /// </summary>
    public class SetTextEventArgs : EventArgs
    {
        /// <summary>
        /// The text
        /// </summary>
        public String Text { get; private set; }

        /// <summary>
        /// Is the text valid? The presenter should set this. By default, it
        /// is true. This will be set client-side, so the presenter needs to set a handler
        /// to set this after checking the Text.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// IsValid starts true, so the text counts as valid unless a handler sets it false on this
        /// shared instance.
        /// </summary>
        public SetTextEventArgs(String text)
        {
            Text = text;
            IsValid = true;
        }
    }
}

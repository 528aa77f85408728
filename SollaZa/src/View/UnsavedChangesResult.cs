namespace SollaZa.View
{
    /// <summary>
    /// The button picked in the unsaved changes box, numbered in the order of the
    /// saveChangesButtonText captions.
    /// </summary>
    public enum UnsavedChangesResult
    {
        Save = 0,
        DontSave = 1,
        Cancel = 2
    }
}

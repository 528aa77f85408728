namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// Members take the values 0, 1 and 2 in declaration order.
    /// </summary>
    public enum RSScreen
    {
        Setup,
        Recording,
        PostRecording
    }
}

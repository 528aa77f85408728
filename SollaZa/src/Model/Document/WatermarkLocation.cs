namespace SollaZa.Model.Document
{
    /// <summary>
    /// The corner the watermark is drawn in; the numbers equal those of ViewModel.Corner.
    /// </summary>
    public enum WatermarkLocation
    {
        TopLeft = 0,
        TopRight = 1,
        BottomRight = 2,
        BottomLeft = 3
    }
}

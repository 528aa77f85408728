namespace SollaZa.ViewModel
{
    /// <summary>
    /// A corner of the picture; the numbers equal those of WatermarkLocation, which it is cast to.
    /// </summary>
    public enum Corner
    {
        TopLeft = 0,
        TopRight = 1,
        BottomRight = 2,
        BottomLeft = 3
    }
}

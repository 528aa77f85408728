namespace SollaZa.Model.Document
{
    /// <summary>
    /// Saved by name, so renaming a member stops saved files from loading.
    /// </summary>
    public enum TemperatureScale
    {
        Celsius,
        Fahrenheit
    }
}

namespace LiveCharts.Geared
{
    /// <summary>
    /// How finely GearedValues thins its points: the pixel distance, or grid cell, that one kept
    /// point stands for (Low 10, Medium 5, High 2, Highest 1).
    /// </summary>
    public enum Quality
    {
        Low,
        Medium,
        High,
        Highest
    }
}

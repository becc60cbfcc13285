namespace LiveCharts.Geared
{
    /// <summary>
    /// Marks a collection of geared values, <see cref="GearedValues{T}"/>.
    /// </summary>
    public interface IGearedValues
    {
    }
}

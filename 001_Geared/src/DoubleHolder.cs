/// <summary>
/// Holds two doubles, First and Second, as plain get/set pairs with no checks or link between them.
/// </summary>
internal class DoubleHolder
{
    private double first;
    private double second;

    public double GetFirst()
    {
        return this.first;
    }
    public void SetFirst(double value)
    {
        this.first = value;
    }
    public double GetSecond()
    {
        return this.second;
    }
    public void SetSecond(double value)
    {
        this.second = value;
    }
}

/*
 * Two inspector attributes that carry a minimum, a maximum and display flags for a property
 * drawer; they hold data only, as on the Vector2 range fields above.
 */
using UnityEngine;

public class RangeIntAttribute : PropertyAttribute
{
    public int Min;
    /// <summary>
    /// The single constructor always sets Max, so the default of 1000 is always replaced.
    /// </summary>
    public int Max = 1000;
    public bool ShowEditRange;
    public bool ShowDebugValues;

    public RangeIntAttribute(int min, int max)
    {
        this.Min = min;
        this.Max = max;
    }
}


public class RangeDoubleAttribute : PropertyAttribute
{
    public double Min;
    /// <summary>
    /// The single constructor always sets Max, so the default of 1 is always replaced.
    /// </summary>
    public double Max = 1;
    public bool ShowEditRange;
    public bool ShowDebugValues;

    public RangeDoubleAttribute(double min, double max)
    {
        this.Min = min;
        this.Max = max;
    }
}

using Nest.Core.Util;
using UnityEngine;

/// <summary>
/// Returns a value between min and max
/// </summary>
[CreateAssetMenu(menuName = "Variables/Int (Range)")]
public class RangeIntVariable : IntVariable {

    [RangeInt(-100, 1000, ShowEditRange = true)]
    public Vector2 ValueRange;
    public override int Value {
        // Each read draws anew, and the floats are truncated. The upper bound is passed as y + 1.
        get { return RNG.Range((int)ValueRange.x, (int)ValueRange.y + 1); }
        // Setting pins both ends of the range to the given value.
        set { ValueRange = new Vector2(value, value); }
    }
}

/*
 * Asset that stores one int in a serialized field and returns it unchanged.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Variables/Int")]
public class StaticIntVariable : IntVariable {
    public int value;
    public override int Value {
        get { return value; }
        set { this.value = value; }
    }
}

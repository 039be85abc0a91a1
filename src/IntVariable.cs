/*
 * Base asset for an int whose subclasses decide how Value is read and stored.
 */
using UnityEngine;

public abstract class IntVariable : ScriptableObject {
    public abstract int Value { get; set; }
}

/*
 * Holds an int either inline as ConstantValue or in an IntVariable asset, and UseConstant picks
 * which one Value reads and writes.
 */
using System;
using UnityEngine;

[Serializable]
public class IntReference {
    public bool UseConstant = true;
    public int  ConstantValue;
    public IntVariable Variable;

	public
	IntReference() {}

    public IntReference(int value ) {
        UseConstant = true;
        ConstantValue = value;
    }

    public int Value {
        // With UseConstant false and no Variable assigned, both get and set throw.
        get { return UseConstant ? ConstantValue : Variable.Value; }
        set {
            if (UseConstant)
                ConstantValue = value;
            else
                Variable.Value = value;
        }
    }

    public static implicit operator int(IntReference reference) {
        return reference.Value;
    }
}

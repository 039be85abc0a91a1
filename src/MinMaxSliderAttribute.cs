/*
 * Attribute holding min and max bounds for a slider-style inspector field.
 */
using UnityEngine;

public class MinMaxSliderAttribute : PropertyAttribute {
  public readonly float max;
  public readonly float min;
  public MinMaxSliderAttribute(float min_, float max_) {
    this.min = min_;
    this.max = max_;
  }
}

/*
 * Makes a slider move in coarse steps under a controller. Each controller change is pushed a
 * further incrementValue in the same direction, then rounded to a multiple of incrementValue.
 * Other input only records the new value. It does nothing unless useBiggerSliderSteps is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderNavigation : MonoBehaviour
{
    [SerializeField]
    private bool useBiggerSliderSteps = false;

    [SerializeField]
    private int incrementValue = 10;

    private Slider slider;

    private float lastValue;

    private bool isUpdatingValue;

    private void Awake()
    {
        slider = GetComponent<Slider>();
    }

    private void OnEnable()
    {
        lastValue = slider.value;
        slider.onValueChanged.AddListener(OnSliderValueChanged);
    }
    
    private void OnDisable()
    {
        slider.onValueChanged.RemoveListener(OnSliderValueChanged);
    }

    public void OnSliderValueChanged(float newValue)
    {
        // The flag stops the change event raised by the write below from stepping the slider a
        // second time.
        if (isUpdatingValue || !useBiggerSliderSteps)
            return;

        if (PersistentInputManager.IsControllerActive)
        {
            if (lastValue > newValue)
                newValue = newValue - incrementValue;
            else
                newValue = newValue + incrementValue;

            // With a step of 10, moving up from 50 to 51 gives 61, which rounds to 60. Moving down
            // from 50 to 49 gives 39, which rounds to 40.
            var roundedValue = Mathf.RoundToInt(newValue / (float)incrementValue) * incrementValue;

            isUpdatingValue = true;
            slider.value = roundedValue;
            lastValue = roundedValue;
            isUpdatingValue = false;
        }
        else
        {
            lastValue = newValue;
        }
    }
}

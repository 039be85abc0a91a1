 /*
  * Swaps a TextMeshPro label between a highlight colour and the colour it had at Awake as its
  * GameObject gains and loses UI selection.
  */
 using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HightlightSelectableText : MonoBehaviour, ISelectHandler, IDeselectHandler {
    [SerializeField]
    private TextMeshProUGUI text;

    [Header("Settings")]
    [SerializeField]
    private Color hightlightColor;

    private Color normalColor;


    void Awake()
    {
        normalColor = text.color;
    }

    void OnEnable() {
        StartCoroutine(checkIfActive());
    }

    IEnumerator checkIfActive() {
        // Waits 0.1 s before checking selection, so a selection made just after the object is
        // enabled still tints the label.
        yield return new WaitForSeconds(.1f);

        if( EventSystem.current.currentSelectedGameObject == this.gameObject ) {
            text.color = hightlightColor;
        }
    }

    public void OnSelect( BaseEventData eventData )
    {
        text.color = hightlightColor;
    }

    public void OnDeselect( BaseEventData eventData )
    {
        text.color = normalColor;
    }
}

/*
 * Shows a selection highlight image when selected and hides it when deselected. Selecting also
 * fires the linked button's click, if one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSellectionVisual : MonoBehaviour
{
    [SerializeField]
    private Image sellectionVisual;

    [SerializeField]
    private Button button;
    
    public void SetSellected()
    {
        sellectionVisual.enabled = true;
        if(button != null)
        {
            button.onClick.Invoke();
        }
    }

    public void SetDeSellected()
    {
        sellectionVisual.enabled = false;
    }
}

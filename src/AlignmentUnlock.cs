/*
 * Marks one threshold on the alignment meter, switching between a locked and an unlocked size and
 * colour as the meter reports levels, and sends its title and description to the meter's hover
 * panel.
 */
using General.Colors;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AlignmentUnlock : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public AlignmentMeter AlignmentMeter;
    public string Title;
    public string Description;
    public bool IsChaos;
    public int Requirement;
    /// <summary>
    /// This is tracked even when Image is missing. Because of it, Lock and Unlock act only on real
    /// changes, and level updates leave a hover-enlarged marker alone.
    /// </summary>
    bool IsUnlocked;
    public Image Image;
    public Image ImageInner;

    /// <summary>
    /// Unlike Lock, this applies the locked look whatever the current state; the meter's Start uses
    /// it on every marker.
    /// </summary>
    public void ResetLock() {
        IsUnlocked = false;
        if (!Image) {
            return;
        }
        Image.gameObject.transform.localScale = new Vector3(1,1,1);
        ImageInner.color = Color.black;
        Image.color = new Color(114f/255f, 119f/255f, 126f/255f);
    }

    public void Unlock() {
        if (IsUnlocked) {
            return;
        }
        IsUnlocked = true;
        if (!Image) {
            return;
        }
        Image.gameObject.transform.localScale = new Vector3(1.5f,1.5f,1);
        ImageInner.color = IsChaos ? Colors.Red : Colors.Blue;
        Image.color = Color.white;
    }
    public void Lock() {
        if (!IsUnlocked) {
            return;
        }
        IsUnlocked = false;
        if (!Image) {
            return;
        }
        Image.gameObject.transform.localScale = new Vector3(1,1,1);
        ImageInner.color = Color.black;
        Image.color = new Color(114f/255f, 119f/255f, 126f/255f);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        AlignmentMeter.LoadHover(Title ?? "", DescriptionText() ?? "");

        if (!Image) {
            return;
        }
        // Hover adds 0.25 to the resting scale: 1.5 becomes 1.75 when unlocked and 1 becomes 1.25
        // when locked. OnPointerExit restores the resting scale.
        if(IsUnlocked) {
            Image.gameObject.transform.localScale = new Vector3(1.75f,1.75f,1);
        } else {
            Image.gameObject.transform.localScale = new Vector3(1.25f,1.25f,1);
        }
        
    }

    public void OnPointerExit(PointerEventData eventData) {
        AlignmentMeter.CloseHover();
        if (!Image) {
            return;
        }

        if (IsUnlocked) {
            Image.gameObject.transform.localScale = new Vector3(1.5f,1.5f,1);
        } else {
            Image.gameObject.transform.localScale = new Vector3(1,1,1);
        }
    }

    private string DescriptionText() {
        string text = "";

        text += Description;
        // Without Image only the plain description is returned. Otherwise a locked marker adds its
        // requirement, such as "40 Chaos to unlock.", with Chaos in red.
        if (!Image) {
            return text;
        }

        string color = IsChaos ? "<color="+Colors.GetHexCode(Colors.Red)+ ">Chaos</color>" :
                                 "<color="+Colors.GetHexCode(Colors.Blue)+ ">Order</color>" ;
        if (!IsUnlocked) {
            text += string.Format("\n\n{0} {1} to unlock.", Requirement, color);
        }

        return text;
    }
}

using UnityEngine;

/// <summary>
/// Sits on an interactable's visual prefab (a chest or a shrine). IdVisual names the kind
/// ("Chest" for loot chests); Activate opens it, ResetShrine puts it back closed. The open or used
/// state is kept as a value; the stand-in draws nothing.
/// </summary>
public class InteractableVisual : MonoBehaviour
{
    public string IdVisual;
    public GameObject Highlight;
    public GameObject CanvasObject;
    /// <summary>
    /// Shows the looted item's sprite when a chest opens.
    /// </summary>
    public SpriteRenderer LootSprite;

    public bool IsActivated { get; private set; }

    public void Activate()
    {
        IsActivated = true;
    }

    public void ResetShrine()
    {
        IsActivated = false;
        if (Highlight)
        {
            Highlight.SetActive(false);
        }
    }
}

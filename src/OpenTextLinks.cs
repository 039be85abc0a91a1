/*
 * Highlights and selects dialogue choice links in a TextMeshPro text, by mouse or by controller.
 * With the mouse, pointer enter and exit switch hover tracking on and off, LateUpdate recolors the
 * link under the cursor each frame, and a click passes the link's id and index to
 * DialogueParser.ChooseDialogueChoice. With a controller, the bound up and down actions step
 * currentLinkIndex through the links, and the select action chooses m_selectedLink. Highlighting
 * copies vertex colors before painting a link and restores that copy later, so only one link can
 * be restored at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

[RequireComponent(typeof(TextMeshProUGUI))]
public class OpenTextLinks : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI text;

    /// <summary>
    /// True while the pointer is over the text; LateUpdate tracks hover only while it is set, and
    /// controller navigation clears it.
    /// </summary>
    public bool isHoveringObject;
    /// <summary>
    /// Controller cursor; it is -1 after a choice, so the next Down press starts at the first link.
    /// </summary>
    private int currentLinkIndex = 0;
    private bool justClicked;

    /// <summary>
    /// One snapshot per character of the highlighted link, each a full copy of that character's
    /// mesh color array taken before painting.
    /// </summary>
    public List<Color32[]> previousLinkColor;
    /// <summary>
    /// Set when a snapshot is taken and cleared once it is restored, so ResetLinkColor does nothing
    /// without one.
    /// </summary>
    private bool colorStored;

    public DialogueController DialogueController;

    private bool hoveringOverSameLink;

    /// <summary>
    /// Index of the highlighted link, shared by the mouse and controller paths; -1 means none.
    /// </summary>
    public int m_selectedLink = -1;

    private void OnEnable()
    {
        // Controller bindings and the controller-change handler are set up only when the session
        // uses a controller; OnExit undoes both under the same test.
        if (DialogueController.SessionController.UsesController)
        {
            PersistentInputManager.onControllerChange += ResetSellected;
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
        // OnExit also runs on scene loading and removes itself, so teardown happens even if the
        // component is not disabled first.
        SceneLoader.onSceneLoading += OnExit;
    }

    void OnDisable()
    {
        OnExit();
    }

    /// <summary>
    /// As an iterator, none of these subscriptions happen until the returned enumerator is first
    /// advanced.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Dialogue Option Up"].performed += OnLinkUpPerformed;
        PersistentInputManager.s_playerInput.actions["Dialogue Option Down"].performed += OnLinkDownPerformed;

        PersistentInputManager.s_playerInput.actions["Select_Dialogue"].performed += OnSelectLinkPerformed;

        yield return null;
    }

    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Dialogue Option Up"].performed -= OnLinkUpPerformed;
        PersistentInputManager.s_playerInput.actions["Dialogue Option Down"].performed -= OnLinkDownPerformed;

        PersistentInputManager.s_playerInput.actions["Select_Dialogue"].performed -= OnSelectLinkPerformed;

        yield return null;
    }

    private void OnLinkUpPerformed(InputAction.CallbackContext occurred)
    {
        SelectLinkUp();
    }

    private void OnLinkDownPerformed(InputAction.CallbackContext occurred)
    {
        SelectLinkDown();
    }

    private void OnSelectLinkPerformed(InputAction.CallbackContext occurred)
    {
        ClickTextLink();
    }

    private void OnExit()
    {
        SceneLoader.onSceneLoading -= OnExit;
        if (DialogueController.SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
            PersistentInputManager.onControllerChange -= ResetSellected;
        }
    }

    private void LateUpdate()
    {
        // Moving off a link clears the old highlight, moving onto a different link moves the
        // highlight, and moving onto a link from nothing highlights it. Staying on the same link,
        // or staying off links with nothing selected, does nothing, so the hover sound plays once
        // per link entered.
        if (isHoveringObject)
        {
            // A null camera fits a screen-space overlay canvas.
            int intersectingLink = TMP_TextUtilities.FindIntersectingLink(text, Mouse.current.position.ReadValue(), null);

            if (intersectingLink == -1 && m_selectedLink != -1)
            {
                ResetLinkColor(m_selectedLink);
                m_selectedLink = -1;
            }
            else if (intersectingLink != -1 && m_selectedLink != -1) 
            {
                if (intersectingLink == m_selectedLink)
                {
                    return;
                }
                ResetLinkColor(m_selectedLink);
                m_selectedLink = intersectingLink;
                SetLinkToColor(m_selectedLink, ColorManager.Instance.linkHover);
                DialogueController.PlaySoundHoverLink();
            }
            else if (intersectingLink != -1 && m_selectedLink == -1)
            {
                m_selectedLink = intersectingLink;
                SetLinkToColor(m_selectedLink, ColorManager.Instance.linkHover);
                DialogueController.PlaySoundHoverLink();
            }
        }
    }

    private void ResetSellected(bool controllerActive)
    {
        if (!DialogueController.SessionController.UsesController)
        {
            return;
        }
        // A controller change mid-dialogue drops any mouse-driven highlight so controller
        // navigation starts clean.
        if (PersistentInputManager.IsControllerActive && !DialogueController.dialogueEnded)
        {
            ResetLinkColor(m_selectedLink);
            m_selectedLink = -1;
            isHoveringObject = false;
        }
    }

    public void SelectLinkUp()
    {
        if (!DialogueController.SessionController.UsesController)
        {
            return;
        }
        if (DialogueController != null && DialogueController.dialogueEnded)
        {
            return;
        }

        if (DialogueController.DialogueParser.TypewriterUI.isTyping)
        {
            return;
        }

        if (text.textInfo.linkInfo.Length == 0 || text == null)
        {
            return;
        }

        // Skipped when the cursor is -1, as after a choice, since there is no highlight to
        // restore.
        if (currentLinkIndex >= 0)
        {
            ResetLinkColor(currentLinkIndex);
        }

        isHoveringObject = false;
        currentLinkIndex--;
        m_selectedLink = -1;

        // Up stops at the first link instead of wrapping: from 2 it goes to 1, and from 0 or -1 it
        // lands on 0.
        if (currentLinkIndex < 1)
        {
            currentLinkIndex = 0;
        }

        m_selectedLink = currentLinkIndex;
        SetLinkToColor(m_selectedLink, ColorManager.Instance.linkHover);
        ShowControllerSupportButton();
    }

    public void SelectLinkDown()
    {
        if (!DialogueController.SessionController.UsesController)
        {
            return;
        }
        if (DialogueController != null && DialogueController.dialogueEnded)
        {
            return;
        }

        if (DialogueController.DialogueParser.TypewriterUI.isTyping)
        {
            return;
        }

        if (text.textInfo.linkInfo.Length == 0 || text == null)
        {
            return;
        }

        // Down wraps: with three links, 2 goes back to 0, while -1 after a choice also moves to 0.
        if (currentLinkIndex < text.textInfo.linkInfo.Length - 1)
        {
            if (currentLinkIndex >= 0)
            {
                ResetLinkColor(currentLinkIndex);
            }
            isHoveringObject = false;
            currentLinkIndex++;
            m_selectedLink = -1;
        }
        else
        {
            if (currentLinkIndex >= 0)
            {
                ResetLinkColor(currentLinkIndex);
            }
            isHoveringObject = false;
            currentLinkIndex = 0;
            m_selectedLink = -1;
        }

        m_selectedLink = currentLinkIndex;
        SetLinkToColor(m_selectedLink, ColorManager.Instance.linkHover);
        ShowControllerSupportButton();
    }

    private void ShowControllerSupportButton()
    {
        // The continue preview button shows only when all three controller conditions hold.
        if (DialogueController.SessionController.UsesController && PersistentInputManager.controlerSupportActivated && PersistentInputManager.IsControllerActive)
        {
            DialogueParser.Instance.continuePreviewButton.SetActive(true);
        }
        else
        {
            DialogueParser.Instance.continuePreviewButton.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        //Check if the mouse intersects any of the characters. If so, check whether one of those characters is part of a link.
        int intersectingLink = TMP_TextUtilities.FindIntersectingLink(text, Mouse.current.position.ReadValue(), null);

        // -1 means the click missed every link, and then nothing is chosen.
        if (intersectingLink != -1)
        {
            TMP_LinkInfo m_currentLink = text.textInfo.linkInfo[intersectingLink];
            DialogueParser.Instance.ChooseDialogueChoice(m_currentLink.GetLinkID(), intersectingLink);
            DialogueController.PlaySoundClickLink();
        }    
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Clearing the selection makes LateUpdate treat the first link under the cursor as newly
        // entered.
        isHoveringObject = true;
        m_selectedLink = -1;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHoveringObject = false;
        if (m_selectedLink != -1)
        {
            ResetLinkColor(m_selectedLink);
            m_selectedLink = -1;
        }
    }

    private void ClickTextLink()
    {
        if (DialogueController != null && DialogueController.dialogueEnded)
        {
            return;
        }

        // A choice is made only when a link is selected within the current link count and the
        // cursor is not -1; the highlight restored is the one at currentLinkIndex.
        if (text.textInfo != null && text.textInfo.linkInfo.Count() > 0 && m_selectedLink < text.textInfo.linkInfo.Count() && currentLinkIndex >= 0 && m_selectedLink != -1)
        {
            ResetLinkColor(currentLinkIndex);
            TMP_LinkInfo m_currentLink = text.textInfo.linkInfo[m_selectedLink];
            DialogueParser.Instance.ChooseDialogueChoice(m_currentLink.GetLinkID(), m_selectedLink);
            DialogueController.PlaySoundClickLink();
        }

        // Both indices are cleared even when nothing was chosen, so a repeated press does nothing
        // until a link is selected again.
        m_selectedLink = -1;
        currentLinkIndex = -1;
        
    }

    private void ResetLinkColor(int linkIndex)
    {
        // Without a stored snapshot there is nothing to restore.
        if (!colorStored || text.textInfo.linkInfo.Count() == 0)
        {
            return;
        }

        if(linkIndex >= text.textInfo.linkInfo.Length)
        {
            return;
        }

        if (DialogueController != null && !DialogueController.gameObject.activeInHierarchy)
        {
            return;
        }

        TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];

        if (linkInfo.linkTextLength == 0)
        {
            return;
        }

        // Each visible character's four quad vertices are copied back from the snapshot taken for
        // character i when the link was painted.
        for (int i = 0; i < linkInfo.linkTextLength; i++) //For each character in the link string
        {
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i; // The current character index of the link character.
            if (text.textInfo.characterInfo == null || characterIndex >= text.textInfo.characterInfo.Count() || text.textInfo.characterInfo.Count() == 0)
            {
                return;
            }
            var characterInfo = text.textInfo.characterInfo[characterIndex]; // The character info

            int meshIndex = characterInfo.materialReferenceIndex; // Get the index of the material / sub text object used by this character.
            int vertexIndex = characterInfo.vertexIndex; // Get the index of the first vertex of this character.

            Color32[] vertexColors = text.textInfo.meshInfo[meshIndex].colors32; // Get a reference to the vertex color

            if (characterInfo.isVisible)
            {
                try
                {
                    vertexColors[vertexIndex] = previousLinkColor[i][vertexIndex];
                    vertexColors[vertexIndex + 1] = previousLinkColor[i][vertexIndex + 1];
                    vertexColors[vertexIndex + 2] = previousLinkColor[i][vertexIndex + 2];
                    vertexColors[vertexIndex + 3] = previousLinkColor[i][vertexIndex + 3];
                }
                catch(System.Exception e)
                {
                    // Any exception here ends the restore early and leaves colorStored true.
                    e.GetHashCode();
                    return;
                }                
            }
        }

        // Update Geometry
        if(text != null)
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.All);

        // Clearing the flag means a second reset does nothing until SetLinkToColor runs again.
        colorStored = false;
    }

    private List<Color32[]> SetLinkToColor(int linkIndex, Color32 color)
    {
        TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];

        List<Color32[]> storedVertexColors = new List<Color32[]>();

        for (int i = 0; i < linkInfo.linkTextLength; i++) // For each character in the link string
        {
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;    // The current character index of the link character.
            if (characterIndex >= text.textInfo.characterInfo.Count() || text.textInfo.characterInfo.Count() == 0)
            {
                break;
            }
            var characterInfo = text.textInfo.characterInfo[characterIndex];  // The character info
            
            int meshIndex = characterInfo.materialReferenceIndex;           // Get the index of the material / sub text object used by this character.
            int vertexIndex = characterInfo.vertexIndex;    // Get the index of the first vertex of this character.

            // Get a reference to the vertex color
            Color32[] vertexColors = text.textInfo.meshInfo[meshIndex].colors32;
            // The copy is taken before painting, so it holds the colors to put back later.
            storedVertexColors.Add(vertexColors.ToArray());

            // Invisible characters such as spaces have no quad, so only visible ones are painted;
            // the snapshot is still added so its indices stay aligned with ResetLinkColor.
            if (characterInfo.isVisible)
            {
                try
                {
                    vertexColors[vertexIndex] = color;
                    vertexColors[vertexIndex + 1] = color;
                    vertexColors[vertexIndex + 2] = color;
                    vertexColors[vertexIndex + 3] = color;
                }
                catch (System.Exception e)
                {
                    e.GetHashCode();
                }
                
            }
        }

        // Replaces any previous snapshot, so only the most recently painted link can be restored.
        previousLinkColor = storedVertexColors;
        colorStored = true;

        // Update Geometry
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.All);

        return storedVertexColors;
    }

    
}

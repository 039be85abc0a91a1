/*
 * Spawns one character prefab at a time from a chosen group of data cards so that its animator can
 * be driven from UI buttons. SwitchButtons picks a group, and SetupButtons builds one button per
 * card, each wired to Refresh by index. Refresh replaces the spawned character, resets the toggle
 * flags and finds the animator. The trigger and toggle methods act on whichever animator Refresh
 * last found, so Refresh must run before any of them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AnimationTestingController : MonoBehaviour
{
    public UnitDataCard TestingCharacter;
    [Header("Characters")]
    public UnitDataCard[] PCs;
    public UnitDataCard[] SVR;
    public UnitDataCard[] SC;
    public UnitDataCard[] MF;

    private UnitDataCard[] currentDataCards;

    private Animator CurrentAnimator;
    public int currentCharacterNumber = 0;
    private GameObject currentCharacter;

    public Transform Parent;

    public GameObject CharacterButtonPrefab;

    public Transform CharacterButtonParent;
    private List<GameObject> characterButtonObjects = new List<GameObject>();

    [Header("Info")]
    public TMP_Text Name;

    bool isDead = false;
    bool isWalking = false;
    bool isBeingPushed = false;


    private void Start()
    {
        SwitchButtons(0);
        if (TestingCharacter)
        {
            Refresh(TestingCharacter);
        }
        else
        {
            // SwitchButtons(0) has just set currentDataCards to PCs and reset the index to 0, so
            // this shows the first PCs card; an empty PCs array has no card at index 0.
            Refresh(currentDataCards[currentCharacterNumber]);
        }
    }

    public void SwitchButtons(int nr)
    {
        // The numbering is not declaration order: 2 selects MF and 3 selects SC. Any other number
        // leaves currentDataCards as it was, so the current group's buttons are rebuilt.
        switch (nr)
        {
            case 0: 
                currentDataCards = PCs;
                break;
            case 1:
                currentDataCards = SVR;
                break;
            case 2:
                currentDataCards = MF;
                break;
            case 3:
                currentDataCards = SC;
                break;

        }

        SetupButtons(currentDataCards);
    }

    void SetupButtons(UnitDataCard[] datacards)
    {
        if (characterButtonObjects.Count > 0)
        {
            // Removes the previous group's button objects before the new group's buttons are
            // created.
            characterButtonObjects.ForEach(x => Destroy(x));
        }

        currentCharacterNumber = 0;

        currentDataCards = datacards;

        for (int i = 0; i < datacards.Length; i++)
        {
            var newCharacterObject = Instantiate(CharacterButtonPrefab, CharacterButtonParent);
            // Copies the loop variable so each listener captures its own index; capturing i
            // directly would give every button the final value of i, which is datacards.Length.
            int iClosure = i;
            newCharacterObject.GetComponent<Button>().onClick.AddListener(() => Refresh(iClosure));
            newCharacterObject.GetComponentInChildren<TextMeshProUGUI>().text = datacards[i].DisplayName;
            characterButtonObjects.Add(newCharacterObject);
        }
    }

    public void Refresh(int nr)
    {
        currentCharacterNumber = nr;
        // The index refers to the group last chosen by SwitchButtons, not to any fixed array.
        Refresh(currentDataCards[currentCharacterNumber]);
    }

    public void Refresh(UnitDataCard obj)
    {
        if (currentCharacter != null)
        {
            Destroy(currentCharacter);
        }


        // Resetting the flags means the first Death, WalkToggle or PushedToggle on a new character
        // sets its bool to true.
        isDead = false;
        isWalking = false;
        isBeingPushed = false;

        Name.text = obj.LocalizedDisplayName;

        currentCharacter = Instantiate(obj.VisualPrefab, Parent);

        // Prefers the animator exposed by ObjectVisualHandler, which must be on the prefab root.
        // If that field is unset, it falls back to an Animator on the root itself.
        CurrentAnimator = currentCharacter.GetComponent<ObjectVisualHandler>().CharacterAnimator;

        if (!CurrentAnimator)
        {
            CurrentAnimator = currentCharacter.GetComponent<Animator>();
            
        }
    }

    public void Attack()
    {
        CurrentAnimator.SetTrigger("Attack");
    }

    public void Cast()
    {
        CurrentAnimator.SetTrigger("Cast");
    }
    public void Dodge()
    {
        CurrentAnimator.SetTrigger("Dodge");
    }
    public void TakeDamage()
    {
        CurrentAnimator.SetTrigger("TakeDamage");
    }

    public void Death()
    {
        // Each call flips the stored flag and pushes it to the animator, so successive calls
        // alternate true and false.
        isDead = !isDead;
        CurrentAnimator.SetBool("IsDead", isDead);
    }

    public void WalkToggle()
    {
        isWalking = !isWalking;
        CurrentAnimator.SetBool("IsWalking", isWalking);
    }

    public void PushedToggle()
    {
        isBeingPushed = !isBeingPushed;
        CurrentAnimator.SetBool("IsBeingPushed", isBeingPushed);
    }
}

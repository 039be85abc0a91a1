/*
 * Reveals dialogue text in a TextMeshPro field one character at a time or all at once, depending
 * on OptionsData.DialogueSpeed, then replaces it with the body plus the choice text. A coroutine
 * does the typing and scrolls the parser's text box as lines fill. InstantlyFinishTyping ends any
 * run and sets isTyping false, which OpenTextLinks checks before controller link navigation.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class TypewriterUI : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float timeBtwChars = 0.001f;
    [SerializeField] private int lineCount = 50;

    [Header("Connected Components")]
    public TMP_Text _tmpProText;

    public DialogueParser DialogueParser;

    [SerializeField] private OptionsData optionData;


    private string writer;
    private Coroutine scrollingRoutine;

    private string textThatIsBeingTyped;

    public bool isTyping { get; private set; }    

    public void StartTyping(string textToType, string currentChoices)
    {
        // Only textToType is typed out; the choices appear when finishing swaps in this full
        // string. Any DialogueSpeed other than 1 or 2 leaves the field empty.
        textThatIsBeingTyped = textToType + "\n" + currentChoices;

        if (_tmpProText != null)
        {
            writer = textToType;
            _tmpProText.text = "";

            switch (optionData.DialogueSpeed)
            {
                case 1:
                    if (scrollingRoutine != null)
                    {
                        StopCoroutine(scrollingRoutine);
                    }
                    scrollingRoutine = StartCoroutine(TypeWriterTMP());
                    break;

                case 2:
                    InstantlyFinishTyping();
                    break;
            }
        }
    }

    private IEnumerator TypeWriterTMP()
    {
        isTyping = true;

        bool isSkipping = false;
        string sub = ""; 
        int charCount = 0;
        _tmpProText.text = "";

        foreach (char c in writer)
        {
            if (_tmpProText.text.Length > 0)
            {
                _tmpProText.text = _tmpProText.text.Substring(0, _tmpProText.text.Length - 0);
            }

            // A rich text tag is buffered from '<' to '>' and appended whole, waiting one frame
            // per tag character instead of the typing delay. So "<b>Hi" adds "<b>" after three
            // frames, then H and i one delay apart.
            if (c == '<')
            {
                isSkipping = true; //Used to skip formatting tags
            }

            if (isSkipping && c == '>')
            {
                sub += c.ToString();
                _tmpProText.text += sub;
                sub = "";
                isSkipping = false;
            }

            if (isSkipping)
            {
                sub += c.ToString();
            }
            else
            {
                // The closing '>' was already added with its tag above, so it is dropped here; a
                // '>' outside a tag is dropped too.
                if (c != '>')
                {
                    _tmpProText.text += c.ToString(); // Add TypeText to the end of TMPro text
                }
            }
            
            if (!isSkipping)
            {
                yield return new WaitForSeconds(timeBtwChars * optionData.DialogueSpeed);
            }
            else
            {
                yield return null; //If we are skipping, we need to at least wait a frame, otherwise we get a freeze
            }

            charCount++;
            // The count includes tag characters; with lineCount 50 the box scrolls on the 51st
            // character or at any newline.
            if(charCount > lineCount || c == '\n')
            {
                charCount = 0;
                DialogueParser.ScrollToTextBoxBottom();
            }

            if (optionData.DialogueSpeed == 2) //we have been skipping, but we want the whole thing at once anyway
            {
                InstantlyFinishTyping();
            }
        }

        if (charCount != 0)
        {
            DialogueParser.ScrollToTextBoxBottom();
        }

        scrollingRoutine = null;
        // Finishing at the end is what adds the choices and clears isTyping.
        InstantlyFinishTyping();
    }

    public void InstantlyFinishTyping()
    {
        if (gameObject == null)
        {
            return;
        }
        if (scrollingRoutine != null)
        {
            StopCoroutine(scrollingRoutine);
            scrollingRoutine = null;
        }
        _tmpProText.text = textThatIsBeingTyped;

        if (DialogueParser)
        {
            DialogueParser.ScrollToTextBoxBottom();
        }

        isTyping = false;
    }
}

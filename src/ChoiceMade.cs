/// <summary>
/// Pairs two strings, the id of a target choice node and the choice's text, both set by the
/// constructor.
/// </summary>
public class ChoiceMade
{
    public string idTargetChoiceNode;
    public string textChoiceCurrentDialogue;

    public ChoiceMade(string idTargetChoiceNode, string textChoiceCurrentDialogue)
    {
        this.idTargetChoiceNode = idTargetChoiceNode;
        this.textChoiceCurrentDialogue = textChoiceCurrentDialogue;
    }
}

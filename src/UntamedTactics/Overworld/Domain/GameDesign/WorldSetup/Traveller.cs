namespace UntamedTactics.Overworld.Domain.GameDesign.WorldSetup
{
    /// <summary>
    /// Which traveller a traveller card shows. JH, GM and AH open the vendor screen; any other
    /// traveller opens its dialogue.
    /// </summary>
    public enum Traveller
    {
        JH = 0,
        GM = 1,
        AH = 2,
    }
}

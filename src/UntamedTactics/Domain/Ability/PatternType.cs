namespace UntamedTactics.Domain.Ability
{
    /// <summary>
    /// Targeting pattern of an ability. The design cards use Single, VerticalLine, HorizontalLine
    /// and CardinalAreaOfEffect; the battle client reads Default, Line, AllDir, Cross, Diamond,
    /// ORTHOGONAL_LINE and SELF.
    /// </summary>
    public enum PatternType
    {
        Single,
        VerticalLine,
        HorizontalLine,
        CardinalAreaOfEffect,
        Default,
        Line,
        AllDir,
        Cross,
        Diamond,
        ORTHOGONAL_LINE,
        SELF
    }
}

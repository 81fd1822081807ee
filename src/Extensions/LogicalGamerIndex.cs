namespace Extensions
{
    /// <summary>
    /// The players of the game, in the order they joined; LogicalGamer maps each to a controller.
    /// </summary>
    public enum LogicalGamerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
    }
}

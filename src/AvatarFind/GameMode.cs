namespace AvatarFind
{
    /// <summary>
    /// The eight mini-games a round can be played in.
    /// </summary>
    public enum GameMode
    {
        Rows,
        Pong,
        Stampede,
        JailLineup,
        AroundTheWorld,
        Sliders,
        CircleTime,
        DNA
    }
}

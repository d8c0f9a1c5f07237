namespace Evvavo
{
    /// <summary>
    /// View is 0 and Undefined is 1, so a default GameMode is View, not Undefined.
    /// </summary>
    public enum GameMode
    {
        /// <summary> View </summary>
        View = 0,

        /// <summary> Undefined </summary>
        Undefined = 1,

        /// <summary> Edit </summary>
        Edit = 2,

        /// <summary> Preview </summary>
        Preview = 3
    }
}

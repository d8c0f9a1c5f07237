/*
 * Undefined is zero, and Single, Host and Client follow as 1, 2 and 3.
 */
namespace Evvavo
{
    public enum MultiplayerMode
    {
        Undefined = 0,
        Single,
        Host,
        Client
    }
}

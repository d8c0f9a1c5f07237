/*
 * Numbering starts at 1, so Undefined is 3 and not the zero default.
 */
namespace Evvavo
{
    public enum PlatformMode
    {
        Vr = 1,
        Desktop = 2,
        Undefined = 3,
        NettleDesk = 4,
        Spectator = 5,
        Ar = 6,
    }
}

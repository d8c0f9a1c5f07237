/*
 * Three execution modes, with Undefined as the zero default value.
 */
namespace Evvavo
{
    public enum ExecutionMode
    {
        Undefined = 0,
        RMS = 1,
        EXE = 2
    }
}

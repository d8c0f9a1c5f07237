/*
 * Commands on the pipe. StringEnumConverter writes each member's EnumMember text, so RunningBlocks
 * travels as "runtime_blocks", and renaming a member leaves its wire text unchanged.
 */
using System.Runtime.Serialization;

namespace Evvavo
{
    public enum PipeCommandType
    {
        [EnumMember(Value = "launch")]
        Launch,

        [EnumMember(Value = "terminate")]
        Terminate,

        [EnumMember(Value = "runtime_blocks")]
        RunningBlocks,

        /// <summary> Runtime error (exception). </summary>
        [EnumMember(Value = "runtime_error")]
        RuntimeError,

        [EnumMember(Value = "restart")]
        Restart
    }
}

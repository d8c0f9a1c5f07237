using System.Runtime.Serialization;

namespace Evvavo
{
    /// <summary>
    /// Numeric values are fixed explicitly. Under a string enum converter, EducationKorea is read
    /// and written as "education-korea" and the others by member name.
    /// </summary>
    public enum Edition
    {
        /// <summary> None </summary>
        None = 0,

        /// <summary> Starter </summary>
        Starter = 1,

        /// <summary> Professional </summary>
        Professional = 2,

        /// <summary> Business </summary>
        Business = 3,

        /// <summary> Education </summary>
        Education = 4,

        /// <summary> Robotics </summary>
        Robotics = 5,

        /// <summary> Server </summary>
        Server = 6,

        /// <summary> NettleDesk </summary>
        NettleDesk = 7,

        /// <summary> All function </summary>
        Full = 8,

        /// <summary> education-korea </summary>
        [EnumMember(Value = "education-korea")] EducationKorea = 9,
    }
}

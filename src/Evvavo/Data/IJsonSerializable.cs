/*
 * Declares an empty interface, which gives implementers no members to provide.
 */
namespace Evvavo.Data
{
    public interface IJsonSerializable
    {
    }
}

/*
 * API reply envelope; Data is an untyped object whose shape varies per reply.
 */
using Evvavo.Data;

public class ResponseApi : IJsonSerializable
{
    public string Status;
    public string Message;
    public string Code;
    public object Data;
    public long ResponseCode;
}

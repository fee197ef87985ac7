/// <summary>
/// Byte keys for an operation's code and its data payload.
/// </summary>
public enum OperationParameters : byte
{
    Code = 0,
    Data = 1
}

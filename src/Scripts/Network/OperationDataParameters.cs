/// <summary>
/// Byte keys for the fields of an operation's data, numbered 0 to 3.
/// </summary>
public enum OperationDataParameters : byte
{
    OperationId = 0,
    OperationRedirectCode = 1,
    OperationSuccess = 2,
    OperationResponseMessage = 3
}

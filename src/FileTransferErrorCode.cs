/// <summary>
/// The errors of a file transfer, with the message and code that XmppException takes from them.
/// </summary>
internal enum FileTransferErrorCode
{
    [StringValue("The stream is not in a state that allows this.")]
    [IntValue(1)]
    StreamState,
    [StringValue("The file could not be opened.")]
    [IntValue(2)]
    FileOpenFailed,
    [StringValue("Sending failed.")]
    [IntValue(3)]
    SendFailed,
    [StringValue("The stream was closed.")]
    [IntValue(4)]
    StreamClosed
}

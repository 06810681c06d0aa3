/*
 * Raises an XmppException for a FileTransferErrorCode and stores its integer value in Code.
 */
using Matrix;

internal sealed class XmppCodedException : XmppException
{
    internal XmppCodedException(FileTransferErrorCode errorCode) : base(errorCode) { 
        this.Code = EnumNameConverter.GetEnumIntValue(errorCode);
    }
}

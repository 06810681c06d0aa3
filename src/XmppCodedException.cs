using Matrix;

internal sealed class XmppCodedException : XmppException
{
    internal XmppCodedException(FileTransferErrorCode errorCode) : base(EnumNameConverter.smethod_8(errorCode)) { 
        this.Code = EnumNameConverter.smethod_9(errorCode);
    }
}

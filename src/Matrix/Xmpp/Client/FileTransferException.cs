namespace Matrix.Xmpp.Client
{
    #region using directives
    using System;
    #endregion

    /// <summary>
    /// Exception used for File transfers
    /// </summary>
    public class FileTransferException : XmppException
    {
        /// <summary>
        /// The message comes from the code's description and Code from its mapped error number, so
        /// both always agree with the same enum value.
        /// </summary>
        internal FileTransferException(FileTransferErrorCode errorcode)
            : base(EnumNameConverter.GetDescription(errorcode))
        {
            Code = EnumNameConverter.GetErrorCode(errorcode);
        }

        /// <summary>
        /// Same mapping as above, keeping the underlying failure as the inner exception.
        /// </summary>
        internal FileTransferException(FileTransferErrorCode errorcode, Exception ex)
            : base(EnumNameConverter.GetDescription(errorcode), ex)
        {
            Code = EnumNameConverter.GetErrorCode(errorcode);
        }

        /// <summary>
        /// Gets or sets the session id of the file transfer.
        /// </summary>
        public string Sid { get; set; }
     
    }
}

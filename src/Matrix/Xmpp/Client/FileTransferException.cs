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
            : base(errorcode)
        {
            Code = EnumNameConverter.GetEnumIntValue(errorcode);
        }

        /// <summary>
        /// Same mapping as above, keeping the underlying failure as the inner exception.
        /// </summary>
        internal FileTransferException(FileTransferErrorCode errorcode, Exception ex)
            : base(errorcode, ex)
        {
            Code = EnumNameConverter.GetEnumIntValue(errorcode);
        }

        /// <summary>
        /// Gets or sets the session id of the file transfer.
        /// </summary>
        public string Sid { get; set; }
     
    }
}

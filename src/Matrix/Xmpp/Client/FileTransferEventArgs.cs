namespace Matrix.Xmpp.Client
{
    #region Using Directives
    using System;
    using System.IO;

    using Matrix.Xmpp.StreamInitiation;
    #endregion

    /// <summary>
    /// Provides data for individual file transfers.
    /// </summary>
    public class FileTransferEventArgs : Matrix.EventArgs
    {
        /// <summary>
        /// Internal stream for the file being sent or written; the public surface never exposes it,
        /// so its lifetime is managed within the assembly.
        /// </summary>
        internal FileStream TransferStream;

        /// <summary>
        /// The block size that the peer's in-band open offered for this transfer.
        /// </summary>
        private long offeredBlockSize;

        private int sequence;

        private bool cancelled;

        private SI streamInitiation;

        private string offerIqId;

        /// <summary>
        /// Gets or sets the <see cref="FileTransferEventArgs.Direction"/>.
        /// </summary>
        /// <value>The direction.</value>
        public Direction Direction { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="FileTransferEventArgs.Jid"/>.
        /// </summary>
        /// <value>The jid.</value>
        public Jid Jid { get; set; }

        /// <summary>
        /// Gets the <see cref="FileTransferEventArgs.Sid"/>.
        /// </summary>
        /// <value>The sid.</value>
        public string Sid { get; private set; }

        /// <summary>
        /// Sid, Description and FileSize have private setters, so only code in this assembly can
        /// fill them from the negotiated request.
        /// </summary>
        internal void SetSessionId(string sid)
        {
            Sid = sid;
        }
        
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        internal void SetDescription(string description)
        {
            Description = description;
        }

        /// <summary>
        /// Gets the <see cref="FileTransferEventArgs.FileSize"/>.
        /// </summary>
        /// <value>The size of the file.</value>
        public long FileSize { get; private set; }

        internal void SetFileSize(long fileSize)
        {
            FileSize = fileSize;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file transfer request was accepted or not.
        /// </summary>
        /// <value><c>true</c> if accept; otherwise, <c>false</c>.</value>
        public bool Accept { get; set; }

        /// <summary>
        /// Gets or sets the directory for the file.
        /// </summary>
        /// <value>The directory.</value>
        public string Directory {get; set;}

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        /// <value>The file.</value>
        public string Filename { get; set; }

        /// <summary>
        /// Gets the number of bytes transmitted.
        /// </summary>
        /// <value>The bytes transmitted.</value>
        public long BytesTransmitted { get; private set; }

        /// <summary>
        /// Setting this to exactly FileSize is what makes IsComplete report true.
        /// </summary>
        internal void SetBytesTransmitted(long bytes)
        {
            BytesTransmitted = bytes;
        }

        internal long GetOfferedBlockSize()
        {
            return offeredBlockSize;
        }

        internal void SetOfferedBlockSize(long blockSize)
        {
            offeredBlockSize = blockSize;
        }

        internal int GetSequence()
        {
            return sequence;
        }

        internal void SetSequence(int value)
        {
            sequence = value;
        }

        internal bool IsCancelled()
        {
            return cancelled;
        }

        internal void SetCancelled(bool value)
        {
            cancelled = value;
        }

        internal SI GetStreamInitiation()
        {
            return streamInitiation;
        }

        /// <summary>
        /// Holds the stream initiation element for this session; it may stay null until one is set.
        /// </summary>
        internal void SetStreamInitiation(SI si)
        {
            streamInitiation = si;
        }

        internal string GetOfferIqId()
        {
            return offerIqId;
        }

        internal void SetOfferIqId(string id)
        {
            offerIqId = id;
        }

        /// <summary>
        /// Uses exact equality, so a count that passes FileSize never reads as complete. With
        /// FileSize 0 and nothing sent, it reports complete at once.
        /// </summary>
        internal bool IsComplete()
        {
            return BytesTransmitted == FileSize;
        }
    }
}

namespace Matrix.Xmpp.Client
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Windows.Forms;

	using Matrix.Xmpp.XData;
	using Matrix.Xmpp.Base;
	using Matrix.Xmpp.FeatureNegotiation;
	using Matrix.Xmpp.StreamInitiation;
	using Matrix.Xmpp.StreamInitiation.Profile.FileTansfer;
	using Matrix.Xmpp.IBB;

	/// <summary>
	/// Implements XEP-0096 SI File Transfer
	/// </summary>
	[ToolboxItem(true)]
	public class FileTransferManager : Manager
	{
		/// <summary>
		/// Fires when an error happens during a file transfer.
		/// </summary>
		public event EventHandler<ExceptionEventArgs>	OnError;

		/// <summary>
		/// Fires when a file transfer is aborted. The event arguments contain the details.
		/// </summary>
		public event EventHandler<FileTransferEventArgs> OnAbort;

		/// <summary>
		/// Fires whenever a incoming file has been initiated. The event arguments contain the details. You must 
		/// accept and deny files from this event.
		/// </summary>
		public event EventHandler<FileTransferEventArgs> OnFile;

		/// <summary>
		/// Fires when file transfer has been denied. The event arguments contain the details.
		/// </summary>
		public event EventHandler<FileTransferEventArgs> OnDeny;

		/// <summary>
		/// Fires when a file transfer has successfully finished. The event arguments contain the details.
		/// </summary>
		public event EventHandler<FileTransferEventArgs> OnEnd;

		/// <summary>
		/// Fires when a file transfer starts.The event arguments contain the details. 
		/// </summary>
		public event EventHandler<FileTransferEventArgs> OnStart;

		/// <summary>
		/// Fires whenever some bytes have been transmitted. The event arguments contain the details.
		/// </summary>
		public event EventHandler<FileTransferEventArgs> OnProgress;

		private int ibbBlocksize = 4096;
		private bool blocking;
		private readonly List<FileTransferEventArgs> currentTransfers = new List<FileTransferEventArgs>();
		private object syncRoot = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="FileTransferManager"/> class.
		/// </summary>
		public FileTransferManager()
		{
			Blocking = true;
		}

		/// <summary>
		/// The ibb blocksize to use for file transfers.
		/// </summary>
		public int IbbBlocksize
		{
			get { return ibbBlocksize; }
			set { ibbBlocksize = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to block or not (default true).
		/// <para/>
		/// When set to false no files will be accepted or denied automatically after the OnFile event. You must
		/// call either AcceptFile(FileTransferEventArgs) to accept this file or DenyFile(FileTransferEventArgs) to deny it.
		/// </summary>
		public bool Blocking
		{
			get { return blocking; }
			set { blocking = value; }
		}

		/// <summary>
		/// Aborts the file transfer with the specified id.
		/// </summary>
		/// <param name="sid">The unique file transfer id.</param>
		/// <returns>true if the transfer was found.</returns>
		public bool Abort(string sid)
		{
			FileTransferEventArgs ftei = GetTransfer(sid);
			if (ftei != null)
			{
				// Only a flag is set; the transfer ends at the next block boundary when a close is
				// sent.
				ftei.SetCancelled(true);
				return true;
				
			}
			return false;
		}

		/// <summary>
		/// Sends a file to the specified Jid.
		/// </summary>
		/// <param name="to">The receiver.</param>
		/// <param name="filename">The path of the file to send.</param>
		/// <param name="description">A file description.</param>
		/// <returns>The session id of the file transfer.</returns>
		public string Send(Jid to, string filename, string description)
		{
			return send(to, filename, description);
		}

		internal override void HandleIq(object sender, IqEventArgs e)
		{
			if (e.Iq.Query is Matrix.Xmpp.StreamInitiation.SI)
			{
				HandleSI(e.Iq);
				return;
			}
			
			if (e.Iq.Query is Matrix.Xmpp.IBB.Data)
			{
				HandleData(e.Iq);
				return;
			}

			if (e.Iq.Query is Matrix.Xmpp.IBB.Open)
			{
				HandleOpen(e.Iq);
				return;
			}

			if (e.Iq.Query is Matrix.Xmpp.IBB.Close)
			{
				HandleClose(e.Iq);
				return;
			}			
		}
	
		internal override void HandleMessage(object sender, MessageEventArgs e)
		{
			Matrix.Xmpp.IBB.Data d = e.Message.Element<Matrix.Xmpp.IBB.Data>();
			// Blocks sent inside messages are taken only when both the sid and the sender match a
			// known transfer; messages get no reply, so a failed block is silently dropped.
			if (d != null && GetTransfer(d.Sid, e.Message.From) != null)
				HandleData(d);
		}

		internal override void HandleClose(object sender, Matrix.EventArgs e)
		{
			// Only this method locks syncRoot; other handlers change currentTransfers without it.
			lock (syncRoot)
			{
				foreach (FileTransferEventArgs ftea in currentTransfers)
				{
					// Every open stream is closed and each transfer reports StreamClosed before
					// the list is emptied.
					cleanupStreams(ftea);

					if (OnError != null)
					{
						FileTransferException fte = new FileTransferException(FileTransferErrorCode.StreamClosed);
						fte.Sid = ftea.Sid;
						XmppClient.InvokeWithEventArgs(OnError, this, new ExceptionEventArgs(fte));
					}
				}
				
				// clear the list
				this.currentTransfers.Clear();

			}
		}

		private void HandleOpen(Iq iq)
		{
			if (iq.Type == IqType.Set)
			{
				Matrix.Xmpp.IBB.Open open = iq.Query as Matrix.Xmpp.IBB.Open;

				FileTransferEventArgs ftea = GetTransfer(open.Sid, iq.From);

				if (ftea != null)
				{
					// The offered block size is stored with the transfer.
					ftea.SetOfferedBlockSize(open.BlockSize);

					if (OpenFile(ftea))
					{
						if (this.OnStart != null)
							this.XmppClient.InvokeWithEventArgs(OnStart, this, ftea);

						// everything is fine, send OK
						Iq r = new Iq();
						r.Type = IqType.Result;
						r.Id = iq.Id;
						r.To = iq.From;

						this.XmppClient.Send(r);
					}
					else
					{
						Iq r = new Iq();
						r.Type = IqType.Error;
						r.Id = iq.Id;
						r.To = iq.From;

						this.XmppClient.Send(r);
					}
				
				}
				else
				{
					// signal error
					Iq r = new Iq();
					r.Type = IqType.Error;
					r.Id = iq.Id;
					r.To = iq.From;
					r.Error = new Error(ErrorCondition.NotAcceptable);

					this.XmppClient.Send(r);
				}
			}
		}

		private void HandleData(Iq iq)
		{
			if (iq.Type == IqType.Set)
			{
				Iq result;
				Matrix.Xmpp.IBB.Data data = iq.Query as Matrix.Xmpp.IBB.Data;
				// The sender must match the peer recorded for the sid, so another contact cannot
				// inject data into a running transfer.
				if (GetTransfer(data.Sid, iq.From) != null && HandleData(data))
				{
					result = new Iq();
					result.Type = IqType.Result;
					result.To = iq.From;
					result.Id = iq.Id;

					this.XmppClient.Send(result);
				}
				else
				{
				   Iq error = new Iq();
					error.Type = IqType.Error;
					error.To = iq.From;
					error.Id = iq.Id;
					error.Error = new Error(ErrorCondition.ItemNotFound);

					this.XmppClient.Send(error);
				}
			}
		}

		private bool HandleData(Matrix.Xmpp.IBB.Data data)
		{
			// check for sid
			string sid = data.Sid;

			if (HasTransfer(sid))
			{
				// A malformed base64 value fails the block like an unknown sid, and the stream is
				// closed so the transfer ends as aborted.
				byte[] buffer;
				try
				{
					buffer = Convert.FromBase64String(data.Value);
				}
				catch (FormatException)
				{
					SendClose(GetTransfer(sid));
					return false;
				}

				FileTransferEventArgs ftea = GetTransfer(sid);

				ftea.TransferStream.Write(buffer, 0, buffer.Length);
				ftea.SetBytesTransmitted(ftea.BytesTransmitted + buffer.Length);

				if (this.OnProgress != null)
					this.XmppClient.InvokeWithEventArgs(OnProgress, this, ftea);

				// Cancellation on the receiving side is only noticed when a block arrives, so
				// Abort takes effect at the next Data stanza, not immediately.
				if (ftea.IsCancelled())
					SendClose(ftea);


				return true;
			}
			return false;
		}

		private void HandleClose(Iq iq)
		{
			Matrix.Xmpp.IBB.Close close = iq.Query as Matrix.Xmpp.IBB.Close;
			FileTransferEventArgs ftea = GetTransfer(close.Sid, iq.From);
			if (ftea != null)
			{
				// Whether the close means success or abort depends on IsComplete at that moment
				// and on the file being closed without error.
				if (cleanupStreams(ftea) && ftea.IsComplete())
				{
					if (this.OnEnd != null)
						this.XmppClient.InvokeWithEventArgs(OnEnd, this, ftea);
				}
				else
				{
					if (this.OnAbort != null)
						this.XmppClient.InvokeWithEventArgs(OnAbort, this, ftea);
				}

				// remove transfer
				this.currentTransfers.Remove(ftea);

				Iq i = new Iq();
				i.Type = IqType.Result;
				i.To = iq.From;
				i.Id = iq.Id;

				this.XmppClient.Send(i);

				return;
			}
			Iq r = new Iq();
			r.Type = IqType.Error;
			r.To = iq.From;
			r.Id = iq.Id;
			r.Error = new Error(ErrorCondition.ItemNotFound);

			this.XmppClient.Send(r);
		}

		#region Methods to do outgoing ibb transfers

		/// <summary>
		/// Opens the ibb data stream after we've got a positive answer from the target.
		/// </summary>
		private void SendOpen(FileTransferEventArgs fileTransferEventArgs)
		{
			Open o = new Open();
			o.BlockSize = this.IbbBlocksize;
			o.Sid = fileTransferEventArgs.Sid;
			o.Stanza = StanzaType.Iq;

			Iq iq = new Iq();
			iq.Type = IqType.Set;
			iq.To = fileTransferEventArgs.Jid;
			iq.Query = o;
			iq.GenerateId();
			
			this.XmppClient.IqFilter.SendIq(iq, this.SendOpenResultCallback, fileTransferEventArgs);
		}

		/// <summary>
		/// Handles the ibb data opening result from the target. If everything is ok we send data.
		/// </summary>
		private void SendOpenResultCallback(object sender, IqEventArgs e)
		{
			if (e.Iq.Type == IqType.Result)
			{
				FileTransferEventArgs ftea = e.State as FileTransferEventArgs;

				if (OnStart != null)
					this.XmppClient.InvokeWithEventArgs(OnStart, this, ftea);

				// start sending data
				ftea.SetSequence(-1);
				ftea.SetBytesTransmitted(0);
				ftea.TransferStream = new FileStream(ftea.Filename, FileMode.Open, FileAccess.Read);
				SendData(ftea);
			}
		}

		/// <summary>
		/// Closes the ibb data stream.
		/// </summary>
		private void SendClose(FileTransferEventArgs ftea)
		{
			// close it
			Close close = new Close();
			close.Sid = ftea.Sid;

			Iq iq = new Iq();
			iq.To = ftea.Jid;
			iq.Type = IqType.Set;
			iq.Query = close;
			iq.GenerateId();
			
			// The stream is released before the close request is answered, so OnEnd or OnAbort
			// later fires for a transfer whose file is already closed.
			cleanupStreams(ftea);			

			this.XmppClient.IqFilter.SendIq(iq, this.SendCloseResultCallback, ftea);
		}

		private void SendCloseResultCallback(object sender, IqEventArgs e)
		{
			if (e.Iq.Type == IqType.Result)
			{
				FileTransferEventArgs ftea = e.State as FileTransferEventArgs;

				if (ftea.IsComplete())
				{
					if (OnEnd != null)
						this.XmppClient.InvokeWithEventArgs(OnEnd, this, ftea);
				}
				else
				{
					if (this.OnAbort != null)
						this.XmppClient.InvokeWithEventArgs(OnAbort, this, ftea);
				}

				// remove transfer
				this.currentTransfers.Remove(ftea);
			}
		}

		/// <summary>
		/// Sends the file data to the target.
		/// </summary>
		private void SendData(FileTransferEventArgs ftea)
		{
			// read from file and code to base64
			byte[] buffer = new byte[IbbBlocksize];

			// Read may return fewer than IbbBlocksize bytes; only that count is added and encoded,
			// so the last block of a 10000 byte file at 4096 per block carries 1808 bytes.
			int bytes = ftea.TransferStream.Read(buffer, 0, IbbBlocksize);

			// At the end of the file nothing is left to send, so the stream is closed instead.
			if (bytes == 0)
			{
				SendClose(ftea);
				return;
			}

			// The block counter starts at -1 after the open result, so the first Data stanza
			// carries sequence 0 and each later one counts up by one; the read that produced fewer
			// bytes than the buffer still counts as a block.
			ftea.SetSequence(ftea.GetSequence() + 1);

			ftea.SetBytesTransmitted(ftea.BytesTransmitted + bytes);

			// send socket iq request
			Matrix.Xmpp.IBB.Data data = new Matrix.Xmpp.IBB.Data();
			data.Sequence = ftea.GetSequence();
			data.Sid = ftea.Sid;

			// Base64 grows the payload by about a third, so a 4096 byte block travels as 5464
			// characters.
			data.Value = Convert.ToBase64String(buffer, 0, bytes);

			Iq iq = new Iq();
			iq.Type = IqType.Set;
			iq.To = ftea.Jid;
			iq.Query = data;
			iq.GenerateId();
			
			this.XmppClient.IqFilter.SendIq(iq, this.SendDataResultCallback, ftea);
		}

		private void SendDataResultCallback(object sender, IqEventArgs e)
		{
			FileTransferEventArgs ftea = e.State as FileTransferEventArgs;

			if (e.Iq.Type == IqType.Result)
			{
				if (this.OnProgress != null)
					this.XmppClient.InvokeWithEventArgs(OnProgress, this, ftea);

				// Completion is judged by comparing bytes sent with the size announced in the
				// offer, so a file that changes on disk between offer and send either stops early
				// or keeps reading; a file that became shorter is closed at its end by SendData.
				if (ftea.BytesTransmitted < ftea.FileSize)
				{
					// continue transferring
					if (ftea.IsCancelled())
						SendClose(ftea);
					else
						SendData(ftea);
				}
				else
				{
					// no more bytes to send, close.
					SendClose(ftea);
				}
			} 
			else if (e.Iq.Type == IqType.Error)
			{
				cleanupStreams(ftea);

				if (this.OnError != null)
				{
					FileTransferException fte = new FileTransferException(FileTransferErrorCode.SendFailed);
					fte.Stanza = e.Iq;
					fte.Sid = ftea.Sid;
					this.XmppClient.InvokeWithEventArgs(OnError, this, new ExceptionEventArgs(fte));
				}	
				this.currentTransfers.Remove(ftea);
			}
		}
		#endregion

		#region Methods to handle incoming SI request and determine its capabilities

		private static bool IsFTVarInDataForm(Matrix.Xmpp.XData.Data data, string ftQuery)
		{
			// True if any option of any field in the offered form has the given value; the field
			// name itself is not checked.
			return data.GetFields().Any(f => f.GetOptions().Any(o => o.Value == ftQuery));
		}
		#endregion

		#region Methods to handle SI requests

		private void HandleSI(Iq iq)
		{
			if (iq.Type == IqType.Set)
			{
				SI si = iq.Query as SI;

				Matrix.Xmpp.StreamInitiation.Profile.FileTansfer.File file = si.File;

				FileTransferEventArgs ftea = new FileTransferEventArgs();
				ftea.Direction = Direction.Incoming;
				ftea.Jid = iq.From;
				ftea.Filename = file.FileName;
				ftea.SetDescription(file.Description);
				ftea.SetFileSize(file.Size);
				ftea.SetSessionId(si.Id);
				ftea.SetStreamInitiation(si);
				// The offer's iq id is kept with the transfer because DenyFile and
				// AcceptFile must answer with that same id, possibly long after this handler
				// returns when Blocking is false.
				ftea.SetOfferIqId(iq.Id);

				// OnFile is invoked directly, not through InvokeWithEventArgs, so handlers run
				// synchronously and can set Accept or Directory before the decision below.
				if (OnFile != null)
					OnFile(this, ftea);

				// With Blocking off the offer is neither answered nor registered here; the caller
				// must later call AcceptFile or DenyFile.
				if (this.Blocking)
				{
					if (ftea.Accept)
						AcceptFile(ftea);
					else
						DenyFile(ftea);
				}
				
			}
		}

		/// <summary>
		/// Denys a incoming file which has been offered.
		/// </summary>
		/// <param name="ftea">The offered file transfer.</param>
		public void DenyFile(FileTransferEventArgs ftea)
		{
			Iq iq = new Iq
			{
				Type = IqType.Error,
				To = ftea.Jid,
				Id = ftea.GetOfferIqId()
			};

			Error e = new Error
			{
				Condition = ErrorCondition.Forbidden,
				Text = StringLookup.GetString(674337204)
			};

			iq.Error = e;


			XmppClient.Send(iq);
		}
		/// <summary>
		/// Accepts a incoming file by sending the XEP-0095 Stream Initiation response and select ibb (In Band Bytestream) for transport.
		/// An offer without ibb is denied.
		/// </summary>
		/// <param name="ftea">The offered file transfer.</param>
		public void AcceptFile(FileTransferEventArgs ftea)
		{
			Feature feature = ftea.GetStreamInitiation().Feature;
			Matrix.Xmpp.XData.Data data = feature.XData;

			// check for ibb
			string selectedFeature = string.Empty;


			// we only support ibb for now; an offer without it is denied
			if (IsFTVarInDataForm(data, StringLookup.GetString(674364067)))
				selectedFeature = StringLookup.GetString(674364067);
			else
			{
				DenyFile(ftea);
				return;
			}

			Iq iq = new Iq
			{
				Type = IqType.Result,
				To = ftea.Jid,
				Id = ftea.GetOfferIqId()
			};

			SI siResult = new SI();
			
			Feature f = new Feature();
			
			Matrix.Xmpp.XData.Data responseData = new Matrix.Xmpp.XData.Data();
			responseData.Type = FormType.Submit;
			
			Field responseField = new Field(StringLookup.GetString(674337119), selectedFeature);

			responseData.AddField(responseField);
			
			f.XData = responseData;

			siResult.Feature = f;
			
			iq.Query = siResult;

			// add the file transfer to the current transfers before the answer goes out, or the
			// peer's open can arrive before the transfer is known
			this.currentTransfers.Add(ftea);

			XmppClient.Send(iq);
		}

		#endregion

		#region Helpers methods

		private FileTransferEventArgs GetTransfer(string sid)
		{
			return this.currentTransfers.FirstOrDefault(f => f.Sid == sid);
		}

		private bool HasTransfer(string sid)
		{
			return this.currentTransfers.Any(f => f.Sid == sid);
		}

		private FileTransferEventArgs GetTransfer(string sid, Jid from)
		{
			FileTransferEventArgs ftea = GetTransfer(sid);
			return ftea != null && IsSameJid(ftea.Jid, from) ? ftea : null;
		}

		private static bool IsSameJid(Jid a, Jid b)
		{
			if ((object)a == null || (object)b == null)
				return false;
			return string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
		}


		#endregion

		#region Helper methods to handle incoming file

		private bool OpenFile(FileTransferEventArgs fileTransferEventArgs)
		{
			try
			{
				// When no directory was chosen in OnFile, a folder under the user's personal
				// folder is used and created if needed.
				if (string.IsNullOrEmpty(fileTransferEventArgs.Directory))
					fileTransferEventArgs.Directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringLookup.GetString(674337091));

				if (!Directory.Exists(fileTransferEventArgs.Directory))
					Directory.CreateDirectory(fileTransferEventArgs.Directory);

				// Only the file name part of the offered name is kept, so directory parts supplied
				// by the peer cannot place the file outside the target folder.
				string filename = Path.Combine(fileTransferEventArgs.Directory, Path.GetFileName(fileTransferEventArgs.Filename));

				// FileMode.Create overwrites an existing file of the same name without warning.
				fileTransferEventArgs.TransferStream = new FileStream(filename, FileMode.Create);

				return true;
			}
			catch (Exception ex)
			{
				// Any failure to create the folder or file turns into an error reply for the open
				// request plus an OnError with FileOpenFailed.
				cleanupStreams(fileTransferEventArgs);
				if (OnError != null)
				{
					FileTransferException fte = new FileTransferException(FileTransferErrorCode.FileOpenFailed, ex);
					fte.Sid = fileTransferEventArgs.Sid;
					this.XmppClient.InvokeWithEventArgs(OnError, this, new ExceptionEventArgs(fte));
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false when closing the stream failed, e.g. in its final flush.
		/// </summary>
		private static bool cleanupStreams(FileTransferEventArgs fileTransferEventArgs)
		{
			try
			{
				var fs = fileTransferEventArgs.TransferStream;

				if (fs == null)
					return true;

				// Errors while closing are caught so cleanup can run for every transfer even if
				// one stream is already broken.
				fs.Close();
				fs.Dispose();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion

		#region Methods to start outgoing file transfers

		// since we do not know the sid we return it here, makes
		// it easier to interact with ui's
		private string send(Jid jid, string filename, string description)
		{
			// Build the si query
			Feature f = new Feature();
			f.XData = GetXData();
			
			// A new GUID is used as the session id so it is unique across transfers and can be
			// returned to the caller before any reply arrives.
			string id = Guid.NewGuid().ToString();
			SI si = new SI
			{
				Id = id,
				Profile = StringLookup.GetString(674364156),
				File = GetFileElement(filename, description),
				Feature = f,

			};

			Iq iq = new Iq
			{
				Type = IqType.Set,
				To = jid
			};
			iq.GenerateId();

			iq.Add(si);

			FileTransferEventArgs ftea = new FileTransferEventArgs();

			ftea.Direction = Direction.Outgoing;
			ftea.Jid = jid;
			ftea.SetFileSize(si.File.Size);
			ftea.SetDescription(si.File.Description);
			ftea.Filename = filename;
			ftea.SetSessionId(si.Id);

			this.XmppClient.IqFilter.SendIq(iq, this.DoSend, ftea);

			return si.Id;
		}

		private void DoSend(object sender, IqEventArgs e)
		{
			FileTransferEventArgs state = e.State as FileTransferEventArgs;

			if (e.Iq.Type == IqType.Result)
			{
				// add the file transfer to the current file transfers
				currentTransfers.Add(state);
				
				SI si = e.Iq.Element<SI>();

				if (si != null)
				{
					Feature f = si.Feature;
					if (f != null)
					{
						Matrix.Xmpp.XData.Data d = f.XData;
						if (d != null)
						{
							Field field = d.GetField(StringLookup.GetString(674337119));
							// A reply without the stream method field selects no method.
							string streamMethod = field == null ? null : field.GetValue();

							// decide what to do depending on the stream method
							if (streamMethod == StringLookup.GetString(674364067))
								SendOpen(state);
							else if (streamMethod == StringLookup.GetString(674364337))
								return;
							else
							{
								// No method that was offered is selected, so the transfer cannot start.
								if (this.OnDeny != null)
									this.XmppClient.InvokeWithEventArgs(OnDeny, this, state);
								this.currentTransfers.Remove(state);
							}
						}
					}
				}
			}
			else if (e.Iq.Type == IqType.Error)
			{
				// Any error reply to the offer is reported as a denial, whatever its condition.
				if (this.OnDeny != null)
					this.XmppClient.InvokeWithEventArgs(OnDeny, this, state);

				// remove transfer
				this.currentTransfers.Remove(state);

			}
		}

		#region Build the x data for SI request per JEP-0095

		/// <summary>
		/// Gets the X data, which will be sent in the 
		/// first SI (<see cref="SI"/>) request.
		/// </summary>
		private static Matrix.Xmpp.XData.Data GetXData()
		{
			Matrix.Xmpp.XData.Data data = new Matrix.Xmpp.XData.Data();

			data.Type = FormType.Form;

			// Stream Method (required)
			Field streamMethod = new Field();
			streamMethod.Var = StringLookup.GetString(674337119);
			streamMethod.Type = FieldType.ListSingle;

			streamMethod.AddOption(new Option(StringLookup.GetString(674364067)));
			
			data.AddField(streamMethod);

			return data;
		}

		/// <summary>
		/// Gets a new instance of the file element,
		/// which is contained in the first SI (<see cref="SI"/>)
		/// request.
		/// </summary>
		/// <param name="path">The path to the file.</param>
		/// <param name="description">A file description.</param>
		private static Matrix.Xmpp.StreamInitiation.Profile.FileTansfer.File GetFileElement(string path, string description)
		{
			FileInfo fi = new FileInfo(path);

			Matrix.Xmpp.StreamInitiation.Profile.FileTansfer.File file = new Matrix.Xmpp.StreamInitiation.Profile.FileTansfer.File();
			file.FileName = fi.Name;
			// The size is taken when the offer is built and is later used as the end mark of the
			// outgoing transfer.
			file.Size = fi.Length; // bytes!

			file.Description = description;

			return file;
		}


		#endregion
		#endregion
	}
}

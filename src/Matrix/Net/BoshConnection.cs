using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Matrix.Net
{
    using Matrix.Xml;
    using Body = Matrix.Xmpp.Bosh.Body;

    /// <summary>
    /// One HTTP connection of a BOSH session, carrying one request at a time. Send asks
    /// <see cref="OnGetBody"/> for the body, posts its XML through an HttpWebRequest and hands the
    /// body of the response to <see cref="OnResponse"/>. Everything after the body is built runs
    /// asynchronously, so Send returns at once.
    /// </summary>
    internal class BoshConnection
    {
        private const string ContentType = "text/xml; charset=utf-8";

        /// <summary>
        /// Added to the session's wait to give the longest time a request may stay open.
        /// </summary>
        private const int TimeoutMargin = 30;

        private readonly BoshSocket socket;

        /// <summary>
        /// Each connection has an HTTP connection group of its own, so that its request never
        /// waits for a free place behind the request the other connection holds open.
        /// </summary>
        private readonly string connectionGroup = Guid.NewGuid().ToString();
        private Uri endpointUri;
        private RequestState current;
        private DateTime lastWriteTime = DateTime.Now;

        private volatile bool retrying;
        private volatile bool terminating;
        private volatile bool requestPending;
        private volatile bool writePending;
        private volatile bool readPending;

        /// <summary>
        /// Raised by Send to get the body to post: the listener sets Body and the stanza ids (the ids
        /// of the stanzas in it).
        /// </summary>
        public event EventHandler<BodyEventArgs> OnGetBody;

        /// <summary>
        /// Raised with the new request before it is sent, so that it can still be changed.
        /// </summary>
        public event EventHandler<WebRequestEventArgs> OnWebRequest;

        /// <summary>
        /// Raised with the arguments of OnGetBody once the body is written to the request.
        /// </summary>
        public event EventHandler<BodyEventArgs> OnBodySent;

        /// <summary>
        /// Raised with the body of a response.
        /// </summary>
        public event EventHandler<BodyEventArgs> OnResponse;

        /// <summary>
        /// Raised when a request fails, just before OnException; also when no body was given.
        /// </summary>
        public event EventHandler<EventArgs> OnFailure;

        /// <summary>
        /// Raised when a request fails, with a <see cref="BoshException"/> whose CanRecover says
        /// whether the session may go on. Not raised while terminating.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> OnException;

        internal BoshConnection(BoshSocket socket)
        {
            this.socket = socket;
        }

        /// <summary>
        /// Whether the last request is a session-creation request (Send(true)).
        /// </summary>
        public bool GetRetrying()
        {
            return retrying;
        }

        /// <summary>
        /// Whether a request is under way, from Send until its response is handled.
        /// </summary>
        public bool GetRequestPending()
        {
            return requestPending;
        }

        /// <summary>
        /// Whether a request waits for its response, from Send until the response is handled.
        /// </summary>
        public bool GetReadPending()
        {
            return readPending;
        }

        /// <summary>
        /// Whether a request is still being written, from Send until its body is written.
        /// </summary>
        public bool GetWritePending()
        {
            return writePending;
        }

        /// <summary>
        /// While terminating, a failing request (one aborted on purpose) raises no events.
        /// </summary>
        public void SetTerminating(bool terminating)
        {
            this.terminating = terminating;
        }

        public void SetEndpointUri(Uri uri)
        {
            endpointUri = uri;
        }

        public HttpWebRequest GetCurrentRequest()
        {
            RequestState state = current;
            return state == null ? null : state.GetRequest();
        }

        /// <summary>
        /// When the last body was written; the time of creation before the first.
        /// </summary>
        public DateTime GetLastWriteTime()
        {
            return lastWriteTime;
        }

        /// <summary>
        /// Builds the next body and starts posting it. With retrying set the request is a
        /// session-creation request, and a failure of it is final for the socket.
        /// </summary>
        public void Send(bool retrying)
        {
            this.retrying = retrying;
            requestPending = true;
            writePending = true;
            readPending = true;

            RequestState state = null;
            // The request runs without the caller's SynchronizationContext: Mono's HttpWebRequest
            // hands its completion to the context it finds, and a caller that then blocks (Open
            // followed by a wait) never saw the response of a request that began on its thread.
            SynchronizationContext caller = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                var request = (HttpWebRequest) WebRequest.Create(endpointUri);
                state = new RequestState(request);
                state.SetContentType(ContentType);
                current = state;

                request.Method = "POST";
                request.ContentType = state.GetContentType();
                request.ConnectionGroupName = connectionGroup;
                request.KeepAlive = socket.KeepAlive;
                request.ProtocolVersion = socket.HttpVersion;
                request.ServicePoint.Expect100Continue = false;
                request.Timeout = GetTimeout();

                // The body is built here, on the caller's thread, so that bodies get their rids
                // in the order in which they are sent.
                var e = new BodyEventArgs();
                e.SetWebRequestId(state.GetId());
                if (OnGetBody != null)
                    OnGetBody(this, e);

                if (e.Body == null)
                {
                    if (OnFailure != null)
                        OnFailure(this, new EventArgs());
                    Finish(state);
                    return;
                }

                if (OnWebRequest != null)
                {
                    var args = new WebRequestEventArgs();
                    args.SetWebRequest(request);
                    OnWebRequest(this, args);
                }

                byte[] data = Encoding.UTF8.GetBytes(e.Body.ToString(false));
                request.ContentLength = data.Length;
                request.BeginGetRequestStream(ar => EndWrite(ar, state, e, data), null);
            }
            catch (Exception ex)
            {
                Fail(state, ex);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(caller);
            }
        }

        private void EndWrite(IAsyncResult ar, RequestState state, BodyEventArgs e, byte[] data)
        {
            try
            {
                using (System.IO.Stream stream = state.GetRequest().EndGetRequestStream(ar))
                    stream.Write(data, 0, data.Length);

                lastWriteTime = DateTime.Now;
                writePending = false;

                if (OnBodySent != null)
                    OnBodySent(this, e);

                // The connection manager holds a request for up to wait seconds. A request still
                // open well after that is aborted and counts as a recoverable failure.
                IAsyncResult result = state.GetRequest().BeginGetResponse(EndRead, state);
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, OnTimeout, state, GetTimeout(), true);
            }
            catch (Exception ex)
            {
                Fail(state, ex);
            }
        }

        /// <summary>
        /// The longest time in milliseconds a request may take. Some runtimes apply the request's
        /// own Timeout to asynchronous requests as well; the others get it from OnTimeout.
        /// </summary>
        private int GetTimeout()
        {
            return (socket.Wait + TimeoutMargin) * 1000;
        }

        private static void OnTimeout(object stateObject, bool timedOut)
        {
            if (!timedOut)
                return;

            var state = (RequestState) stateObject;
            if (!state.GetIsCompleted())
            {
                state.SetIsCancelled(true);
                state.GetRequest().Abort();
            }
        }

        private void EndRead(IAsyncResult ar)
        {
            var state = (RequestState) ar.AsyncState;
            try
            {
                string xml;
                using (var response = (HttpWebResponse) state.GetRequest().EndGetResponse(ar))
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    xml = reader.ReadToEnd();
                state.SetIsCompleted(true);

                var body = XmppXElement.LoadXml(xml) as Body;
                if (body == null)
                    throw new BoshException(xml, false);

                var e = new BodyEventArgs { Body = body };
                e.SetWebRequestId(state.GetId());
                if (OnResponse != null)
                    OnResponse(this, e);

                Finish(state);
            }
            catch (Exception ex)
            {
                Fail(state, ex);
            }
        }

        /// <summary>
        /// Reports a failed request, unless terminating, and frees the connection. The flags are
        /// cleared only after the listeners ran, so a listener that waits keeps the connection busy.
        /// </summary>
        private void Fail(RequestState state, Exception ex)
        {
            if (state != null)
                state.SetIsCompleted(true);

            if (!terminating)
            {
                if (OnFailure != null)
                    OnFailure(this, new EventArgs());

                var bosh = ex as BoshException ?? new BoshException(ex, CanRecover(state, ex));
                if (OnException != null)
                    OnException(this, new ExceptionEventArgs(bosh));
            }

            Finish(state);
        }

        /// <summary>
        /// A timeout or a failure of the network may pass; an HTTP error status or a response
        /// that is no body does not.
        /// </summary>
        private static bool CanRecover(RequestState state, Exception ex)
        {
            if (state != null && state.GetIsCancelled())
                return true;

            var web = ex as WebException;
            if (web == null)
                return false;

            switch (web.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.KeepAliveFailure:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.Timeout:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Frees the connection, unless a listener has already started the next request on it.
        /// </summary>
        private void Finish(RequestState state)
        {
            if (state != null && state != current)
                return;

            writePending = false;
            readPending = false;
            requestPending = false;
        }
    }
}

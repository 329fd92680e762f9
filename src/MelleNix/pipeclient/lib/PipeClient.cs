/*
 * Connects to a named pipe and runs an asynchronous read loop that passes each complete incoming
 * message to Connect.ClientMessageReceivedHandler. Start blocks until connected, raises the
 * connected event and issues the first read. Each completed read adds its bytes to an Info
 * accumulator and then either reads again for the rest of the message or hands over the bytes and
 * starts a fresh Info. A zero-byte or failed read counts as disconnection: the disconnected event
 * fires and Stop closes the pipe. SendMessage writes UTF-8 text asynchronously.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using System.IO;
using System.Security.Principal;
using MelleNix.pipeclient;
using MelleNix;

namespace MelleNix.pipeclient
{
    public class PipeClient : ICommunicationClient
    {
        #region Info

        /// <summary>
        /// Accumulator for one incoming message; a new instance is made per message so bytes from
        /// the previous message never mix in.
        /// </summary>
        public class Info
        {
            public readonly byte[] Buffer;
            public readonly StringBuilder StringBuilder;
            public readonly MemoryStream Data;

            public Info()
            {
                Buffer = new byte[BufferSize];
                StringBuilder = new StringBuilder();
                Data = new MemoryStream();
            }
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Define flag of stopping mechanism
        /// </summary>
        public bool _isStopping;

        /// <summary>
        /// Size of each read: a 5000-byte message arrives as reads of 2048, 2048 and 904 bytes.
        /// </summary>
        public const int BufferSize = 2048;

        public readonly string Id;

        /// <summary>
        /// Created in the constructor and closed and disposed by Stop, so a stopped instance cannot
        /// connect again.
        /// </summary>
        public readonly NamedPipeClientStream _pipeClient;

        /// <summary>
        ///     Lock object
        /// </summary>
        public readonly object _lockingObject = new object();

        /// <summary>
        ///     Thread synchronyzer
        /// </summary>
        public readonly SynchronizationContext _synchronizationContext;

        #endregion

        #region Events

        /// <summary>
        ///     Raised when client receive message from server
        /// </summary>
        public event EventHandler<ClientMessageReceivedEventArgs>? ClientMessageReceivedEvent;

        /// <summary>
        ///     Raised when client connected to server
        /// </summary>
        public event EventHandler<ServerConnectedEventArgs>? ServerConnectedEvent;

        /// <summary>
        ///     Raised when client disconnected from the server
        /// </summary>
        public event EventHandler<ServerDisconnectedEventArgs>? ServerDisconnectedEvent;

        #endregion

        #region CTR

        public PipeClient(string serverId)
        {
            // By position, Connect.PIPE_NAME fills NamedPipeClientStream's server-name parameter
            // and serverId fills its pipe-name parameter; Asynchronous lets the BeginRead and
            // BeginWrite calls below run as overlapped I/O.
            _pipeClient = new NamedPipeClientStream(Connect.PIPE_NAME,
                                                    serverId,
                                                    PipeDirection.InOut,
                                                    PipeOptions.Asynchronous,
                                                    TokenImpersonationLevel.None,
                                                    HandleInheritability.None);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Start client
        /// </summary>
        public void Start()
        {
            // Waits up to 300000 ms (five minutes) and throws TimeoutException if no server
            // answers in that time.
            _pipeClient.Connect(300000);

            if (_pipeClient.IsConnected)
            {
                ReadFromServer();
                if (OperatingSystem.IsWindows())
                {
                    // Message mode gives IsMessageComplete the meaning the read callback relies on
                    // to join chunks into one message.
                    _pipeClient.ReadMode = PipeTransmissionMode.Message;
                }
            }

            this.ClientMessageReceivedEvent += Connect.ClientMessageReceivedHandler;

            
        }

        /// <summary>
        ///     Stop client
        /// </summary>
        public void Stop()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    // Blocks until the server has read everything written; on a broken pipe it
                    // throws, which is logged, and finally still closes the pipe.
                    _pipeClient.WaitForPipeDrain();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                _pipeClient.Close();
                _pipeClient.Dispose();
            }
        }

        /// <summary>
        ///     Send message to server with waiting acknowledge status
        /// </summary>
        public Task<TaskResult> SendMessage(string message)
        {
            // Completed either from the write callback or right away below, and never faulted:
            // write errors become a failed TaskResult.
            var taskCompletionSource = new TaskCompletionSource<TaskResult>();

            

            if (_pipeClient.IsConnected)
            {
                byte[] messageArray = Encoding.UTF8.GetBytes(message);

                _pipeClient.BeginWrite(messageArray, 0, messageArray.Length,
                    asyncResult =>
                    {
                        try
                        {
                            _pipeClient.EndWrite(asyncResult);

                            _pipeClient.Flush();

                            taskCompletionSource.SetResult(new TaskResult {IsSuccess = true});
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e);
                            taskCompletionSource.SetResult(new TaskResult {IsSuccess = false, ErrorMessage = e.Message});
                        }

                    }, null);

                // A send that reaches the pipe clears the flag, so the one-time error fires again
                // the next time the connection is lost.
                Connect.oThis.bDisplayError = false;
            }
            else
            {
                Logger.Error("Comunication channel is disactivated.");

                // Only the first send after the connection is lost throws, and it throws
                // synchronously rather than through the task. Later sends return a failed result
                // until a connected send clears the flag. For example, while disconnected the
                // first call throws IOException and the second returns IsSuccess false.
                if (!Connect.oThis.bDisplayError)
                {
                    Connect.oThis.bDisplayError = true;
                    throw new IOException(@"Plugin not connected with the Noren Blink");
                }

                taskCompletionSource.SetResult(new TaskResult {IsSuccess = false, ErrorMessage = "Comunication channel is disactivated."});
            }





            return taskCompletionSource.Task;


        }


        /// <summary>
        /// Does the same completion steps as SendMessage's callback but returns the result directly
        /// and lets exceptions reach the caller.
        /// </summary>
        public TaskResult EndWriteCallBack(IAsyncResult asyncResult)
        {
             _pipeClient.EndWrite(asyncResult);

            _pipeClient.Flush();

            return new TaskResult { IsSuccess = true };
        }

        #region Helpers

        /// <summary>
        /// Issues one asynchronous read with info as its state, so the callback overload below
        /// continues the same message. If BeginRead throws, no further read is issued and the loop
        /// ends.
        /// </summary>
        private void ReadFromServer(Info info)
        {
            try
            {
                _pipeClient.BeginRead(info.Buffer, 0, BufferSize, ReadFromServer, info);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                LogHelper.AddMessageToLog(e.ToString());
            }
        }

        /// <summary>
        /// _isStopping is checked before the lock and again inside it, so a stop that happens while
        /// waiting for the lock is still seen.
        /// </summary>
        private void ReadFromServer()
        {
            if (!_isStopping)
            {
                lock (_lockingObject)
                {
                    if (!_isStopping)
                    {
                        OnServerConnected();

                        ReadFromServer(new Info());
                    }
                }
            }
        }

        private void ReadFromServer(IAsyncResult asyncResult)
        {
            // Stays 0 if EndRead throws, so a failed read is handled the same way as a closed
            // pipe.
            int bytesRead = 0;
            try
            {
                bytesRead = _pipeClient.EndRead(asyncResult);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            if (bytesRead > 0)
            {
                Info? info = asyncResult.AsyncState as Info;

                info.Data.Write(info.Buffer, 0, bytesRead);

                info.StringBuilder.Append(Encoding.UTF8.GetString(info.Buffer, 0, bytesRead));

                // On Windows, chunks are joined until the message ends; on other systems each
                // chunk is handed over as its own message. For 5000 bytes, the first two reads see
                // IsMessageComplete false and the third hands over all 5000.
                if (OperatingSystem.IsWindows() && !_pipeClient.IsMessageComplete)
                {
                    ReadFromServer(info);
                }
                else
                {
                    HandleMessage(info.Data.ToArray());

                    // Reading resumes only after the handler returns, so messages are handled one
                    // at a time, each in a fresh accumulator.
                    ReadFromServer(new Info());
                }
            }
            else
            {
                // Zero bytes means the pipe was closed; the same double check under the lock stops
                // the disconnected event and Stop from running once stopping has begun.
                if (!_isStopping)
                {
                    lock (_lockingObject)
                    {
                        if (!_isStopping)
                        {
                            OnServerDisconnected();

                            Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls Connect's handler directly on the read callback's thread; exceptions are logged so
        /// the loop can go on to the next read.
        /// </summary>
        private void HandleMessage(byte[] message)
        {
            try
            {
                Connect.ClientMessageReceivedHandler(this, new ClientMessageReceivedEventArgs {Message = message});
            }
            catch (Exception ex)
            {
                LogHelper.AddMessageToLog(ex.ToString());
            }
        }

        /// <summary>
        ///     Raise connected event
        /// </summary>
        private void OnServerConnected()
        {
            ServerConnectedEvent?.Invoke(this, new ServerConnectedEventArgs {ClientId = Id});

            LogHelper.AddMessageToLog("Connected to PipeServer");
        }

        /// <summary>
        ///     Raise disconnected event
        /// </summary>
        private void OnServerDisconnected()
        {
            // Handlers run on the read callback's thread before Stop closes the pipe.
            ServerDisconnectedEvent?.Invoke(this, new ServerDisconnectedEventArgs {ClientId = Id});

            LogHelper.AddMessageToLog("Connection Terminated.");
        }

        #endregion

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// The Single Instance class provides a mechanism for synchronizing across multiple processes using
    /// a named mutex. It also provides a pipe through which the primary process can return information
    /// to subsequent processes. A new class that uses primaryInstanceResponses allows for an initial
    /// slow startup, than primary subscribes to subsequent startups on the pipe to avoid any second, third,
    /// or nth startup both from waiting for mutex timeout, and from doing network ops that can take a while
    /// when we are in a pool of updates.
    /// </summary>
    public class SingleInstance : GlobalMutex
    {
        private const int PipeBufferSize = 2048;

        private readonly string pipeName;
        private NamedPipeServerStream openPipeServer;
        private Dictionary<string, PrimaryInstanceResponse> primaryInstanceResponses;

        public delegate string PrimaryInstanceResponse();

        /// <summary>
        /// Initializes a new instance of the SingleInstance class.
        /// </summary>
        /// <param name="mutexName">The name of the mutex used to ensure single instance.</param>
        /// <param name="pipeName">The name of the pipe used to return information from the primary process.
        /// If none is specified, the mutex name is used.</param>
        /// <param name="logger">The logger for recording events and errors.</param>
        /// <param name="report">The report for reporting errors.</param>
        public SingleInstance(string mutexName, string pipeName = null, ILogger logger = null, IReport report = null)
            : base(GenerateUniqueName(mutexName), logger, report)
        {
            // A null pipeName falls back to the plain mutex name, without the "Global\" prefix the
            // mutex gets.
            this.pipeName = pipeName ?? mutexName;
            openPipeServer = null;
            primaryInstanceResponses = new Dictionary<string,PrimaryInstanceResponse>();
        }

        /// <summary>
        /// Releases the mutex and closes the named pipe.
        /// </summary>
        public override void Release()
        {
            // The mutex is released first, then the pipe is closed, so no new server is created
            // for an owner that has let go.
            base.Release();
            StopNamedPipeServer();
        }

        /// <summary>
        /// Determines if we are currently the primary process. If we aren't the primary process then
        /// optionally waits until a WaitHandle timeout and returns. If we are the primary process then
        /// this returns immediately. If the wait times out, it assumes that the current
        /// process should be the primary process.
        /// </summary>
        /// <param name="waitIfNecessary">If true and we are not yet the primary process then this function waits
        /// until we acquire the mutex.</param>
        /// <returns>True if this is the primary instance, false otherwise.</returns>
        public bool IsPrimaryInstance(bool waitIfNecessary = false)
        {
            if (Acquired)
            {
                return true;
            }

            // Wait for the timeout and continue even if we don't acquire the mutex.
            if (waitIfNecessary && !Wait(20000))
            {
                Record.Log(Logger, "SingleInstance.IsPrimaryInstance", "Wait timed out. Allowing Update Service to run.");
                // Marks ownership even though the mutex is not held, so OnMutexAcquired never runs
                // and no pipe server is created.
                Acquired = true;
            }

            return Acquired;
        }

        /// <summary>
        /// Adds a callback that will be invoked when a request is made of the primary
        /// instance by secondary instances.
        /// </summary>
        /// <param name="request">Request that must be matched.</param>
        /// <param name="response">Delegate to invoke.</param>
        public void AddPrimaryInstanceResponse(string request, PrimaryInstanceResponse response)
        {
            // Dictionary.Add throws when the same request is registered twice.
            primaryInstanceResponses.Add(request, response);
        }

        /// <summary>
        /// Sends a request to the primary instance. If this is the primary instance, then the
        /// response is returned without sending a request.
        /// </summary>
        /// <param name="request">The request to send.</param>
        /// <returns>The response from the primary process if this was a secondary process. Otherwise,
        /// the response from this process.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification="The exception will be logged so that execution can continue if the request fails.")]
        public string SendRequestToPrimary(string request)
        {
            Record.Log(Logger, "UpdateServiceStarterPresenter.SendRequestToPrimary", "Sending request: " + request);
            
            // If we are the primary instance, we don't have to send a request. The response
            // is composed locally instead.
            if (Acquired)
            {
                Record.Log(Logger, "UpdateServiceStarterPresenter.SendRequestToPrimary", "Not sending request because this is already the primary instance.");
                // The primary answers its own request directly, with the same lookup the pipe
                // server uses.
                return ComposePipeServerResponse(request);
            }

            try
            {
                using (NamedPipeClientStream pipe =
                    new NamedPipeClientStream(
                        ".",
                        pipeName,
                        PipeDirection.InOut,
                        PipeOptions.Asynchronous))
                {
                    // Throws after 5 s with no server; the catch turns that into an empty
                    // response.
                    pipe.Connect(5000); // If it needs 5 seconds, proceed, but don't hang for 30.

                    WriteToPipe(pipe, request);
                    // One read only; a reply longer than one buffer is cut short.
                    string response = ReadFromPipe(pipe);

                    Record.Log(Logger, "UpdateServiceStarterPresenter.SendRequestToPrimary", "    got response: " + response);
                    return response;
                }
            }
            catch (Exception e)
            {
                Record.ReportError(Report, ErrorCode.SingleInstanceMutex_Error, "UpdateServiceStarterPresenter.SendRequestToPrimary", false, e, "Exception thrown while sending request.");
                // An empty string is also the reply to an unknown request, so callers cannot tell
                // the two apart.
                return string.Empty;
            }
        }

        #region Private methods

        /// <summary>
        /// Called when the primary mutex was previously acquired, opening the named pipe for communication
        /// with secondary processes.
        /// </summary>
        protected override void OnMutexAcquired()
        {
            // The pipe exists only while this process is primary.
            CreateNamedPipeServer();
        }

        /// <summary>
        /// Generates the unique name for a global mutex as specified by https://msdn.microsoft.com/en-us/library/windows/desktop/aa382954(v=vs.85).aspx
        /// </summary>
        /// <param name="name">The mutex name to use.</param>
        /// <returns>The unique mutex name.</returns>
        private static string GenerateUniqueName(string name)
        {
            // To get a cross-session mutex, we use "Global\" as the first part of this name.
            // by default, mutexes are unique only within a session.
            return "Global\\" + name;
        }

        /// <summary>
        /// Creates an asynchronous server that accepts pipe connections. When a connection is accepted,
        /// the ProcessPipeClientRequests method will be called to process that connection.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification="FxCop is confused by the use of Interlocked.Exchange to transfer ownership of the named pipe. It is being disposed correctly.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "The exception will be logged so that execution can continue if the named pipe server cannot be created.")]
        private void CreateNamedPipeServer()
        {
            // If you swap out the pipe, this would be a bug. Try to catch it early.
            // This isn't thread-safe so it won't catch cross-thread mistakes though.
            if (!(openPipeServer == null))
            {
                Record.Log(Logger, "SingleInstance.CreateNamedPipeServer", "Warning! Single instance is creating " +
                    "a named pipe when there is already an open one.");
            }
            
            try
            {
                // Construct a security description that makes the named pipe available to all users. This allows
                // different user accounts of secondary processes to communicate with the primary process that
                // would otherwise not have had permissions to do so.
                PipeSecurity allUserAccess = new PipeSecurity();
                // Any authenticated account gets read/write access, so secondaries under other users
                // can connect. The current account keeps full control to create further instances.
                PipeAccessRule rule = new PipeAccessRule(
                    new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                    PipeAccessRights.ReadWrite,
                    AccessControlType.Allow);
                
                allUserAccess.AddAccessRule(rule);
                allUserAccess.AddAccessRule(new PipeAccessRule(
                    WindowsIdentity.GetCurrent().User,
                    PipeAccessRights.FullControl,
                    AccessControlType.Allow));

                // Create a new named pipe. A thread-unsafe assignment isn't good enough. Do it
                // thread-safely or you're screwed.
                // We could use a plain old local variable, since this is a one-shot call, but I think
                // this way's clearer.
                NamedPipeServerStream newPipeServer =
                    new NamedPipeServerStream(
                        pipeName,
                        PipeDirection.InOut,
                        -1, // Infinite instances. Might not be necessary, but why not?
                        PipeTransmissionMode.Byte,
                        PipeOptions.WriteThrough | PipeOptions.Asynchronous,
                        PipeBufferSize,
                        PipeBufferSize,
                        allUserAccess);

                try
                {
                    // Ditto there on the saftey.
                    Interlocked.Exchange(ref openPipeServer, newPipeServer);
                }
                catch (Exception)
                {
                    // This saves us from leaking a pipe if we do, in fact, get an exception.
                    AstDisposable.Dispose(newPipeServer);
                    // Re-throw. We don't have enough info to recover here.
                    throw;
                }

                // Wait for a client to connect to the server by calling the passed in lambda.
                openPipeServer.BeginWaitForConnection(delegate(IAsyncResult result)
                    {
                        // Passing this in as the callback's stateobject.
                        SingleInstance self = (SingleInstance)result.AsyncState;
                        self.ProcessPipeClientRequests(result);
                    }, 
                    this); // State object, aka what will be in .AsyncState
            }
            catch (Exception e)
            {
                // If we can't do this, the application will be running on mulitple processes at once.
                Record.ReportError(Report, ErrorCode.SingleInstanceMutex_Error, "SingleInstance.SingleInstance", false, e,
                    "Exception caught while constructing mutex. Assuming another instance is not running...");
            }
        }

        /// <summary>
        /// Stops the named pipe server and frees up its resources.
        /// </summary>
        private void StopNamedPipeServer()
        {
            // Take the pipe atomically so no other thread uses it after it is disposed.
            AstDisposable.Dispose(Interlocked.Exchange(ref openPipeServer, null));
        }

        /// <summary>
        /// Called by the named pipe server when a connection from a secondary process is made. This function reads
        /// the request from the pipe, determines what response should be returned, and writes the response back
        /// to the secondary instance. This function will recreate an asynchronous server right away to allow for
        /// multiple secondary instances to connect simultaneously.
        /// </summary>
        /// <param name="result">The asynchronous result returned by the named pipe server.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification="Don't want the real exception to be hidden if another exception is thrown inside the catch block.")]
        private void ProcessPipeClientRequests(IAsyncResult result)
        {
            try
            {
                Record.Log(Logger, "UpdateServiceStarterPresenter.ProcessPipeClientRequests", "Processing a client request.");
                
                // Store current server pipe in a local variable. 'result' will be the server
                // stream that accepted the client connection. Using a local variable here ensures
                // that we're the only thread talking to our instance of the pipe.
                using (NamedPipeServerStream serverPipe = Interlocked.Exchange(ref openPipeServer, null))
                {
                    // Don't try to process client requests if we've closed the pipe. That's
                    // bad for lots of reasons.
                    if (serverPipe == null)
                    {
                        Record.Log(Logger, "UpdateServiceStarterPresenter.ProcessPipeClientRequests", "    Pipe is closed. Returning.");
                        return;
                    }

                    // Must run before anything is read, to complete the asynchronous accept.
                    serverPipe.EndWaitForConnection(result);

                    // Perform this here after ending the last connection outside of the critical region so that
                    // we are closest to being ready for the next client.
                    CreateNamedPipeServer();

                    string serverResponse = string.Empty;

                    // Read request from client. Let exceptions propagate up -- we don't *really* know what
                    // happened here.
                    try
                    {
                        string request = ReadFromPipe(serverPipe);

                        Record.Log(Logger, "UpdateServiceStarterPresenter.ProcessPipeClientRequests", "    Request: " + request);

                        serverResponse = ComposePipeServerResponse(request);
                    }
                    catch (Exception)
                    {
                        // Let the client know the oh-so-helpful unhelpful news we just found out in our
                        // exception. Another catch block is probably existing to report the failure for us,
                        // so we can just swallow this exception (if it even occurs -- writing to a pipe
                        // in bad states is no sure thing).
                        try
                        {
                            // The client gets the word "Exception" instead of waiting for a reply
                            // that will not come.
                            WriteToPipe(serverPipe, "Exception");
                        }
                        catch (Exception)
                        {
                            // Whatever.
                        }

                        // Rethrow so that the outer handler reports the original exception.
                        throw;
                    }
                    Record.Log(Logger, "UpdateServiceStarterPresenter.ProcessPipeClientRequests", "    Sending response: " + serverResponse);
                    // Write response to client.
                    WriteToPipe(serverPipe, serverResponse);
                }
            }
            catch (Exception e)
            {
                Record.ReportError(Report, ErrorCode.GlobalMutex_Error, "SingleInstance.ProcessPipeClientRequests", false, e,
                                "Exception thrown in mutex thread");
            }
        }

        /// <summary>
        /// Composes a response to a request that was received on the pipe.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>If the request is known to us, the response is returned. Otherwise an empty string.</returns>
        private string ComposePipeServerResponse(string request)
        {
            PrimaryInstanceResponse pipeResponse;
            if (primaryInstanceResponses.TryGetValue(request, out pipeResponse))
            {
                return pipeResponse.Invoke();
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads a string from a (presumably) connected pipe
        /// </summary>
        /// <param name="pipe"></param>
        /// <returns></returns>
        private static string ReadFromPipe(PipeStream pipe)
        {
            // Read data from the connected client
            byte[] messageBuffer = new byte[pipe.OutBufferSize];

            int bytesRead = pipe.Read(messageBuffer, 0, pipe.OutBufferSize);

            // An odd byte count leaves the last half character unused.
            return Encoding.Unicode.GetString(messageBuffer, 0, bytesRead);
        }

        /// <summary>
        /// Writes a string to a (presumably) connected pipe
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="info"></param>
        private static void WriteToPipe(PipeStream pipe, string info)
        {
            byte[] responseBuffer = Encoding.Unicode.GetBytes(info);
            // Longer text is cut to the buffer size. Example: 1500 chars is 3000 bytes, cut to
            // 2048, which is 1024 chars.
            int bytesToWrite = Math.Min(responseBuffer.Length, pipe.InBufferSize); // Clamp to in buffer size!
            pipe.Write(responseBuffer, 0, bytesToWrite);
            // Flush pushes the bytes to the peer, because the other side makes a single read.
            pipe.Flush();
        }
        #endregion
    }
}

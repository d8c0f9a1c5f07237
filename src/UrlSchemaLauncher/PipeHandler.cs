/*
 * Owns one named-pipe server end through which the launcher hands a JSON message to the client
 * process it starts. The pipe name is random per instance, and the client learns it from its
 * command line via GetPipeName. SendMessage then blocks until the client connects and writes the
 * message. Cleanup happens only in the finalizer.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;

namespace UrlSchemaLauncher
{
    public class PipeHandler
    {
        private const int MaxNumberOfPipeServerInstances = 4;
        private readonly NamedPipeServerStream _pipeStream;
        private readonly string _pipeName;
        private readonly CancellationTokenSource _taskCancellationTokenSource = new CancellationTokenSource();

        public PipeHandler()
        {
            // A fresh GUID per handler keeps separate launcher runs off each other's pipe.
            _pipeName = $"vw-{Guid.NewGuid()}";
            // Up to four server instances may share this name; this object opens one, for reading
            // and writing.
            _pipeStream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, MaxNumberOfPipeServerInstances);
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, since the class offers no
        /// Dispose.
        /// </summary>
        ~PipeHandler()
        {
            _pipeStream.Close();
            _taskCancellationTokenSource.Cancel();
            _taskCancellationTokenSource.Dispose();
        }

        public string GetPipeName()
        {
            return _pipeName;
        }

        public void SendMessage(object message)
        {
            // The writer is never disposed, because disposing a StreamWriter closes the pipe
            // stream under it.
            var currentWriter = new StreamWriter(_pipeStream);

            try
            {
                var currentMessage = JsonConvert.SerializeObject(message);

                // Blocks until a client connects; WaitForConnection on an already connected stream
                // throws InvalidOperationException, so a second SendMessage on one handler fails
                // here.
                _pipeStream.WaitForConnection();
                currentWriter.Write(currentMessage);
                currentWriter.Flush();
                // Waits until the client has read every written byte.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) _pipeStream.WaitForPipeDrain();
            }
            finally
            {
                // WaitForPipeDrain is Windows only: elsewhere it throws after the message went through.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && _pipeStream.IsConnected) _pipeStream.WaitForPipeDrain();
            }
        }
    }
}

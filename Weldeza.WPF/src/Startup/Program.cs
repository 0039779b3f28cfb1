using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Startup
{
    /// <summary>
    /// Keeps one running copy per executable path. Later launches send their arguments to the first
    /// copy over a named pipe.
    /// </summary>
    class SingleInstanceAppManager
    {
        public bool IsMainInstance { get; }
        public bool ShouldShutDown { get; private set; }

        public IObservable<IEnumerable<string>> ArgumentsReceived { get; }
        public IObservable<Unit> ShutDown { get; }

        private readonly Mutex mutex;
        private readonly string applicationId;
        private readonly string[] arguments;

        private readonly Subject<IEnumerable<string>> argumentsReceived = new Subject<IEnumerable<string>>();
        private readonly Subject<Unit> shutDown = new Subject<Unit>();

        public SingleInstanceAppManager(string[] arguments, string appExecutablePath)
        {
            this.arguments = arguments;
            // The hash of the executable path names both the mutex and the pipe, so copies
            // installed at different paths run independently.
            applicationId = appExecutablePath.ToSha256();

            // Ownership is requested at creation, and the field keeps the mutex alive for the life
            // of this object.
            mutex = new Mutex(true, applicationId, out var isMainInstance);
            IsMainInstance = isMainInstance;

            ArgumentsReceived = argumentsReceived.AsObservable();
            ShutDown = shutDown.AsObservable();

            if (IsMainInstance)
            {
                Task.Run(listenForArgumentsFromAnotherInstance);
            }
            else
            {
                passArgumentsToMainInstance();
            }
        }

        internal void InitiateShutdown()
        {
            shutDown.OnNext(Unit.Default);
        }

        public void SetForShutDown()
        {
            ShouldShutDown = true;
        }

        private void passArgumentsToMainInstance()
        {
            try
            {
                using (var pipeStream = new NamedPipeClientStream(applicationId))
                using (var writer = new System.IO.StreamWriter(pipeStream))
                {
                    // Waits at most 200 ms. If the main instance does not answer, the arguments
                    // are dropped.
                    pipeStream.Connect(200);
                    // One argument per line. Disposing the writer flushes it and closes the pipe,
                    // which ends the reading loop on the other side.
                    arguments.ForEach(arg => { writer.WriteLine(arg); });
                }
            }
            catch
            {
                // Handle communication exceptions silently because 
                // there is no point in showing them to the user
            }
        }

        private void listenForArgumentsFromAnotherInstance()
        {
            try
            {
                using (var pipeStream = new NamedPipeServerStream(applicationId))
                using (var reader = new System.IO.StreamReader(pipeStream))
                {
                    pipeStream.WaitForConnection();

                    var arguments = new List<string>();
                    while (pipeStream.IsConnected)
                    {
                        // ReadLine can return null when the client disconnects, and the filter
                        // below removes such entries.
                        arguments.Add(reader.ReadLine());
                    }

                    arguments.RemoveAll(a => string.IsNullOrEmpty(a));

                    // Published on a separate task, so a slow subscriber does not delay the next
                    // listening cycle.
                    Task.Run(() => argumentsReceived.OnNext(arguments));
                }
            }
            catch
            {
                // Handle communication exceptions silently because 
                // there is no point in showing them to the user
            }
            finally
            {
                // Starts listening again after every client and after every failure, so only one
                // client is served at a time.
                Task.Run(listenForArgumentsFromAnotherInstance);
            }
        }
    }
}

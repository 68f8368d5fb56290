using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell {
    /// <summary>
    /// Lets only one copy of the application run. The first process to claim the unique name owns
    /// a named mutex and listens on a named pipe; a later launch sends its full command line
    /// through that pipe to the running copy, where it arrives in
    /// <see cref="ISingleInstanceApp.SignalExternalCommandLineArgs"/>, and then returns.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp {
        private const string PIPE_NAME_SEPARATOR = ":";
        private const string PIPE_NAME_SUFFIX = "CommandLinePipe";

        private static Mutex _ownerMutex;
        private static string _pipeName;
        private static Thread _listenerThread;
        private static volatile bool _listening;

        /// <summary>
        /// Returns true for the first instance; a later instance hands its command line to the
        /// first one and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName) {
            // The names include the user, so each session runs its own copy.
            string mutexName = uniqueName + Environment.UserName;
            _pipeName = String.Concat(mutexName, PIPE_NAME_SEPARATOR, PIPE_NAME_SUFFIX);

            bool isFirstCopy;
            _ownerMutex = new Mutex(true, mutexName, out isFirstCopy);
            if (isFirstCopy) {
                StartListening();
            }
            else {
                SendCommandLineToFirstCopy(Environment.GetCommandLineArgs());
            }

            return isFirstCopy;
        }

        /// <summary>
        /// Stops listening and releases the mutex so that a new copy can start.
        /// </summary>
        public static void Cleanup() {
            _listening = false;
            if (_listenerThread != null) {
                // Wakes the listener if it is waiting for a connection.
                try {
                    using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out)) {
                        client.Connect(100);
                    }
                }
                catch (Exception) {
                }
                _listenerThread = null;
            }

            if (_ownerMutex != null) {
                _ownerMutex.Close();
                _ownerMutex = null;
            }
        }

        private static void StartListening() {
            _listening = true;
            _listenerThread = new Thread(ListenForArguments) {
                IsBackground = true,
                Name = "SingleInstance listener"
            };
            _listenerThread.Start();
        }

        private static void ListenForArguments() {
            while (_listening) {
                try {
                    using (var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1)) {
                        server.WaitForConnection();
                        if (!_listening)
                            break;

                        var args = new List<string>();
                        using (var reader = new StreamReader(server, Encoding.UTF8)) {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                                args.Add(line);
                        }

                        HandOnCommandLine(args);
                    }
                }
                catch (IOException) {
                    // A broken connection loses that launch's arguments only.
                }
            }
        }

        private static void SendCommandLineToFirstCopy(IList<string> args) {
            try {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out)) {
                    client.Connect(5000);
                    using (var writer = new StreamWriter(client, new UTF8Encoding(false))) {
                        foreach (string arg in args)
                            writer.WriteLine(arg);
                    }
                }
            }
            catch (Exception) {
                // The running copy did not answer in time; this launch simply ends.
            }
        }

        private static void HandOnCommandLine(IList<string> args) {
            // The application may not exist yet (or any more) when a later launch signals.
            var application = Application.Current as TApplication;
            if (application == null)
                return;

            // The receiver reads the main window, which only the UI thread may touch.
            application.Dispatcher.BeginInvoke(new Action(() => application.SignalExternalCommandLineArgs(args)));
        }
    }
}

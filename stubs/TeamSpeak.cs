// Stand-in for the TeamSpeak SDK (the commercial voice library and its voice server, not to be
// had here). Written from the project's calls only (VoiceManager.cs). There is no voice server:
// a started connection goes connecting, then established, on a thread-pool thread, and stopping
// it goes to disconnected. The machine has one sound mode with one capture and one playback
// device, which a connection opens and closes; no sound moves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TeamSpeak.Sdk
{
    public enum ConnectStatus
    {
        STATUS_DISCONNECTED,
        STATUS_CONNECTING,
        STATUS_CONNECTION_ESTABLISHED
    }

    public enum Error
    {
        ERROR_ok
    }

    [Flags]
    public enum LogTypes
    {
        NONE = 0
    }

    public class TeamSpeakException : Exception
    {
        public TeamSpeakException(string message)
            : base(message)
        {
        }
    }
}

namespace TeamSpeak.Sdk.Client
{
    public static class Library
    {
        // The one sound mode and its devices; the IDs have the form of Windows endpoint IDs, as
        // the real library's devices do on Windows.
        internal const string Mode = "Windows Audio Session";
        internal static readonly ISoundDevice[] CaptureDevices =
        {
            new SoundDevice("{0.0.1.00000000}.{5b1f2d3e-4c6a-4e8b-9d0f-1a2b3c4d5e6f}")
        };
        internal static readonly ISoundDevice[] PlaybackDevices =
        {
            new SoundDevice("{0.0.0.00000000}.{8c7d6e5f-4a3b-4c2d-8e1f-0a9b8c7d6e5f}")
        };

        // Started connections, which share the one in-process "server" and its client IDs.
        static readonly List<Connection> Connections = new List<Connection>();
        static readonly Random Random = new Random();

        public static bool IsInitialized { get; private set; }

        public static void Initialize(LibraryParameters parameters)
        {
            if (IsInitialized)
                throw new TeamSpeakException("The library is already initialized.");
            IsInitialized = true;
        }

        public static Connection SpawnNewConnection()
        {
            Initialized();
            return new Connection();
        }

        /// <summary>
        /// A new random identity, in base64 as the real library's are.
        /// </summary>
        public static string CreateIdentity()
        {
            Initialized();
            byte[] bytes = new byte[64];
            lock (Random)
            {
                Random.NextBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }

        public static string[] GetCaptureModes()
        {
            Initialized();
            return new[] { Mode };
        }

        public static ISoundDevice[] GetCaptureDevices(string mode)
        {
            Initialized();
            return mode == Mode ? CaptureDevices.ToArray() : new ISoundDevice[0];
        }

        public static string[] GetPlaybackModes()
        {
            Initialized();
            return new[] { Mode };
        }

        public static ISoundDevice[] GetPlaybackDevices(string mode)
        {
            Initialized();
            return mode == Mode ? PlaybackDevices.ToArray() : new ISoundDevice[0];
        }

        static void Initialized()
        {
            if (!IsInitialized)
                throw new TeamSpeakException("The library is not initialized.");
        }

        /// <summary>
        /// Gives the connection the lowest free client ID, as a server does.
        /// </summary>
        internal static ushort Join(Connection connection)
        {
            lock (Connections)
            {
                ushort id = 1;
                while (Connections.Any(c => c.Self.ID == id))
                {
                    id++;
                }
                Connections.Add(connection);
                return id;
            }
        }

        internal static void Leave(Connection connection)
        {
            lock (Connections)
            {
                Connections.Remove(connection);
            }
        }

        internal static Client[] Clients()
        {
            lock (Connections)
            {
                return Connections.Where(c => c.Established).Select(c => c.Self).ToArray();
            }
        }
    }

    public class LibraryParameters
    {
        public LibraryParameters(string soundBackendsPath)
        {
        }

        public LogTypes UsedLogTypes { get; set; }
    }

    public interface ISoundDevice
    {
        string ID { get; }
    }

    class SoundDevice : ISoundDevice
    {
        public SoundDevice(string id)
        {
            ID = id;
        }

        public string ID { get; }
    }

    public class Client
    {
        public ushort ID { get; internal set; }
        public bool InputMuted { get; set; }
    }

    public class Channel
    {
        public ulong ID { get; }
    }

    public enum Visibility
    {
    }

    public class Preprocessor
    {
        public bool Agc { get; set; }
        public float AgcLevel { get; set; }
        public int AgcMaxGain { get; set; }
        public bool Denoise { get; set; }
        public bool EchoCanceling { get; set; }
        public bool Vad { get; set; }
        public int VadExtraBufferSize { get; set; }
        public float VadLevel { get; set; }
    }

    public class Connection
    {
        // How long connecting takes.
        const int ConnectingTime = 50;

        readonly object SyncRoot = new object();
        ConnectStatus Status = ConnectStatus.STATUS_DISCONNECTED;
        // The last StatusChanged raised; each new one runs after it, so they arrive in order.
        Task Raised = Task.FromResult(0);
        bool Closed;

        internal Connection()
        {
        }

        public event Action<Connection, ConnectStatus, Error> StatusChanged = delegate { };

        // Raised by a voice server only, and there is none here.
#pragma warning disable CS0067
        public event Action<Client, Channel, Channel, Visibility, Client, string> ClientMoved;
        public event Action<Client> WhisperIgnored;
        public event Action<Connection, string> ServerStop;
#pragma warning restore CS0067

        public Client Self { get; } = new Client();
        public ISoundDevice CaptureDevice { get; private set; }
        public ISoundDevice PlaybackDevice { get; private set; }
        public Preprocessor Preprocessor { get; } = new Preprocessor();

        internal bool Established => Status == ConnectStatus.STATUS_CONNECTION_ESTABLISHED;

        /// <summary>
        /// The clients on the server: this process's established connections.
        /// </summary>
        public IEnumerable<Client> AllClients => Library.Clients();

        /// <summary>
        /// Connects: STATUS_CONNECTING at once and STATUS_CONNECTION_ESTABLISHED shortly after,
        /// each raised on a thread-pool thread. The task ends once established has been raised,
        /// or is cancelled if the connection is stopped first.
        /// </summary>
        public Task Start(string identity, string ip, uint port, string nickname, string serverPassword = "",
            string[] defaultChannel = null, string defaultChannelPassword = null)
        {
            lock (SyncRoot)
            {
                Open();
                if (Status != ConnectStatus.STATUS_DISCONNECTED)
                    throw new TeamSpeakException("The connection is already started.");
                if (string.IsNullOrEmpty(identity) || string.IsNullOrEmpty(ip) || port == 0 || string.IsNullOrEmpty(nickname))
                    throw new TeamSpeakException("An identity, a server address, a port and a nickname are needed.");
                SetStatus(ConnectStatus.STATUS_CONNECTING);
            }
            return Task.Run(async () =>
            {
                await Task.Delay(ConnectingTime);
                Task raised;
                lock (SyncRoot)
                {
                    if (Status != ConnectStatus.STATUS_CONNECTING)
                        throw new OperationCanceledException("The connection was stopped.");
                    Self.ID = Library.Join(this);
                    raised = SetStatus(ConnectStatus.STATUS_CONNECTION_ESTABLISHED);
                }
                await raised;
            });
        }

        /// <summary>
        /// Disconnects; STATUS_DISCONNECTED is raised on a thread-pool thread.
        /// </summary>
        public Task Stop(string quitMessage)
        {
            lock (SyncRoot)
            {
                Open();
                return Disconnect();
            }
        }

        /// <summary>
        /// Frees the connection: it is stopped and its devices closed; it cannot be used again.
        /// </summary>
        public void Close()
        {
            lock (SyncRoot)
            {
                if (Closed)
                    return;
                Disconnect();
                CaptureDevice = null;
                PlaybackDevice = null;
                Closed = true;
            }
        }

        public void AllowWhispersFrom(Client client)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            Open();
        }

        /// <summary>
        /// Opens the capture device; null opens the default one.
        /// </summary>
        public void OpenCapture(ISoundDevice device)
        {
            lock (SyncRoot)
            {
                CaptureDevice = OpenDevice(CaptureDevice, device, Library.CaptureDevices, "capture");
            }
        }

        public void OpenPlayback(ISoundDevice device)
        {
            lock (SyncRoot)
            {
                PlaybackDevice = OpenDevice(PlaybackDevice, device, Library.PlaybackDevices, "playback");
            }
        }

        public void CloseCaptureDevice()
        {
            lock (SyncRoot)
            {
                Open();
                if (CaptureDevice == null)
                    throw new TeamSpeakException("No capture device is open.");
                CaptureDevice = null;
            }
        }

        public void ClosePlaybackDevice()
        {
            lock (SyncRoot)
            {
                Open();
                if (PlaybackDevice == null)
                    throw new TeamSpeakException("No playback device is open.");
                PlaybackDevice = null;
            }
        }

        ISoundDevice OpenDevice(ISoundDevice open, ISoundDevice device, ISoundDevice[] devices, string kind)
        {
            Open();
            if (open != null)
                throw new TeamSpeakException($"A {kind} device is already open.");
            if (device == null)
                return devices[0];
            ISoundDevice found = devices.FirstOrDefault(d => d.ID == device.ID);
            if (found == null)
                throw new TeamSpeakException($"There is no {kind} device {device.ID}.");
            return found;
        }

        /// <summary>
        /// Under SyncRoot.
        /// </summary>
        Task Disconnect()
        {
            if (Status == ConnectStatus.STATUS_DISCONNECTED)
                return Raised;
            Library.Leave(this);
            Self.ID = 0;
            return SetStatus(ConnectStatus.STATUS_DISCONNECTED);
        }

        /// <summary>
        /// Under SyncRoot: raises StatusChanged for the new status after the ones before it.
        /// </summary>
        Task SetStatus(ConnectStatus status)
        {
            Status = status;
            Raised = Raised.ContinueWith(t => StatusChanged(this, status, Error.ERROR_ok), TaskScheduler.Default);
            return Raised;
        }

        void Open()
        {
            if (Closed)
                throw new TeamSpeakException("The connection is closed.");
        }
    }
}

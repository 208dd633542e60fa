// Stand-in for NAudio.CoreAudioApi, the Windows audio endpoints: NAudio's MMDeviceEnumerator
// works through Windows COM (ole32.dll), which is not under Mono. Written from the project's
// calls only (VoiceManager.cs, NotificationClientImplementation.cs). This machine has no default
// endpoint until one is set by MMDeviceEnumerator.RaiseDefaultDeviceChanged, the stand-in's way
// to simulate a change of the default device; that also notifies the registered clients.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture
    }

    /// <summary>
    /// Windows keeps a default device per role and raises a change for each.
    /// </summary>
    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }

    // Named by IMMNotificationClient only: no state or property change is raised here.
    public enum DeviceState
    {
    }

    public struct PropertyKey
    {
    }

    public class MMDevice
    {
        internal MMDevice(string id)
        {
            ID = id;
        }

        public string ID { get; }
    }

    public class MMDeviceEnumerator
    {
        // The machine's state, shared by every enumerator as Windows shares it: the default
        // endpoint ID per flow and role, and the registered notification clients.
        static readonly object SyncRoot = new object();
        static readonly Dictionary<Tuple<DataFlow, Role>, string> Defaults = new Dictionary<Tuple<DataFlow, Role>, string>();
        static readonly List<IMMNotificationClient> Clients = new List<IMMNotificationClient>();

        public bool HasDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            lock (SyncRoot)
            {
                return Defaults.ContainsKey(Tuple.Create(dataFlow, role));
            }
        }

        /// <summary>
        /// Throws COMException (element not found) when there is no default endpoint, as the real
        /// one does.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            lock (SyncRoot)
            {
                if (!Defaults.TryGetValue(Tuple.Create(dataFlow, role), out string id))
                    throw new COMException("Element not found. (Exception from HRESULT: 0x80070490)", unchecked((int)0x80070490));
                return new MMDevice(id);
            }
        }

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            lock (SyncRoot)
            {
                Clients.Add(client);
            }
            return 0;
        }

        /// <summary>
        /// Not part of NAudio: simulates a change of the default endpoint for dataFlow and role.
        /// The device id becomes the default (null or empty: there is none any more), and every
        /// registered client's OnDefaultDeviceChanged is called on the calling thread.
        /// </summary>
        public static void RaiseDefaultDeviceChanged(DataFlow dataFlow, Role role, string id)
        {
            IMMNotificationClient[] clients;
            lock (SyncRoot)
            {
                if (string.IsNullOrEmpty(id))
                    Defaults.Remove(Tuple.Create(dataFlow, role));
                else
                    Defaults[Tuple.Create(dataFlow, role)] = id;
                clients = Clients.ToArray();
            }
            foreach (IMMNotificationClient client in clients)
            {
                client.OnDefaultDeviceChanged(dataFlow, role, id);
            }
        }
    }
}

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState newState);
        void OnDeviceAdded(string pwstrDeviceId);
        void OnDeviceRemoved(string deviceId);
        void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);
        void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
    }
}

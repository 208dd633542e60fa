/*
 * Forwards Windows audio default-device notifications for one role, chosen at construction, as
 * events carrying the new device ID. Capture changes and render changes raise separate events, and
 * every other notification is ignored.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;

namespace CALLANIX
{
    public class NotificationClientImplementation : IMMNotificationClient
    {
        /// <summary>
        /// Starting each event with an empty delegate lets it be raised without a null check, even
        /// with no subscribers.
        /// </summary>
        public event Action<string> DefaultMultimediaCaptureDeviceChanged = delegate { };
        public event Action<string> DefaultMultimediaRenderDeviceChanged = delegate { };
        private readonly Role DefaultCommunicationRole;

        public NotificationClientImplementation(Role defaultCommunicationRole)
        {
            DefaultCommunicationRole = defaultCommunicationRole;
        }

        public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
        {
            // Changes for other roles are dropped, so a client built with Role.Communications
            // ignores Multimedia-role changes.
            if (deviceRole == DefaultCommunicationRole)
            {
                if (dataFlow == DataFlow.Capture)
                {
                    DefaultMultimediaCaptureDeviceChanged(defaultDeviceId);
                }
                else if (dataFlow == DataFlow.Render)
                {
                    DefaultMultimediaRenderDeviceChanged(defaultDeviceId);
                }
            }
        }

        /// <summary>
        /// These interface members are required but do nothing.
        /// </summary>
        public void OnDeviceAdded(string deviceId) { }
        public void OnDeviceRemoved(string deviceId) { }
        public void OnDeviceStateChanged(string deviceId, DeviceState newState) { }
        public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey) { }
    }
}

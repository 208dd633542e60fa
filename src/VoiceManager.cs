/*
 * VoiceManager keeps this client's voice-chat state in step with snapshots from a remote service,
 * and it drives one TeamSpeak SDK connection for the audio. UpdateState and UpdateAssessorState
 * compare each new snapshot with the held lists and sets, raise the matching events and play tones
 * through AudioPlaybackEngine. The call commands go out through ServiceManager.Execute. The State
 * DataTable holds one row per trader, with per-trader auto-accept and auto-eavesdrop flags and a
 * "With" text, and it follows ConnectedTradersManager. StartService spawns the connection and
 * StopService clears all call state and releases it, and the static constructor wires both to
 * game, service and main-thread events. VoiceChannelExtensions opens and closes a connection's
 * sound devices and retries with a null device when the chosen one fails.
 */
using Janus.Windows.GridEX;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using TS = TeamSpeak.Sdk;
using TSC = TeamSpeak.Sdk.Client;

namespace CALLANIX
{
    /// <summary>
    /// All members are static, so one connection and one set of call lists exist per process. Every
    /// event starts with a no-op handler, so it can be raised without a null check.
    /// </summary>
    static class VoiceManager
    {
        public static event Action<bool> StateChanged = c => { };
        public static event Action StateUpdated = () => { };

        /// <summary>
        /// The bool is the notify flag; UpdateState passes false for callers listed in the
        /// snapshot's suppressed inbound requests.
        /// </summary>
        public static event Action<string, bool> OnInboundCallRequestAdded = (c, d) => { };
        public static event Action<string> OnInboundCallRequestRemoved = c => { };

        public static event Action<string> OnOutboundCallRequestRejected = c => { };
        public static event Action<string> OnOutboundCallRequestAdded = c => { };
        public static event Action<string> OnOutboundCallRequestRemoved = c => { };

        public static event Action<string[]> OnCallConnected = c => { };
        public static event Action<string[]> OnCallDisconnected = c => { };

        public static event Action<string[]> OnEavesdroppingConnected = c => { };
        public static event Action<string[]> OnEavesdroppingDisconnected = c => { };

        static readonly MMDeviceEnumerator DeviceEnumerator = new MMDeviceEnumerator();
        static Role DefaultCommunicationRole = Role.Communications;
        /// <summary>
        /// The notification client watches default-device changes for the Communications role, the
        /// same role the default-endpoint lookups below use; it is registered at the end of the
        /// static constructor.
        /// </summary>
        static readonly NotificationClientImplementation NotificationClient = new NotificationClientImplementation(DefaultCommunicationRole);

        /// <summary>
        /// Null means no voice connection exists; StartService sets it only while it is null, and
        /// StopService always resets it to null in its finally block.
        /// </summary>
        public static TS.Client.Connection Connection;
        /// <summary>
        /// This client's own ID on the voice server, set once Start completes; ClientMoved compares
        /// against it so that only this client's own moves change the mute state.
        /// </summary>
        static ushort ID;
        static AudioPlaybackEngine Audio;

        public static DataTable State = new DataTable();

        public static List<string> InboundCallRequests = new List<string>();
        public static List<string> OutboundCallRequests = new List<string>();
        public static HashSet<string> ConnectedWith = new HashSet<string>();
        public static HashSet<string> EavesdroppingWith = new HashSet<string>();

        /// <summary>
        /// Kept so Connection_StatusChanged can tell a failed attempt (connecting, then
        /// disconnected) from other transitions.
        /// </summary>
        public static TS.ConnectStatus LastConnectStatus = TS.ConnectStatus.STATUS_DISCONNECTED;
        public static bool LastConnectStatusIsConnectionEstablished = false;

        /// <summary>
        /// Runs once, on first use of VoiceManager; it attaches the lifecycle handlers, builds the
        /// State schema and registers for device changes last, after both device handlers are
        /// attached.
        /// </summary>
        static VoiceManager()
        {
            // Starts the service only when voice chat is enabled; StartService does nothing when a
            // connection already exists.
            Game.Reset += () =>
            {
                if (Game.State.General.IsVoiceChatEnabled)
                {
                    StartService();
                }
            };
            ServiceManager.Disconnected += () =>
            {
                StopService();
            };
            ThreadHelper.MainThread.Closed += delegate
            {
                StopService();
            };

            // TraderID is the primary key, so Rows.Find works by trader, and adding the same
            // trader twice throws a constraint error.
            var pk = new DataColumn("TraderID", typeof(string));
            State.Columns.Add(pk);
            State.Columns.Add("AutoAccept", typeof(bool));
            State.Columns.Add("AutoEavesdrop", typeof(bool));
            State.Columns.Add("With", typeof(string));
            State.PrimaryKey = new DataColumn[] { pk };

            ConnectedTradersManager.Cleared += () =>
            {
                State.Clear();
            };
            ConnectedTradersManager.TradingClientAdded += traderid =>
            {
                // Both flags start false; "With" stays DBNull because only three values are given.
                State.Rows.Add(new object[] { traderid, false, false });
            };
            ConnectedTradersManager.TradingClientRemoved += traderid =>
            {
                // Find returns null for a trader with no row, so removing an unknown trader does
                // nothing.
                var row = State.Rows.Find(traderid);
                if (row != null) State.Rows.Remove(row);
            };

            Audio = new AudioPlaybackEngine(16000, 1);

            // The device callback is moved onto the main thread. It is ignored when the id is
            // empty or no connection exists, and the current device is kept when no TeamSpeak
            // device matches the new default. Any error is swallowed so the callback never throws.
            NotificationClient.DefaultMultimediaCaptureDeviceChanged += id =>
            {
                ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(id) && Connection != null)
                        {
                            var device = GetDefaultTeamSpeakCaptureDevice();
                            if (device != null)
                            {
                                Connection.RobustCloseCaptureDevice();
                                Connection.RobustOpenCaptureDevice(device);
                            }
                        }
                    }
                    catch { }
                });
            };
            // Same handling as the capture handler above, for the playback side.
            NotificationClient.DefaultMultimediaRenderDeviceChanged += id =>
            {
                ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(id) && Connection != null)
                        {
                            var device = GetDefaultTeamSpeakPlaybackDevice();
                            if (device != null)
                            {
                                Connection.RobustClosePlaybackDevice();
                                Connection.RobustOpenPlaybackDevice(device);
                            }
                        }
                    }
                    catch { }
                });
            };
            DeviceEnumerator.RegisterEndpointNotificationCallback(NotificationClient);
        }

        /// <summary>
        /// Makes list hold the same entries as from, in place, so the same public List instance
        /// stays in use. Stale entries are removed first and new ones are appended in from's order,
        /// so entries already present keep their places: list [A, B] and from [B, C] gives [B, C].
        /// Except yields distinct items, so duplicates in from are added once.
        /// </summary>
        static void SyncList(List<string> list, IEnumerable<string> from)
        {
            var fromAsArray = from.ToArray();
            foreach (var entry in list.Except(fromAsArray).ToArray()) list.Remove(entry);
            foreach (var entry in fromAsArray.Except(list).ToArray()) list.Add(entry);
        }

        /// <summary>
        /// Recomputes every row's "With" text from scratch, then reconciles the eavesdropping set.
        /// For a chat with participants A, B and C, A's row gets "B, C". Participants without a
        /// State row are skipped, and a trader in two chats keeps the text from the later chat. A
        /// null ActiveChats or EavesdroppingOn counts as empty.
        /// </summary>
        public static void UpdateAssessorState(AssessorVoiceChatState state)
        {
            foreach (DataRow row in State.Rows) row["With"] = null;
            foreach (var chat in state.ActiveChats ?? new AssessorActiveChatState[0])
            {
                foreach (var trader in chat.Participants)
                {
                    var row = State.Rows.Find(trader);
                    if (row != null)
                    {
                        var withTraders = new HashSet<string>(chat.Participants);
                        withTraders.ExceptWith(new[] { trader });
                        row["With"] = String.Join(", ", withTraders);
                    }
                }
            }
            var eavesdropping = new HashSet<string>(state.EavesdroppingOn ?? new string[0]);
            // A change to an empty set plays the disconnect sound and reports the old targets. Any
            // other change, including a switch from one target to another, plays the connect sound
            // and reports the new set.
            if (!EavesdroppingWith.SetEquals(eavesdropping))
            {
                if (eavesdropping.Count == 0)
                {
                    Audio.PlaySound("disconnected");
                    OnEavesdroppingDisconnected(EavesdroppingWith.ToArray());
                }
                else
                {
                    Audio.PlaySound("connected");
                    OnEavesdroppingConnected(eavesdropping.ToArray());
                }
                EavesdroppingWith = eavesdropping;
            }
            StateUpdated();
        }

        /// <summary>
        /// The old contents are copied before anything is replaced, because each event is raised
        /// from the difference between the old and the new values. Null arrays count as empty.
        /// Example: old connected {A}, new connected {B}, and a new unsuppressed inbound C gives,
        /// in this order, the inbound event for C, CallDisconnected([A]), CallConnected([B]) and
        /// the call-waiting tone.
        /// </summary>
        public static void UpdateState(VoiceChatState state)
        {
            var connectedWithOld = ConnectedWith.ToArray();
            var inboundOld = InboundCallRequests.ToArray();
            var outboundOld = OutboundCallRequests.ToArray();

            var connectedWithNew = state.ConnectedWith ?? new string[0];
            var inboundNew = state.InboundRequests ?? new string[0];
            var outboundNew = state.OutboundRequests ?? new string[0];
            var suppressed = new HashSet<string>(state.SupressedInboundRequests ?? new string[0]);

            // Replaced before the per-caller events run, so the IsConnected check inside
            // CallRequestReceived's auto-accept already sees the new connection state.
            ConnectedWith = new HashSet<string>(connectedWithNew);
            SyncList(InboundCallRequests, inboundNew);
            SyncList(OutboundCallRequests, outboundNew);

            // Callers without a State row get no inbound event (see CallRequestReceived), but they
            // stay in InboundCallRequests.
            foreach (var caller in inboundNew.Except(inboundOld)) CallRequestReceived(caller, !suppressed.Contains(caller));
            foreach (var caller in inboundOld.Except(inboundNew)) CallRequestRemoved(caller);
            foreach (var caller in outboundNew.Except(outboundOld)) OnOutboundCallRequestAdded(caller);
            foreach (var caller in outboundOld.Except(outboundNew)) OnOutboundCallRequestRemoved(caller);

            // Call-end sounds and events fire before call-connect ones, so when one party is
            // swapped for another in the same update the disconnected sound plays before the
            // connected sound.
            var leftCallers = connectedWithOld.Except(connectedWithNew).ToArray();
            if (leftCallers.Length != 0) CallDisconnected(leftCallers);

            var joinedCallers = connectedWithNew.Except(connectedWithOld).ToArray();
            if (joinedCallers.Length != 0) CallConnected(joinedCallers);
            // IsConnected reads the updated set, so the waiting tone plays only when a call is
            // active after this update and a new, unsuppressed request has arrived.
            if (IsConnected())
            {
                if (inboundNew.Except(inboundOld).Except(suppressed).Any())
                {
                    Audio.PlayCallWaitingTone();
                }
            }

            // Runs after the lists are synced, so the ringing loop follows the new request and
            // connection state.
            UpdateSoundState();
            StateUpdated();
        }

        /// <summary>
        /// None of these commands changes the local lists; those change only through UpdateState.
        /// Only FaultException is caught and shown as a dialog, and any other exception reaches the
        /// caller.
        /// </summary>
        public static void InitiateCallRequest(string callee)
        {
            try { ServiceManager.Execute(x => x.InitiateCallRequest(callee)); }
            catch (FaultException e) { DialogHelper.ShowError(e.Message, "Error"); }
        }
        public static void CancelCallRequest(string callee)
        {
            try { ServiceManager.Execute(x => x.CancelCallRequest(callee)); }
            catch (FaultException e) { DialogHelper.ShowError(e.Message, "Error"); }
        }
        /// <summary>
        /// With holding requested, AcceptCallRequest2 is sent with true; otherwise the plain
        /// AcceptCallRequest is sent.
        /// </summary>
        public static void AcceptCallRequest(string caller, bool holdExistingCallsAndRequests)
        {
            try
            {
                if (holdExistingCallsAndRequests) ServiceManager.Execute(x => x.AcceptCallRequest2(caller, true));
                else ServiceManager.Execute(x => x.AcceptCallRequest(caller));
            }
            catch (FaultException e) { DialogHelper.ShowError(e.Message, "Error"); }
        }
        public static void RejectCallRequest(string caller)
        {
            try { ServiceManager.Execute(x => x.RejectCallRequest(caller)); }
            catch (FaultException e) { DialogHelper.ShowError(e.Message, "Error"); }
        }
        public static void DisconnectCall()
        {
            try { ServiceManager.Execute(x => x.DisconnectCall()); }
            catch (FaultException e) { DialogHelper.ShowError(e.Message, "Error"); }
        }
        /// <summary>
        /// Returns the first row flagged for auto-eavesdrop, or null. StartEavesdropping clears any
        /// earlier flag, so it keeps at most one row flagged.
        /// </summary>
        public static string GetEavesdroppingOn() => State.Select("AutoEavesdrop=TRUE").FirstOrDefault()?.Field<string>("TraderID");
        /// <summary>
        /// An unknown trader is ignored. The previous target is cleared only locally
        /// (skipservicecall true), so the service gets a single SetEavesdropping(true, new target)
        /// and not an off call followed by an on call.
        /// </summary>
        public static void StartEavesdropping(string traderid)
        {
            var row = State.Rows.Find(traderid);
            if (row != null)
            {
                var oldsub = GetEavesdroppingOn();
                if (oldsub != null) StopEavesdropping(oldsub, true);
                row["AutoEavesdrop"] = true;
                try { ServiceManager.Execute(x => x.SetEavesdropping(true, traderid)); }
                catch (FaultException e) { DialogHelper.ShowError(e.Message, "Error"); }
            }
        }
        /// <summary>
        /// Acts only when the row exists and is flagged, so stopping twice sends one service call.
        /// The off request names no trader.
        /// </summary>
        public static void StopEavesdropping(string traderid, bool skipservicecall = false)
        {
            var row = State.Rows.Find(traderid);
            if (row != null && row.Field<bool>("AutoEavesdrop"))
            {
                row["AutoEavesdrop"] = false;
                if (!skipservicecall)
                {
                    try { ServiceManager.Execute(x => x.SetEavesdropping(false, null)); }
                    catch (FaultException e) { DialogHelper.ShowError(e.Message, "Error"); }
                }
            }
        }

        /// <summary>
        /// Raises the event only for traders with a row. When AutoAccept is set and no call is
        /// active, it accepts at once without holding other calls.
        /// </summary>
        public static void CallRequestReceived(string traderid, bool notify)
        {
            var row = State.Rows.Find(traderid);
            if (row != null)
            {
                OnInboundCallRequestAdded(traderid, notify);
                if (row.Field<bool>("AutoAccept") && !IsConnected()) AcceptCallRequest(traderid, false);
            }
        }
        public static void CallRequestRemoved(string traderid) => OnInboundCallRequestRemoved(traderid);
        public static void CallRequestRejected(string traderid)
        {
            Audio.PlaySound("disconnected");
            OnOutboundCallRequestRejected(traderid);
        }
        public static void CallConnected(string[] traderids)
        {
            OnCallConnected(traderids);
            Audio.PlaySound("connected");
        }
        public static void CallDisconnected(string[] traderids)
        {
            OnCallDisconnected(traderids);
            Audio.PlaySound("disconnected");
        }

        /// <summary>
        /// Rings in a loop while requests are pending and no call is active. During a call,
        /// UpdateState plays a single waiting tone instead, and any other state stops the loop.
        /// </summary>
        public static void UpdateSoundState()
        {
            if (InboundCallRequests.Count > 0 && !IsConnected()) Audio.StartLooping("incoming_call");
            else Audio.StopLooping("incoming_call");
        }
        /// <summary>
        /// Pending inbound requests do not block a new call; an active call or a pending outbound
        /// request does.
        /// </summary>
        public static bool CanMakeCalls() => ConnectedWith.Count == 0 && OutboundCallRequests.Count == 0;
        public static bool IsConnected() => ConnectedWith.Count > 0;
        /// <summary>
        /// The assignment's value is returned, so the result is the new muted state: true means the
        /// microphone is now muted.
        /// </summary>
        public static bool ToggleMute() => Connection.Self.InputMuted = !Connection.Self.InputMuted;

        /// <summary>
        /// The voice server listens one port above the configured server port: ServerPort 9000
        /// gives 9001.
        /// </summary>
        public static uint GetServicePort() => (uint)Properties.Settings.Default.ServerPort + 1;
        /// <summary>
        /// The SDK library is initialized once per process, with logging off. A connection is
        /// spawned only when none exists, so repeated calls do nothing. The local copy lets the
        /// Start continuation work on the connection it started. Each start creates a fresh
        /// identity, and the nickname is "client", five random characters, ":--:" and the trader
        /// ID.
        /// </summary>
        public static void StartService()
        {
            try
            {
                if (!TSC.Library.IsInitialized)
                {
                    TSC.Library.Initialize(new TSC.LibraryParameters("./TS/") { UsedLogTypes = TS.LogTypes.NONE });
                }
                if (Connection == null)
                {
                    var connection = Connection = TSC.Library.SpawnNewConnection();
                    Connection.StatusChanged += Connection_StatusChanged;
                    Connection.RobustOpenDevicesAndNotifyOnFailure(null, null);
                    var identity = TSC.Library.CreateIdentity();
                    Connection.Start(identity, Properties.Settings.Default.ServerAddress, GetServicePort(),
                        $"client{RandomHelper.NextString(5)}:--:{Game.State.Trader.TraderID}", "", null, null)
                        .ContinueWith(task =>
                        {
                            // This runs even if the connection attempt failed, so Self is read in
                            // both cases. It reads the connection it started, which StopService
                            // may have let go of meanwhile. The microphone starts muted and is
                            // unmuted only by a later channel move.
                            ID = connection.Self.ID;
                            connection.Self.InputMuted = true;
                            if (!task.IsFaulted)
                            {
                                connection.AllowWhispersFrom(connection.AllClients.First(x => x.ID == 1));
                            }
                        });
                    // Reacts only to this client's own moves from one channel into another.
                    // Assessors always stay muted, a move into channel ID 1 mutes, and a move into
                    // any other channel unmutes.
                    Connection.ClientMoved += (client, channel, newChannel, visibility, invoker, message) =>
                    {
                        if (client.ID == ID && channel != null && newChannel != null)
                        {
                            if (Game.State.Trader.ClientType == ClientType.Assessor) Connection.Self.InputMuted = true;
                            else if (newChannel.ID == 1) Connection.Self.InputMuted = true;
                            else Connection.Self.InputMuted = false;
                        }
                    };
                    // Whispers that were ignored are allowed from then on, so the next whisper
                    // from that sender gets through.
                    Connection.WhisperIgnored += client =>
                    {
                        Connection.AllowWhispersFrom(client);
                    };
                    // A server stop tears the connection down, so a later StartService spawns a
                    // new one.
                    Connection.ServerStop += (connection, message) =>
                    {
                        StopService();
                    };
                }
            }
            catch
            {
                // A connection that failed to start is let go of, so the next start spawns anew.
                StopService();
            }
        }
        /// <summary>
        /// Clears all call and eavesdrop state without raising the call events, and keeps the
        /// AutoAccept flags. The status handler is detached before Stop, so the shutdown raises no
        /// StateChanged. Errors are swallowed, and the finally block drops the connection even when
        /// Stop or Close throws.
        /// </summary>
        public static void StopService()
        {
            try
            {
                if (Connection != null)
                {
                    foreach (DataRow row in State.Rows)
                    {
                        row["AutoEavesdrop"] = false;
                        row["With"] = null;
                    }
                    EavesdroppingWith.Clear();
                    InboundCallRequests.Clear();
                    OutboundCallRequests.Clear();
                    ConnectedWith.Clear();
                    UpdateSoundState();
                    Connection.StatusChanged -= Connection_StatusChanged;
                    Connection.Stop(null);
                    Connection.Close();
                }
            }
            catch { }
            finally
            {
                Connection = null;
            }
        }
        /// <summary>
        /// The handler runs on the main thread. StateChanged gets true only for an established
        /// connection. The error toast shows only when a connecting status turns into disconnected
        /// with an error, which is a failed attempt and not a drop after success. LastConnectStatus
        /// is updated after that check so the check sees the previous status.
        /// </summary>
        static void Connection_StatusChanged(TSC.Connection connection, TS.ConnectStatus newStatus, TS.Error error)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                bool established = newStatus == TS.ConnectStatus.STATUS_CONNECTION_ESTABLISHED;
                StateChanged(established);
                if (LastConnectStatus == TS.ConnectStatus.STATUS_CONNECTING && newStatus == TS.ConnectStatus.STATUS_DISCONNECTED
                    && error != TS.Error.ERROR_ok)
                {
                    ((Client)ThreadHelper.MainThread).ShowToastError("Voice Connection Error",
                        $"Failed to establish voice connection on port {GetServicePort()} ({error}).", true);
                }
                LastConnectStatus = newStatus;
                LastConnectStatusIsConnectionEstablished = established;
            });
        }

        /// <summary>
        /// Returns the default capture endpoint for the Communications role, or null when there is
        /// none or the lookup throws.
        /// </summary>
        public static MMDevice GetDefaultMMCaptureDevice()
        {
            try
            {
                return DeviceEnumerator.HasDefaultAudioEndpoint(DataFlow.Capture, DefaultCommunicationRole)
                    ? DeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Capture, DefaultCommunicationRole) : null;
            }
            catch { return null; }
        }
        /// <summary>
        /// Searches every capture mode's device list and returns the first device whose ID equals
        /// the Windows endpoint ID, or null when nothing matches.
        /// </summary>
        public static TS.Client.ISoundDevice GetDefaultTeamSpeakCaptureDevice()
        {
            var device = GetDefaultMMCaptureDevice();
            if (device != null)
            {
                foreach (var mode in TSC.Library.GetCaptureModes())
                {
                    foreach (var item in TSC.Library.GetCaptureDevices(mode))
                    {
                        if (item.ID == device.ID) return item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the default render endpoint for the Communications role, or null when there is
        /// none or the lookup throws.
        /// </summary>
        public static MMDevice GetDefaultMMPlaybackDevice()
        {
            try
            {
                return DeviceEnumerator.HasDefaultAudioEndpoint(DataFlow.Render, DefaultCommunicationRole)
                    ? DeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, DefaultCommunicationRole) : null;
            }
            catch { return null; }
        }
        /// <summary>
        /// Searches every playback mode's device list the same way and returns the first match by
        /// endpoint ID, or null.
        /// </summary>
        public static TS.Client.ISoundDevice GetDefaultTeamSpeakPlaybackDevice()
        {
            var device = GetDefaultMMPlaybackDevice();
            if (device != null)
            {
                foreach (var mode in TSC.Library.GetPlaybackModes())
                {
                    foreach (var item in TSC.Library.GetPlaybackDevices(mode))
                    {
                        if (item.ID == device.ID) return item;
                    }
                }
            }
            return null;
        }
    }

    public static class VoiceChannelExtensions
    {
        /// <summary>
        /// Each close swallows TeamSpeakException, so a failure closing playback does not stop
        /// capture from being closed.
        /// </summary>
        public static void RobustCloseDevices(this TSC.Connection connection)
        {
            connection.RobustClosePlaybackDevice();
            connection.RobustCloseCaptureDevice();
        }

        public static void RobustClosePlaybackDevice(this TSC.Connection connection)
        {
            try { connection.ClosePlaybackDevice(); }
            catch (TS.TeamSpeakException) { }
        }
        public static void RobustCloseCaptureDevice(this TSC.Connection connection)
        {
            try { connection.CloseCaptureDevice(); }
            catch (TS.TeamSpeakException) { }
        }

        /// <summary>
        /// A null device means the default device is looked up, and that lookup may itself return
        /// null. If opening throws a TeamSpeakException, playback is opened again with null. An
        /// exception from that second attempt reaches the caller, which
        /// RobustOpenDevicesAndNotifyOnFailure records.
        /// </summary>
        public static TSC.ISoundDevice RobustOpenPlaybackDevice(this TSC.Connection connection, TSC.ISoundDevice playback)
        {
            try
            {
                if (playback == null) playback = VoiceManager.GetDefaultTeamSpeakPlaybackDevice();
                connection.OpenPlayback(playback);
                return connection.PlaybackDevice;
            }
            catch (TS.TeamSpeakException)
            {
                connection.OpenPlayback(null);
                return connection.PlaybackDevice;
            }
        }

        /// <summary>
        /// A null property leaves the preprocessor's current value unchanged (see SetPreprocessor).
        /// </summary>
        public class PreprocessorSettings
        {
            public bool? Agc { get; set; }
            public float? AgcLevel { get; set; }
            public int? AgcMaxGain { get; set; }
            public bool? Denoise { get; set; }
            public bool? EchoCanceling { get; set; }
            public bool? Vad { get; set; }
            public int? VadExtraBufferSize { get; set; }
            public float? VadLevel { get; set; }

            static PreprocessorSettings FromPreprocessor(TSC.Preprocessor preprocessor)
            {
                return new PreprocessorSettings
                {
                    Agc = preprocessor.Agc,
                    AgcLevel = preprocessor.AgcLevel,
                    AgcMaxGain = preprocessor.AgcMaxGain,
                    Denoise = preprocessor.Denoise,
                    EchoCanceling = preprocessor.EchoCanceling,
                    Vad = preprocessor.Vad,
                    VadExtraBufferSize = preprocessor.VadExtraBufferSize,
                    VadLevel = preprocessor.VadLevel
                };
            }
        }
        /// <summary>
        /// Without settings, VAD is turned off, echo canceling is turned on and everything else is
        /// left as it is. The settings are applied after both the first open attempt and the
        /// null-device retry.
        /// </summary>
        public static TSC.ISoundDevice RobustOpenCaptureDevice(this TSC.Connection connection, TSC.ISoundDevice capture, PreprocessorSettings preprocessor = null)
        {
            if (preprocessor == null) preprocessor = new PreprocessorSettings() { Vad = false, EchoCanceling = true };
            try
            {
                if (capture == null) capture = VoiceManager.GetDefaultTeamSpeakCaptureDevice();
                connection.OpenCapture(capture);
                SetPreprocessor(connection.Preprocessor, preprocessor);
                return connection.CaptureDevice;
            }
            catch (TS.TeamSpeakException)
            {
                connection.OpenCapture(null);
                SetPreprocessor(connection.Preprocessor, preprocessor);
                return connection.CaptureDevice;
            }
        }
        
        /// <summary>
        /// Each device is paired with an exception field; when opening that device throws, its
        /// exception is stored here.
        /// </summary>
        public class RobustSetResult
        {
            public TSC.ISoundDevice PlaybackDevice;
            public TSC.ISoundDevice CaptureDevice;
            public TS.TeamSpeakException PlaybackException;
            public TS.TeamSpeakException CaptureException;
        }

        /// <summary>
        /// Playback and capture are opened separately, so a failure on one still lets the other
        /// open, and each failure gets its own toast. StartService passes nulls, so both sides use
        /// the default devices.
        /// </summary>
        public static RobustSetResult RobustOpenDevicesAndNotifyOnFailure(this TSC.Connection connection, TSC.ISoundDevice playback, TSC.ISoundDevice capture, PreprocessorSettings preprocessor = null)
        {
            RobustSetResult result = new RobustSetResult();
            try { result.PlaybackDevice = connection.RobustOpenPlaybackDevice(playback); }
            catch (TS.TeamSpeakException e) { result.PlaybackException = e; }
            try { result.CaptureDevice = connection.RobustOpenCaptureDevice(capture, preprocessor); }
            catch (TS.TeamSpeakException e) { result.CaptureException = e; }
            if (result.PlaybackException != null)
            {
                ((Client)ThreadHelper.MainThread).ShowToastError("Error With Playback Device", result.PlaybackException.Message, true);
            }
            if (result.CaptureException != null)
            {
                ((Client)ThreadHelper.MainThread).ShowToastError("Error With Capture Device", result.CaptureException.Message, true);
            }
            return result;
        }

        /// <summary>
        /// Null fields fall back to the current value through ??. With the default settings, Vad
        /// becomes false and EchoCanceling becomes true, and each other property is assigned its
        /// own current value.
        /// </summary>
        static void SetPreprocessor(TSC.Preprocessor preprocessor, PreprocessorSettings settings)
        {
            preprocessor.Vad = settings.Vad ?? preprocessor.Vad;
            preprocessor.VadExtraBufferSize = settings.VadExtraBufferSize ?? preprocessor.VadExtraBufferSize;
            preprocessor.VadLevel = settings.VadLevel ?? preprocessor.VadLevel;
            preprocessor.Agc = settings.Agc ?? preprocessor.Agc;
            preprocessor.AgcLevel = settings.AgcLevel ?? preprocessor.AgcLevel;
            preprocessor.AgcMaxGain = settings.AgcMaxGain ?? preprocessor.AgcMaxGain;
            preprocessor.Denoise = settings.Denoise ?? preprocessor.Denoise;
            preprocessor.EchoCanceling = settings.EchoCanceling ?? preprocessor.EchoCanceling;
        }
    }
}

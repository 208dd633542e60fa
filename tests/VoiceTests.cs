/*
 * Drives voice chat through VoiceManager's public calls while a client runs against a GameServer
 * that loads Case. Events records what VoiceManager's static events report, in order, and Ringing
 * uses reflection to see whether the incoming-call sound loop is playing. The Events instance is
 * created inside the TestCase, so it is disposed first: its handlers come off the static events
 * before the client closes. Two tests move the scripted call beyond the period and feed states by
 * hand instead.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NAudio.CoreAudioApi;
using Xunit;
using TSC = TeamSpeak.Sdk.Client;

namespace CALLANIX.Tests
{
    /// <summary>
    /// Voice chat through VoiceManager's public calls, with the server's pushes.
    /// </summary>
    public class VoiceTests
    {
        /// <summary>
        /// T2 is listed as connected and T3 is not, which decides the rejection below. The call
        /// comes at tick 15 of an 80-tick period. Replacing it with tick 99 puts it past the
        /// period's end, so it never arrives.
        /// </summary>
        const string Case = @"{
            'Name': 'Voice Case', 'TicksPerPeriod': 80, 'Periods': 1, 'TickLength': 100, 'IsVoiceChatEnabled': true,
            'Traders': [
                { 'TraderID': 'T1', 'ClientType': 'Trader' }, { 'TraderID': 'T2', 'ClientType': 'Trader' },
                { 'TraderID': 'T3', 'ClientType': 'Trader' }, { 'TraderID': 'A1', 'ClientType': 'Assessor' } ],
            'TraderDetails': [ { 'TraderID': 'T2', 'Connected': true } ],
            'CallRequests': [ { 'Period': 1, 'Tick': 15, 'Caller': 'T2', 'Callee': 'T1' } ]
        }";

        /// <summary>
        /// What VoiceManager's events told, in order.
        /// </summary>
        sealed class Events : IDisposable
        {
            public readonly List<string> Told = new List<string>();
            /// <summary>
            /// The handlers are kept in fields, so Dispose removes exactly the delegates that the
            /// constructor added.
            /// </summary>
            readonly Action<string, bool> Inbound;
            readonly Action<string> Rejected;
            readonly Action<string[]> Connected, Disconnected, Eavesdropping, EavesdroppingEnded;

            public Events()
            {
                VoiceManager.OnInboundCallRequestAdded += Inbound = (caller, notify) => Told.Add($"inbound {caller} {notify}");
                VoiceManager.OnOutboundCallRequestRejected += Rejected = callee => Told.Add($"rejected {callee}");
                VoiceManager.OnCallConnected += Connected = ids => Told.Add("connected " + string.Join(",", ids));
                VoiceManager.OnCallDisconnected += Disconnected = ids => Told.Add("disconnected " + string.Join(",", ids));
                VoiceManager.OnEavesdroppingConnected += Eavesdropping = ids => Told.Add("eavesdropping " + string.Join(",", ids));
                VoiceManager.OnEavesdroppingDisconnected += EavesdroppingEnded = ids => Told.Add("eavesdropping ended " + string.Join(",", ids));
            }

            /// <summary>
            /// VoiceManager's events are static and outlive the test. Without this step, later
            /// tests would still append to an old Told list.
            /// </summary>
            public void Dispose()
            {
                VoiceManager.OnInboundCallRequestAdded -= Inbound;
                VoiceManager.OnOutboundCallRequestRejected -= Rejected;
                VoiceManager.OnCallConnected -= Connected;
                VoiceManager.OnCallDisconnected -= Disconnected;
                VoiceManager.OnEavesdroppingConnected -= Eavesdropping;
                VoiceManager.OnEavesdroppingDisconnected -= EavesdroppingEnded;
            }
        }

        static bool Ringing()
        {
            // Reads the private static Audio field, then its Loops dictionary. Renaming either
            // member makes GetField return null, and the test fails at run time rather than at
            // compile time.
            object audio = typeof(VoiceManager).GetField("Audio", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var loops = (Dictionary<string, System.Threading.ManualResetEvent>)audio.GetType().GetField("Loops", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);
            return loops.ContainsKey("incoming_call");
        }

        [Fact]
        public void TraderTakesACallHangsUpAndIsRejected()
        {
            using (new TestCase(TestCase.Write(Case), "T1"))
            using (var events = new Events())
            {
                // The scripted request is awaited only after the voice connection is up.
                Assert.True(TestCase.WaitFor(() => VoiceManager.LastConnectStatusIsConnectionEstablished));

                // The request at tick 15 is reported with notify true, and the ring loop starts.
                Assert.True(TestCase.WaitFor(() => events.Told.Contains("inbound T2 True")));
                Assert.True(Ringing());

                VoiceManager.AcceptCallRequest("T2", false);
                Assert.True(TestCase.WaitFor(() => events.Told.Contains("connected T2")));
                // Once connected, the ring loop is gone.
                Assert.False(Ringing());

                VoiceManager.DisconnectCall();
                Assert.True(TestCase.WaitFor(() => events.Told.Contains("disconnected T2")));

                // T3's client is not connected, so the request is turned down.
                VoiceManager.InitiateCallRequest("T3");
                // T3's client is absent from TraderDetails, so the request is turned down.
                Assert.True(TestCase.WaitFor(() => events.Told.Contains("rejected T3")));

                bool muted = VoiceManager.Connection.Self.InputMuted;
                // ToggleMute returns the new mute state, the opposite of the state before.
                Assert.Equal(!muted, VoiceManager.ToggleMute());

                // A new default microphone is opened in place of the old.
                VoiceManager.Connection.CloseCaptureDevice();
                var microphone = TSC.Library.GetCaptureDevices(TSC.Library.GetCaptureModes()[0])[0];
                // Raises a default-capture-device change naming the first device of the first
                // capture mode.
                MMDeviceEnumerator.RaiseDefaultDeviceChanged(DataFlow.Capture, Role.Communications, microphone.ID);
                Assert.True(TestCase.WaitFor(() => VoiceManager.Connection.CaptureDevice != null));
            }
        }

        [Fact]
        public void AssessorListensInAndStops()
        {
            using (new TestCase(TestCase.Write(Case), "A1"))
            using (var events = new Events())
            {
                VoiceManager.StartEavesdropping("T2");
                Assert.True(TestCase.WaitFor(() => events.Told.Contains("eavesdropping T2")));
                Assert.Equal("T2", VoiceManager.GetEavesdroppingOn());

                VoiceManager.StopEavesdropping("T2");
                Assert.True(TestCase.WaitFor(() => events.Told.Contains("eavesdropping ended T2")));
            }
        }

        [Fact]
        public void UpdateStateToldWhatChangedAndStopServiceClearsIt()
        {
            using (new TestCase(TestCase.Write(Case.Replace("'Tick': 15", "'Tick': 99")), "T1"))
            using (var events = new Events())
            {
                // Requests are told for traders whose clients are connected.
                ConnectedTradersManager.Update(new[] { "T2", "T3", "T4" });
                // The collection reference is kept, to check later that UpdateState changes it in
                // place rather than swapping it.
                var inbound = VoiceManager.InboundCallRequests;
                VoiceManager.UpdateState(new VoiceChatState { ConnectedWith = new[] { "T2" }, InboundRequests = new[] { "T3" } });
                // A suppressed request is told without notice.
                VoiceManager.UpdateState(new VoiceChatState { ConnectedWith = new[] { "T3" }, InboundRequests = new[] { "T3", "T4" }, SupressedInboundRequests = new[] { "T4" } });

                // The first update reports T3 inbound with notice and T2 connected. The second
                // reports T4 as new but suppressed, so without notice, then T2 dropped and T3
                // joined. T3, already inbound, is not reported again.
                Assert.Equal(new[] { "inbound T3 True", "connected T2", "inbound T4 False", "disconnected T2", "connected T3" }, events.Told);
                Assert.Same(inbound, VoiceManager.InboundCallRequests);
                Assert.Equal(new[] { "T3", "T4" }, inbound);
                // None of these inbound requests leaves the ring loop playing.
                Assert.False(Ringing());

                VoiceManager.StopService();
                Assert.Empty(VoiceManager.InboundCallRequests);
                Assert.Empty(VoiceManager.ConnectedWith);
            }
        }

        [Fact]
        public void AssessorStateSetsEachParticipantsPartners()
        {
            using (new TestCase(TestCase.Write(Case.Replace("'Tick': 15", "'Tick': 99")), "A1"))
            using (var events = new Events())
            {
                ConnectedTradersManager.Update(new[] { "T1", "T2", "T3" });
                var chat = new AssessorVoiceChatState { ActiveChats = new[] { new AssessorActiveChatState { Participants = new[] { "T1", "T2", "T3" } } }, EavesdroppingOn = new[] { "T1" } };

                VoiceManager.UpdateAssessorState(chat);
                // Applying the same state twice raises the eavesdropping event only once.
                VoiceManager.UpdateAssessorState(chat);

                // Rows are keyed by trader ID. T1's With column lists the other participants,
                // joined by ", ".
                Assert.Equal("T2, T3", VoiceManager.State.Rows.Find("T1")["With"]);
                Assert.Equal(new[] { "eavesdropping T1" }, events.Told);
            }
        }
    }
}

namespace CALLANIX
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Media;
    using System.Resources;
    using System.Threading;

    /// <summary>
    /// Plays the client's sounds (WAV resources of Properties/Resources.resx), once or in a
    /// loop, and the call-waiting tone, which it makes in its own sample rate and channels. Each
    /// sound plays on a thread of its own: Mono's SoundPlayer would hold pool threads, which the
    /// client's timers need.
    /// </summary>
    class AudioPlaybackEngine
    {
        static readonly ResourceManager Sounds = new ResourceManager("CALLANIX.Properties.Resources", typeof(AudioPlaybackEngine).Assembly);

        readonly int SampleRate;
        readonly int Channels;
        readonly Dictionary<string, ManualResetEvent> Loops = new Dictionary<string, ManualResetEvent>();

        public AudioPlaybackEngine(int sampleRate, int channels)
        {
            SampleRate = sampleRate;
            Channels = channels;
        }

        public void PlaySound(string name)
        {
            Play(Sounds.GetStream(name), null);
        }

        /// <summary>
        /// Plays the sound again a second after each end, until StopLooping.
        /// </summary>
        public void StartLooping(string name)
        {
            if (!Loops.ContainsKey(name))
            {
                Loops[name] = new ManualResetEvent(false);
                Play(Sounds.GetStream(name), Loops[name]);
            }
        }

        public void StopLooping(string name)
        {
            if (Loops.TryGetValue(name, out ManualResetEvent stop))
            {
                stop.Set();
                Loops.Remove(name);
            }
        }

        /// <summary>
        /// Plays the WAV sound, and again a second after each end until loopuntil is set.
        /// Mono's player spins without end where there is no audio device, so each play is
        /// stopped once the sound's length has passed.
        /// </summary>
        static void Play(Stream sound, ManualResetEvent loopuntil)
        {
            var reader = new BinaryReader(sound);
            sound.Position = 28;
            var length = TimeSpan.FromSeconds((double)(sound.Length - 44) / reader.ReadInt32());
            sound.Position = 0;
            var player = new SoundPlayer(sound);
            player.Load();

            new Thread(() =>
            {
                do
                {
                    var playing = new Thread(player.PlaySync) { IsBackground = true };
                    playing.Start();
                    playing.Join(length);
                    player.Stop();
                }
                while (loopuntil != null && !loopuntil.WaitOne(1000));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Two short 440 Hz beeps.
        /// </summary>
        public void PlayCallWaitingTone()
        {
            Play(MakeWave(new[] { (440.0, 0.15), (0.0, 0.1), (440.0, 0.15) }), null);
        }

        /// <summary>
        /// A 16-bit PCM WAV of tones (frequency in Hz, 0 for silence; length in seconds).
        /// </summary>
        Stream MakeWave((double Frequency, double Seconds)[] tones)
        {
            var samples = new List<short>();
            foreach (var tone in tones)
            {
                for (int i = 0; i < (int)(tone.Seconds * SampleRate); i++)
                {
                    short sample = (short)(Math.Sin(2 * Math.PI * tone.Frequency * i / SampleRate) * short.MaxValue / 4);
                    for (int channel = 0; channel < Channels; channel++)
                        samples.Add(sample);
                }
            }

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(new[] { 'R', 'I', 'F', 'F' });
            writer.Write(36 + samples.Count * 2);
            writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)Channels);
            writer.Write(SampleRate);
            writer.Write(SampleRate * Channels * 2);
            writer.Write((short)(Channels * 2));
            writer.Write((short)16);
            writer.Write(new[] { 'd', 'a', 't', 'a' });
            writer.Write(samples.Count * 2);
            samples.ForEach(writer.Write);
            stream.Position = 0;
            return stream;
        }
    }
}

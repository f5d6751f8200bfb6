using System;
using System.Collections.Generic;
using System.Linq;
using Code.Game.Minigames.MusicGame;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void StartLoadsEveryServiceAndSwitchesToTheTestingLevel()
        {
            // 300 frames are enough for every loading step to finish.
            var output = GameScript.Run("frames 300", "show MainCamera", "show GameplayCanvas");

            var logs = output.Split('\n');
            // This must be the very first line of the output.
            Assert.Equal("Bindings installation", logs[0]);
            Assert.Contains("Switched from None to None", logs);         // camera made by the loading
            Assert.Contains("Switched from None to OpenMovement", logs); // TestingState ran: every process finished
            Assert.Contains("Switched from Testing to Testing", logs);
            Assert.Contains("MainCamera active=True", output);
            Assert.Contains("GameplayCanvas active=True", output);       // UI factory's configs
        }

        // A format-1 MIDI file: a tempo track and a note track, 96 ticks a quarter note.
        private static byte[] Midi(IEnumerable<byte> tempoTrack, IEnumerable<byte> noteTrack, ushort division = 96)
        {
            // The header chunk under the MIDI standard: length 6, format 1, two tracks, then the
            // division, high byte first.
            var bytes = new List<byte> { 0x4D, 0x54, 0x68, 0x64, 0, 0, 0, 6, 0, 1, 0, 2, (byte)(division >> 8), (byte)division };
            foreach (var track in new[] { tempoTrack.ToArray(), noteTrack.ToArray() })
            {
                // Only the low byte of each track's length is written, so a track must stay under
                // 256 bytes.
                bytes.AddRange(new byte[] { 0x4D, 0x54, 0x72, 0x6B, 0, 0, 0, (byte)track.Length });
                bytes.AddRange(track);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Delta 0, then the end-of-track meta event that every track must close with.
        /// </summary>
        private static readonly byte[] EndOfTrack = { 0, 0xFF, 0x2F, 0 };

        [Fact]
        public void ParseMidiTurnsNotesIntoLanesAndSamplesUnderTheTempoMap()
        {
            // 120 bpm at first, 60 bpm from tick 192 (1 s) on.
            var tempo = new byte[] { 0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20, 0x81, 0x40, 0xFF, 0x51, 3, 0x0F, 0x42, 0x40 }.Concat(EndOfTrack);
            var notes = new byte[]
            {
                0x60, 0x90, 40, 100,      // tick 96 (0.5 s): attack lane 0
                0x60, 41, 100,            // running status, tick 192 (1 s): attack lane 1
                0x00, 36, 0,              // velocity 0: a note off, no beat
                0x60, 0x80, 41, 0,        // note off
                0x00, 0x90, 39, 90,       // tick 288 (2 s at 60 bpm): defense lane 3
                0x00, 0x90, 60, 90,       // outside both ranges: skipped
                0x00, 0xC0, 5             // program change: one data byte
            }.Concat(EndOfTrack);

            // At 1000 samples a second, a beat's sample index is its time in milliseconds.
            var beats = BitwigMidiUtility.ParseMidi(Midi(tempo, notes), 1000, 120, 40, 36, 4);

            // Tick 288 is 192 ticks at 120 bpm (1 s) plus 96 ticks at 60 bpm (1 s), so it lands at
            // sample 2000.
            Assert.Equal(new[] { 500, 1000, 2000 }, beats.Select(b => b.sampleIndex));
            Assert.Equal(new[] { BeatType.Attack, BeatType.Attack, BeatType.Defense }, beats.Select(b => b.type));
            Assert.Equal(new[] { 0, 1, 3 }, beats.Select(b => b.laneIndex));
        }

        [Fact]
        public void ParseMidiRejectsWhatItCannotRead()
        {
            // Null input and input shorter than the 14-byte header give no beats. 20 zero bytes
            // are long enough but have no header tag, and are refused with an exception.
            Assert.Empty(BitwigMidiUtility.ParseMidi(null, 44100));
            Assert.Empty(BitwigMidiUtility.ParseMidi(new byte[10], 44100));
            Assert.Throws<ArgumentException>(() => BitwigMidiUtility.ParseMidi(new byte[20], 44100));
            // A division with its top bit set is not ticks per quarter note, and ParseMidi refuses
            // it.
            Assert.Throws<NotSupportedException>(() => BitwigMidiUtility.ParseMidi(Midi(EndOfTrack, EndOfTrack, 0xE728), 44100));
        }
    }
}

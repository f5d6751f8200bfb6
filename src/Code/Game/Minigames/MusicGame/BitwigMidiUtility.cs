/*
 * Reads a Standard MIDI File and turns note-on events into beat notes timed in audio samples.
 * ParseMidi checks the header chunk, then walks each track chunk with running status, collecting
 * note-ons with nonzero velocity and tempo meta events at their absolute ticks. Each collected
 * note's tick is converted to seconds by TicksToSeconds across the sorted tempo changes, then to
 * samples. Its note number picks an Attack or Defense lane range, and the result is sorted by
 * sample. The big-endian and variable-length readers advance a shared offset by reference.
 */
using System;
using System.Collections.Generic;

namespace Code.Game.Minigames.MusicGame
{
    public static class BitwigMidiUtility
    {
        /// <summary>
        /// A note-on as read from a track, before conversion to samples.
        /// </summary>
        private struct RawNote { public long tick; public int noteNumber; }
        /// <summary>
        /// A tempo change, stored as microseconds per quarter note and taking effect at its
        /// absolute tick.
        /// </summary>
        private struct TempoChange { public long tick; public int microsecondsPerQuarterNote; }

        /// <summary>
        /// Парсит SMF MIDI и переводит тики в абсолютные сэмплы.
        /// </summary>
        public static BeatNode[] ParseMidi(
            byte[] midiBytes, 
            int sampleRate, 
            double fallbackBpm = 120.0,
            int attackBaseNote = 60,
            int defenseBaseNote = 72,
            int maxLanes = 12)
        {
            // 14 bytes is the smallest header: a 4-byte chunk id, a 4-byte length and three 2-byte
            // fields.
            if (midiBytes == null || midiBytes.Length < 14)
                return Array.Empty<BeatNode>();

            int offset = 0;

            // 1. Заголовок MThd
            if (ReadInt32BigEndian(midiBytes, ref offset) != 0x4D546864)
                throw new ArgumentException("Некорректный заголовок MIDI-файла (ожидался MThd).");

            int headerLength = ReadInt32BigEndian(midiBytes, ref offset);
            // Jumping to the end given by the declared length lets a header longer than six data
            // bytes be skipped.
            int endOfHeader = offset + headerLength;

            ushort format = (ushort)ReadUInt16BigEndian(midiBytes, ref offset);
            ushort numTracks = (ushort)ReadUInt16BigEndian(midiBytes, ref offset);
            ushort division = (ushort)ReadUInt16BigEndian(midiBytes, ref offset);

            // With the top bit of division set, SMF timing is SMPTE-based rather than ticks per
            // quarter note.
            if ((division & 0x8000) != 0)
                throw new NotSupportedException("SMPTE таймкод не поддерживается, используйте стандартный PPQ в Bitwig.");

            ushort ticksPerQuarterNote = division;
            offset = endOfHeader;

            var rawNotes = new List<RawNote>(256);
            var tempoMap = new List<TempoChange>(8);

            // 2. Парсинг дорожек MTrk
            for (int t = 0; t < numTracks; t++)
            {
                // Stops when fewer than 8 bytes remain for a chunk id and length.
                if (offset + 8 > midiBytes.Length) break;

                int trackId = ReadInt32BigEndian(midiBytes, ref offset);
                int trackLength = ReadInt32BigEndian(midiBytes, ref offset);
                int endOfTrack = offset + trackLength;

                if (trackId != 0x4D54726B) // "MTrk"
                {
                    // Chunks that are not tracks are skipped whole, using their declared length.
                    offset = endOfTrack;
                    continue;
                }

                // Delta times are relative within a track, so each track's absolute tick starts
                // again at 0.
                long currentTick = 0;
                byte runningStatus = 0;

                while (offset < endOfTrack)
                {
                    currentTick += ReadVarLen(midiBytes, ref offset);
                    byte statusByte = midiBytes[offset];

                    // A data byte in the status position means running status: the previous
                    // channel status is reused and the offset is not advanced, so the byte is read
                    // as data.
                    if (statusByte < 0x80)
                    {
                        statusByte = runningStatus;
                    }
                    else
                    {
                        offset++;
                        // Only channel messages, those below 0xF0, update running status; meta and
                        // SysEx events do not.
                        if (statusByte < 0xF0) runningStatus = statusByte;
                    }

                    // Only the high nibble is compared, so note-ons on any MIDI channel are
                    // collected.
                    int cmd = statusByte & 0xF0;

                    // 0x90: Note On
                    if (cmd == 0x90)
                    {
                        byte noteNumber = midiBytes[offset++];
                        byte velocity = midiBytes[offset++];

                        // A note-on with velocity 0 acts as a note-off and is skipped.
                        if (velocity > 0)
                        {
                            rawNotes.Add(new RawNote { tick = currentTick, noteNumber = noteNumber });
                        }
                    }
                    else if (cmd == 0x80 || cmd == 0xA0 || cmd == 0xB0 || cmd == 0xE0) { offset += 2; }
                    else if (cmd == 0xC0 || cmd == 0xD0) { offset += 1; }
                    else if (statusByte == 0xFF)
                    {
                        byte metaType = midiBytes[offset++];
                        int metaLength = (int)ReadVarLen(midiBytes, ref offset);

                        // A tempo meta event with exactly three data bytes holds a 24-bit
                        // big-endian microseconds-per-quarter value.
                        if (metaType == 0x51 && metaLength == 3)
                        {
                            int mpqn = (midiBytes[offset] << 16) | (midiBytes[offset + 1] << 8) | midiBytes[offset + 2];
                            tempoMap.Add(new TempoChange { tick = currentTick, microsecondsPerQuarterNote = mpqn });
                        }

                        offset += metaLength;
                    }
                    else if (statusByte == 0xF0 || statusByte == 0xF7)
                    {
                        int sysExLength = (int)ReadVarLen(midiBytes, ref offset);
                        offset += sysExLength;
                    }
                }
                // Resyncs to the declared chunk end whatever the event loop consumed.
                offset = endOfTrack;
            }

            // Tempo events from all tracks are appended in track order, so they are sorted here
            // before the piecewise conversion.
            tempoMap.Sort((a, b) => a.tick.CompareTo(b.tick));
            // At 120 BPM this gives 60000000 / 120 = 500000 microseconds per quarter note; it
            // applies until the first tempo change.
            int defaultMpqn = (int)Math.Round(60000000.0 / fallbackBpm);

            // 3. Трансформация сырых нот в сэмплы и классификацию по режимам
            var beatMap = new List<BeatNode>(rawNotes.Count);

            for (int i = 0; i < rawNotes.Count; i++)
            {
                var raw = rawNotes[i];
                BeatType type;
                int lane;

                // Математическая интеграция тиков по кусочным скоростям темпа
                var timeInSeconds = TicksToSeconds(raw.tick, ticksPerQuarterNote, tempoMap, defaultMpqn);
                // For example, 1.0 s at 44100 Hz becomes sample 44100.
                var targetSample = (int)Math.Round(timeInSeconds * sampleRate);

                // Проверка фильтрации дорожек/нот для двух миниигр
                if (raw.noteNumber >= attackBaseNote && raw.noteNumber < attackBaseNote + maxLanes)
                {
                    type = BeatType.Attack;
                    lane = raw.noteNumber - attackBaseNote;
                }
                else if (raw.noteNumber >= defenseBaseNote && raw.noteNumber < defenseBaseNote + maxLanes)
                {
                    type = BeatType.Defense;
                    lane = raw.noteNumber - defenseBaseNote;
                }
                else
                {
                    continue; // Пропуск нот, не относящихся к ритм-игре
                }

                beatMap.Add(new BeatNode
                {
                    sampleIndex = targetSample,
                    type = type,
                    laneIndex = lane
                });
            }

            // Notes from different tracks are merged into one timeline ordered by sample.
            beatMap.Sort((a, b) => a.sampleIndex.CompareTo(b.sampleIndex));
            return beatMap.ToArray();
        }

        /// <summary>
        /// Линейный проход для расчета реального времени в секундах с переменным темпом.
        /// </summary>
        private static double TicksToSeconds(long targetTick, int ticksPerQuarterNote, List<TempoChange> tempoMap, int defaultMpqn)
        {
            // Sums each tempo segment up to the target tick. For example, at 480 ticks per quarter
            // and 500000 µs, a target of 960 ticks is 2 quarters × 0.5 s = 1.0 s. If the tempo
            // changes to 250000 at tick 480, the result is 0.5 s + 0.25 s = 0.75 s.
            double accumulatedSeconds = 0.0;
            long lastTick = 0;
            int currentMpqn = defaultMpqn;

            for (int i = 0; i < tempoMap.Count; i++)
            {
                var change = tempoMap[i];
                // Changes at or after the target tick do not affect its time.
                if (change.tick >= targetTick)
                    break;

                // Считаем длительность участка до момента смены темпа
                long deltaTicks = change.tick - lastTick;
                // A change at tick 0, or at the same tick as the previous one, adds no time and
                // just replaces the current tempo.
                if (deltaTicks > 0)
                {
                    accumulatedSeconds += ((double)deltaTicks / ticksPerQuarterNote) * (currentMpqn / 1000000.0);
                    lastTick = change.tick;
                }
                currentMpqn = change.microsecondsPerQuarterNote;
            }

            // Считаем остаток хвоста участка до целевой ноты
            long remainingTicks = targetTick - lastTick;
            if (remainingTicks > 0)
            {
                accumulatedSeconds += ((double)remainingTicks / ticksPerQuarterNote) * (currentMpqn / 1000000.0);
            }

            return accumulatedSeconds;
        }

        /// <summary>
        /// Reads four bytes, most significant first. Reading past the array end throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static int ReadInt32BigEndian(byte[] data, ref int offset)
        {
            int val = (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
            offset += 4;
            return val;
        }

        private static int ReadUInt16BigEndian(byte[] data, ref int offset)
        {
            int val = (data[offset] << 8) | data[offset + 1];
            offset += 2;
            return val;
        }

        /// <summary>
        /// Each byte adds 7 bits, and a set high bit means another byte follows. For example, 0x81
        /// 0x00 decodes to 128.
        /// </summary>
        private static long ReadVarLen(byte[] data, ref int offset)
        {
            long val = 0;
            byte b;
            do
            {
                b = data[offset++];
                val = (val << 7) | (byte)(b & 0x7F);
            } while ((b & 0x80) != 0);
            return val;
        }
    }
}

/*
 * Defines a serializable beat record keyed by sample index, beat type and lane, with value
 * equality over exactly those three fields.
 */
using System;

namespace Code.Game.Minigames.MusicGame
{
    [Serializable]
    public struct BeatNode : IEquatable<BeatNode>
    {
        public int sampleIndex;
        public BeatType type;
        public int laneIndex;

        public bool Equals(BeatNode other)
        {
            // Two nodes are equal only when all three fields match, so beats sharing a sample
            // index on different lanes stay distinct.
            return sampleIndex == other.sampleIndex && type == other.type && laneIndex == other.laneIndex;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(sampleIndex, type, laneIndex);
        }
    }
}

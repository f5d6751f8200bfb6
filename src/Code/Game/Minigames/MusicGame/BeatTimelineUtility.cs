using System;

namespace Code.Game.Minigames.MusicGame
{
    /// <summary>
    /// Вспомогательный класс для временнЫх вычислений паттерна ритм-игры.
    /// </summary>
    public static class BeatTimelineUtility
    {
        /// <summary>
        /// Пересчитывает секунды в абсолютные сэмплы с округлением.
        /// </summary>
        public static int SecondsToSamples(float seconds, int sampleRate) 
            => (int)Math.Round(seconds * sampleRate);

        /// <summary>
        /// Проверяет, пришло ли время вытащить следующую ноту из карты по сэмплам.
        /// </summary>
        public static bool TryPopNextBeat(
            BeatNode[] beatMap, int currentSample, 
            int leadTimeSamples, ref int nextBeatIndex, 
            out BeatNode beat)
        {
            // A note is released leadTimeSamples before its own sample so it has time to fly in.
            // The map must be sorted by sampleIndex because only the next index is checked. At
            // most one note is popped per call, so several notes due at once need repeated calls.
            if (beatMap != null && nextBeatIndex < beatMap.Length &&
                currentSample >= beatMap[nextBeatIndex].sampleIndex - leadTimeSamples)
            {
                beat = beatMap[nextBeatIndex];
                nextBeatIndex++;
                return true;
            }

            // When nothing is due, beat is the default value, so callers must check the returned
            // bool.
            beat = default;
            return false;
        }

        /// <summary>
        /// Проверяет, пришло ли время перейти к следующей ноте карты по сэмплам.
        /// </summary>
        public static bool TryDefineNextBeat(
            int currentSample, BeatNode[] beatMap,
            int leadTimeSamples, ref int nextBeatIndex)
        {
            // Uses the same timing rule as TryPopNextBeat, but only advances the index and does
            // not return the note.
            if (beatMap != null && nextBeatIndex < beatMap.Length &&
                currentSample >= beatMap[nextBeatIndex].sampleIndex - leadTimeSamples)
            {
                nextBeatIndex++;
                return true;
            }

            return false;
        }

        public static float GetNormalizedApproachProgress(int currentSample, int targetSample, int leadTimeSamples)
        {
            // A zero or negative lead time counts as already arrived. The result is not clamped:
            // it is below 0 before spawn and above 1 after the target. Example: target 48000, lead
            // 24000 and current 36000 give 0.5.
            if (leadTimeSamples <= 0) return 1.0f;
            // Начинает полет ровно за leadTimeSamples до целевого сэмпла
            var spawnSample = targetSample - leadTimeSamples;
            // Линейный progress от 0.0 (рождение) до 1.0 (целевой сэмпл)
            return (float)(currentSample - spawnSample) / leadTimeSamples;
        }

        /// <summary>
        /// Проверка, попадает ли текущий сэмпл в окно вокруг целевого сэмпла (hit window).
        /// </summary>
        public static bool IsWithinHitWindow(
            int currentSample, int targetSample, 
            int hitWindowSamples, out int signedSampleError)
        {
            // A positive error means the input came after the target, and a negative one means
            // before it. The window includes its edges on both sides.
            signedSampleError = currentSample - targetSample;
            var absError = signedSampleError < 0 ? -signedSampleError : signedSampleError;
            return absError <= hitWindowSamples;
        }

        /// <summary>
        /// Бинарный поиск индекса первой ноты, которая еще не долетела до финишной черты (с учетом lead-time).
        /// </summary>
        public static int FindBeatIndexAtSample(BeatNode[] beatMap, int currentSample, int leadTimeSamples)
        {
            // A missing or empty map returns 0, the same as when nothing has been released yet.
            if (beatMap == null || beatMap.Length == 0) return 0;

            // Notes with sampleIndex below this threshold have already started their flight. The
            // map must be sorted ascending.
            var thresholdSample = currentSample + leadTimeSamples;
            var left = 0;
            var right = beatMap.Length - 1;

            // Находим первый индекс, чей пролет еще не завершен
            while (left <= right)
            {
                // Computing the midpoint this way keeps left + right from overflowing int.
                var mid = left + ((right - left) >> 1);
                if (beatMap[mid].sampleIndex < thresholdSample)
                    left = mid + 1;
                else
                    right = mid - 1;
            }

            // left ends as the count of notes below the threshold, which equals Length when all of
            // them have launched. Example: samples 100, 200, 300 with current 150 and lead 100
            // give threshold 250, so the result is 2.
            return left;
        }
    }
}

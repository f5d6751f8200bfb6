/*
 * Runs a lane-based rhythm minigame. StartPlay parses the chosen track's MIDI into a list of notes
 * sorted by sample, plays the clip, and starts a per-frame loop that takes each note from a pool
 * lead-time samples before its target sample. Each spawned note runs its own frame task, which
 * moves it from its line's start toward the spot by audio progress and times it out once playback
 * passes its sample plus the hit window. Button presses and timeouts both end in ResolveBeat,
 * which judges timing and note type, updates combo and health, and returns the transform to its
 * pool. Whichever path first removes a note from the spawned-note registry is the one that
 * releases its transform. Mount must come before StartPlay; Unmount stops play and unbinds input,
 * and Dispose also clears the pools and returns the audio source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Code.Game.Minigames.MusicGame.UI;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Input;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Game.Minigames.MusicGame
{
    public class BeatManager : IDisposable
    {
        /// <summary>
        /// Guards Mount and Unmount so the eight input handlers are bound at most once and unbound
        /// only when bound.
        /// </summary>
        private bool _isMounted;
        
        // --- Virtual scheduling (END-anchored) ---
        private int _leadTimeSamples;
        /// <summary>
        /// Tolerance in samples on either side of a note's sample for a press to count as a hit. A
        /// note also stays alive for this many samples past its sample before it times out.
        /// </summary>
        private int _hitWindowSamples;
        
        /// <summary>
        /// The clip's timeSamples on this source is the single clock for spawning, moving and
        /// judging notes. It is taken from the pool in the constructor and kept until Dispose.
        /// </summary>
        private AudioSource _beatSource;
        /// <summary>
        /// Consecutive successful hits; it also sets the damage each successful attack hit deals.
        /// </summary>
        private int _combo;
        private int _currentEnemyHealth;
        private int _maxEnemyHealth;
        /// <summary>
        /// Set only in Mount, so player health carries over between StartPlay calls within one
        /// mount.
        /// </summary>
        private int _currentPlayerHealth;

        private MusicMinigameTrackType _currentTrackType;
        /// <summary>
        /// Sorted by sampleIndex in ParseMidi; TryPopNextBeat relies on that because it only ever
        /// tests the note at _nextBeatIndex.
        /// </summary>
        private BeatNode[] _currentTrackBeats;

        /// <summary>
        /// Size applied to every spawned note; its height equals the hit-zone height computed in
        /// StartPlay.
        /// </summary>
        private Vector2 _beatNodeSize;
        
        /// <summary>
        /// One pool per BeatType in the config's prefab map. Every note type a track produces needs
        /// an entry, or the indexer in SpawnBeat throws.
        /// </summary>
        private readonly Dictionary<BeatType, UltraGenericPool<Transform>> _pools;

        /// <summary>
        /// Per-lane FIFO of notes that are spawned and not yet resolved; a press in a lane is
        /// always judged against the front note.
        /// </summary>
        private readonly Dictionary<int, Queue<BeatNode>> _poppedOutBeats = new Dictionary<int, Queue<BeatNode>>();
        /// <summary>
        /// Registry of live note views. A note is unresolved while it is here, and Remove is the
        /// claim that keeps a transform from being released twice.
        /// </summary>
        private readonly Dictionary<BeatNode, Transform> _spawnedBeats = new Dictionary<BeatNode, Transform>();
        
        /// <summary>
        /// Index of the next note to spawn in _currentTrackBeats; advanced only by TryPopNextBeat.
        /// </summary>
        private int _nextBeatIndex;

        private readonly Dictionary<MusicMinigameTrackType, MusicMinigameTrackConfig> _configs;
        private readonly IAudioSourcePool _audioSourcePool;
        private readonly MusicMinigamePanel _minigamePanel;
        private readonly MusicMinigameConfig _minigameConfig;
        private readonly IInputService _inputService;
        
        private IDisposable _minigameDisposable;
        /// <summary>
        /// Created fresh in each StartPlay; its token is shared by the polling loop and every note
        /// task, so one Cancel stops them all.
        /// </summary>
        private CancellationTokenSource _minigameCancellationTokenSource;

        public BeatManager(
            MultipleConfig<MusicMinigameTrackConfig> configs, 
            IAudioSourcePool audioSourcePool, 
            MusicMinigamePanel minigamePanel,
            SingleConfig<MusicMinigameConfig> minigameConfig,
            IInputService inputService)
        {
            _inputService = inputService;
            _minigameConfig = minigameConfig.Config;
            _minigamePanel = minigamePanel;
            _audioSourcePool = audioSourcePool;
            _beatSource = audioSourcePool.GetSource(AudioSourceType.Full3D);
            // ToDictionary throws if two track configs share the same Type.
            _configs = configs.Configs.ToDictionary(x => x.Type);
            _pools = new Dictionary<BeatType, UltraGenericPool<Transform>>();
            // Builds one empty pool per prefab entry; the pools instantiate from that prefab as
            // needed.
            foreach (var (beatType, prefab) in _minigameConfig.beatPrefabs)
            {
                _pools[beatType] = new UltraGenericPool<Transform>();
                _pools[beatType].Prefab = prefab;
                Debug.Log($"Created pool {beatType}");
            }

            _isMounted = false;
        }

        /// <summary>
        /// Resets combo and the spawn index, sets player health, and binds the four attacking and
        /// four defending hit actions. A second call while mounted does nothing.
        /// </summary>
        public void Mount(int maxPlayerHealth)
        {
            if(_isMounted)
                return;
            
            _combo = 0;
            _nextBeatIndex = 0;
            _currentPlayerHealth = maxPlayerHealth;
            
            // Left, Up, Down and Right map to lanes 0 to 3, in both the attacking and the
            // defending sets.
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitLeft, AttackingHitLeft);
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitUp, AttackingHitUp);
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitDown, AttackingHitDown);
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitRight, AttackingHitRight);
            
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitLeft, DefendingHitLeft);
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitUp, DefendingHitUp);
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitDown, DefendingHitDown);
            _inputService.BindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitRight, DefendingHitRight);

            _isMounted = true;
        }

        /// <summary>
        /// Stops play first, so live notes go back to their pools before the handlers are unbound
        /// and the counters are cleared.
        /// </summary>
        public void Unmount()
        {
            if(!_isMounted)
                return;
            
            StopPlayInternal();
            _combo = 0;
            _currentPlayerHealth = 0;
            _maxEnemyHealth = 0;
            _currentEnemyHealth = 0;
            _nextBeatIndex = 0;
            
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitLeft, AttackingHitLeft);
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitUp, AttackingHitUp);
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitDown, AttackingHitDown);
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.AttackingHitRight, AttackingHitRight);
            
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitLeft, DefendingHitLeft);
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitUp, DefendingHitUp);
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitDown, DefendingHitDown);
            _inputService.UnbindActionPerformed(ActionMappings.MusicMinigame, InputActionId.DefendingHitRight, DefendingHitRight);
            
            _isMounted = false;
        }

        private void AttackingHitLeft(InputAction.CallbackContext obj) => TryHitLane(0, true);
        private void AttackingHitUp(InputAction.CallbackContext obj) => TryHitLane(1, true);
        private void AttackingHitDown(InputAction.CallbackContext obj) => TryHitLane(2, true);
        private void AttackingHitRight(InputAction.CallbackContext obj) => TryHitLane(3, true);
        
        private void DefendingHitLeft(InputAction.CallbackContext obj) => TryHitLane(0, false);
        private void DefendingHitUp(InputAction.CallbackContext obj) => TryHitLane(1, false);
        private void DefendingHitDown(InputAction.CallbackContext obj) => TryHitLane(2, false);
        private void DefendingHitRight(InputAction.CallbackContext obj) => TryHitLane(3, false);

        /// <summary>
        /// Ignores a press in a lane with no pending note, so it neither penalizes nor touches the
        /// combo. Otherwise the lane's front note is judged as a press, with the action's attack or
        /// defend flag.
        /// </summary>
        private void TryHitLane(int laneIndex, bool isAttacking)
        {
            if (!_poppedOutBeats.TryGetValue(laneIndex, out var queue) || queue.Count == 0)
                return;

            ResolveBeat(queue, false, isAttacking);
        }

        /// <summary>
        /// Throws unless mounted, and throws KeyNotFoundException when no config exists for the
        /// track type. Calling it during play restarts with the new track.
        /// </summary>
        public void StartPlay(MusicMinigameTrackType trackType)
        {
            if (!_isMounted) throw new InvalidOperationException("Music minigame is not mounted");
            
            // Cancels the previous run's token and releases its notes before the new token exists,
            // so old note tasks exit instead of acting on the new run.
            StopPlayInternal();
            _minigameCancellationTokenSource = new CancellationTokenSource();
            
            _currentTrackType = trackType;
            var config = _configs[_currentTrackType];
            // Uses the clip's own sample rate so note sampleIndex values line up with timeSamples.
            // The literal arguments make MIDI notes 40 to 43 Attack lanes 0 to 3 and notes 36 to
            // 39 Defense lanes 0 to 3.
            _currentTrackBeats = BitwigMidiUtility.ParseMidi(
                config.midiFile.bytes, 
                config.Clip.frequency,
                config.bpm,
                40,
                36,
                4);
            Debug.Log($"Read {config.midiFile.bytes.Length} bytes got {_currentTrackBeats.Length} beats");
            
            _leadTimeSamples = config.leadTimeSamples;
            _hitWindowSamples = config.hitWindowSamples;

            var beatLine = _minigamePanel.BeatLines.FirstOrDefault();
            var beatLineDistance = beatLine.StartPosition - beatLine.SpotPosition;
            // The zone's height is the share of the approach path covered in one hit window. For
            // example, with a lead of 44100 samples, a window of 4410 and a 500-unit path, the
            // height is 0.1 × 500 = 50.
            var beatLineSizeY = (float)_hitWindowSamples / _leadTimeSamples * beatLineDistance.magnitude;
            _minigamePanel.BeatLineZone.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, beatLineSizeY);

            // Puts the zone's y at the spot's y; only the first line's geometry is used for every
            // lane.
            var position = _minigamePanel.BeatLineZone.position;
            position.y = beatLine.SpotPosition.y;
            _minigamePanel.BeatLineZone.position = position;

            _beatNodeSize = new Vector2(75, beatLineSizeY);
            
            // Enemy health resets on every StartPlay, while player health and combo keep their
            // values from Mount.
            _maxEnemyHealth = config.maxEnemyHealth;
            _currentEnemyHealth = _maxEnemyHealth;
            _nextBeatIndex = 0;

            _minigamePanel.EnemyHealth.SetEnemyHealth((float)_currentEnemyHealth / _maxEnemyHealth);
            _minigamePanel.PlayerHealth.SetHealth(_currentPlayerHealth);
            _minigamePanel.MusicMinigameComboText.SetComboText(_combo).Forget();

            _beatSource.clip = config.Clip;
            _beatSource.Play();
            
            // The polling loop starts after Play so the first frame already reads a running
            // timeSamples.
            PollBeatsAsync(_minigameCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Runs once per Update frame until cancelled. While the clip is not playing it only waits,
        /// so no notes spawn after the clip ends.
        /// </summary>
        private async UniTaskVoid PollBeatsAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                bool isCancelled = await UniTask.Yield(PlayerLoopTiming.Update, ct).SuppressCancellationThrow();
                if (isCancelled)
                    return;
                
                if (!_beatSource.isPlaying) continue;
                var currentSample = _beatSource.timeSamples;
                
                // Inner loop so several notes that fall due in the same frame all spawn in that
                // frame.
                while (BeatTimelineUtility.TryPopNextBeat(
                           _currentTrackBeats, 
                           currentSample, 
                           _leadTimeSamples, 
                           ref _nextBeatIndex, 
                           out var nextBeat))
                {
                    SpawnBeat(nextBeat);
                }
            }
        }
        
        /// <summary>
        /// Same spawn step as the inner loop of PollBeatsAsync, done once at the current sample.
        /// </summary>
        private void PollBeats()
        {
            var currentSample = _beatSource.timeSamples;
            while (BeatTimelineUtility.TryPopNextBeat(
                       _currentTrackBeats, 
                       currentSample, 
                       _leadTimeSamples, 
                       ref _nextBeatIndex, 
                       out var nextBeat))
            {
                SpawnBeat(nextBeat);
            }
        }

        /// <summary>
        /// Adds the note to its lane queue (creating the queue on first use), takes a view from the
        /// pool, places it at its line's start, registers it and starts its movement task. The
        /// note's laneIndex indexes BeatLines directly.
        /// </summary>
        private void SpawnBeat(BeatNode nextBeat)
        {
            if (!_poppedOutBeats.TryGetValue(nextBeat.laneIndex, out var queue))
            {
                queue = new Queue<BeatNode>();
                _poppedOutBeats[nextBeat.laneIndex] = queue;
            }
            queue.Enqueue(nextBeat);

            var beatLine = _minigamePanel.BeatLines[nextBeat.laneIndex];
            var beat = _pools[nextBeat.type].Get();
            beat.SetParent(beatLine.transform, false);
            beat.position = beatLine.StartPosition;
            (beat as RectTransform).sizeDelta = _beatNodeSize;
            
            _spawnedBeats[nextBeat] = beat;
            
            // Uses the current run's token; the next StartPlay or StopPlayInternal cancels this
            // task.
            RunBeat(nextBeat, beat, beatLine, _minigameCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Lives from spawn, lead-time samples before node.sampleIndex, until playback passes
        /// sampleIndex plus the hit window. If the note is still registered at that point, the
        /// lane's queue is resolved as a timeout miss.
        /// </summary>
        private async UniTaskVoid RunBeat(BeatNode node, Transform beatTransform, BeatLine beatLine, CancellationToken ct)
        {
            // Длительность жизни ноты в сэмплах: от рождения (start) до истечения таймаута (start + hitWindow)
            var missSample = node.sampleIndex + _hitWindowSamples;

            // Если аудио-сэмплы ушли дальше допустимого окна — нота пропущена
            while (!ct.IsCancellationRequested && _beatSource.timeSamples <= missSample)
            {
                // 1. Ждем следующий кадр (Zero GC, максимальная точность)
                bool isCancelled = await UniTask.Yield(PlayerLoopTiming.Update, ct).SuppressCancellationThrow();
                
                // 2. Защита от зомби-объектов
                if (isCancelled || !beatTransform) return;

                // 3. МГНОВЕННАЯ ПРОВЕРКА ИНПУТА.
                // Если игрок нажал и TryHitLane сделал TryGetValue.Remove(node) и Release(),
                // этот трансформ упал в пул. Мы должны немедленно выйти, чтобы не мутировать его позицию,
                // иначе он улетит на сторону и будет ждать таймаут, сожрав HP.
                if (!_spawnedBeats.ContainsKey(node)) return;

                // 4. Визуальная интерполяция
                var progress = BeatTimelineUtility.GetNormalizedApproachProgress(_beatSource.timeSamples, node.sampleIndex, _leadTimeSamples);
                // LerpUnclamped lets the note carry on past the spot. With a lead of 44100 and a
                // window of 4410, progress reaches 1.1 at the miss sample, so the note ends 10%
                // beyond the spot.
                beatTransform.position = Vector3.LerpUnclamped(beatLine.StartPosition, beatLine.SpotPosition, progress);
            }

            // Если вышли из цикла по отмене минигры — просто выходим без штрафов
            if (ct.IsCancellationRequested || !_spawnedBeats.ContainsKey(node))
            {
                return;
            }

            // -- ТАЙМАУТ СРАБОТАЛ (Игрок НЕ нажал) --
            // Если нода всё еще существует, значит она не была уничтожена в TryHitLane. Мы имеем полное право наносить удар.
            if (_poppedOutBeats.TryGetValue(node.laneIndex, out var queue))
            {
                // The timeout path dequeues the front of this lane's queue, the oldest pending
                // note in the lane, and resolves that one.
                if (queue.Count > 0)
                {
                    // isTimeoutMiss = true: пропускаем слот, наносим штраф, находим трансформ через Queue.Dequeue() внутри
                    ResolveBeat(queue, true, false);
                }
            }
        }

        /// <summary>
        /// Judges the lane's front note. On a timeout it is always a miss; on a press it is a hit
        /// only inside the window and with the matching attack or defend action. It then applies
        /// combo and health effects and frees the note's view.
        /// </summary>
        private void ResolveBeat(Queue<BeatNode> queue, bool isTimeoutMiss, bool attackingHit)
        {
            var isHit = !isTimeoutMiss;
            var shouldResolveBeat = true;
            
            // A timeout takes the note out at once; a press only peeks, because a press that comes
            // too early must leave the note in place.
            BeatNode nextBeat = isTimeoutMiss ? queue.Dequeue() : queue.Peek();
            
            if (isHit)
            {
                isHit = BeatTimelineUtility.IsWithinHitWindow(
                    _beatSource.timeSamples,
                    nextBeat.sampleIndex,
                    _hitWindowSamples,
                    out var signedSampleError);

                // A negative error means the press came before the note's sample, outside the
                // window. For example, with a window of 4410 and a note at 100000, a press at
                // 90000 gives -10000: the note stays, but HitMistake below still resets the combo.
                // A press at 110000 gives +10000: the note is removed and counted as a mistake.
                if (!isHit && signedSampleError < 0)
                {
                    Debug.Log($"Cannot be deleted");
                    shouldResolveBeat = false;
                }
                else
                {
                    Debug.Log($"Can be deleted");
                }
            }
            else
            {
                Debug.Log($"Will be deleted");
            }
            
            // Атомарно пытаемся забрать ноту из реестра. Если её там нет — значит update-лямбда
            // уже совершила Release(), и нам выполнять что-либо еще НЕЛЬЗЯ (защита от Double Free).
            Transform transform = null;
            // If the note is no longer in the registry, nothing more happens. On the timeout path
            // the note has already been dequeued by then.
            if (shouldResolveBeat)
                if (!_spawnedBeats.Remove(nextBeat, out transform))
                    return; 

            // An attacking press must meet an Attack note and a defending press a Defense note. On
            // a timeout, isHit is false, so the result is always a mistake.
            var rightInput = attackingHit ? nextBeat.type == BeatType.Attack : nextBeat.type == BeatType.Defense;
            
            if (!isHit || !rightInput)
                HitMistake(nextBeat);
            else
                SuccesfulHit(nextBeat);

            if (shouldResolveBeat && transform != null) 
            {
                // A press removes the note from its queue only here, after the claim succeeded; a
                // timeout already dequeued it.
                if (!isTimeoutMiss)
                    queue.Dequeue();

                _pools[nextBeat.type].Release(transform);
            }
        }

        /// <summary>
        /// Every mistake resets the combo, but only a missed or mishandled Defense note costs
        /// player health. A missed Attack note costs nothing else.
        /// </summary>
        private void HitMistake(BeatNode node)
        {
            _combo = 0;
            _minigamePanel.MusicMinigameComboText.SetComboText(_combo).Forget();

            if (node.type == BeatType.Defense)
            {
                _currentPlayerHealth--;
                _minigamePanel.PlayerHealth.DecreaseHealth();
            }
        }

        /// <summary>
        /// Damage equals the combo after the increment. For example, a third straight hit on an
        /// Attack note with enemy health 10 deals 3, leaving 7. Defense hits only raise the combo.
        /// </summary>
        private void SuccesfulHit(BeatNode node)
        {
            _combo++;
            _minigamePanel.MusicMinigameComboText.SetComboText(_combo).Forget();

            if(node.type == BeatType.Attack)
            {
                // Health is clamped at zero, and the percent falls back to 0 when max health is 0,
                // so there is no division by zero.
                _currentEnemyHealth = Mathf.Max(0, _currentEnemyHealth - _combo);
                float healthPercent = _maxEnemyHealth > 0 ? (float)_currentEnemyHealth / _maxEnemyHealth : 0f;
                _minigamePanel.EnemyHealth.SetEnemyHealth(healthPercent);
            }
        }

        private void GameOver()
        {
        }
        
        /// <summary>
        /// Cancels the token first so running note tasks return on their next yield without
        /// penalties. It then stops audio, returns every live view to its pool, and empties the
        /// registry and lane queues.
        /// </summary>
        private void StopPlayInternal()
        {
            _minigameDisposable?.Dispose();
            _minigameDisposable = null;

            // Отменяем фоновую задачу поллинга
            if (_minigameCancellationTokenSource != null)
            {
                _minigameCancellationTokenSource.Cancel();
                _minigameCancellationTokenSource.Dispose();
                _minigameCancellationTokenSource = null;
            }

            // Unity's bool conversion is also false for a destroyed AudioSource, so a destroyed
            // source is not touched.
            if (_beatSource && _beatSource.isPlaying)
                _beatSource.Stop();

            // Uses each note's type to find the pool its transform came from.
            foreach (var (beat, transform) in _spawnedBeats)
            {
                _pools[beat.type].Release(transform);
            }
            _spawnedBeats.Clear();
            _poppedOutBeats.Clear();
        }

        /// <summary>
        /// Unmount does nothing if already unmounted, so Dispose still clears the pools and returns
        /// the source after an earlier Unmount.
        /// </summary>
        public void Dispose()
        {
            Unmount();
            foreach (var (_, pool) in _pools)
            {
                pool.Clear();
            }
            
            _pools.Clear();
            
            _audioSourcePool.ReleaseSource(_beatSource);
        }
    }
}

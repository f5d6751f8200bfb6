/*
 * Tests single components and services directly inside the game that the Engine collection fixture
 * boots once, and advances the engine with Frames. Each test calls EngineLoop.Initialize first and
 * builds its own objects. Where a component's serialized references would be, it fills the private
 * fields by reflection with Set. Each test destroys what it made at the end, because every test in
 * the collection shares the one engine and the root container resolved during boot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Code.Game.Gameplay.Player;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Volume;
using Code.OfficeGame.BattleMode.Actions.HoloCopy;
using Code.OfficeGame.BattleMode.Health;
using Code.OfficeGame.BattleMode.HitBoxes;
using Code.Infrastructure.Utils;
using KinematicCharacterController;
using Reflex.Core;
using UnityEngine;
using Xunit;
using static Tests.BootedGame;

namespace Tests
{
    /// <summary>
    /// Joining the Engine collection makes xUnit create BootedGame once and keeps these tests from
    /// running in parallel with the other tests in that collection.
    /// </summary>
    [Collection("Engine")]
    public class ComponentTests
    {
        /// <summary>
        /// Spawns the player prefab, names it and places its motor. It then removes the controls
        /// provider, so only the test moves the object.
        /// </summary>
        private static GameObject Player(string name, Vector3 position)
        {
            var player = Object.Instantiate((GameObject)AssetStore.Load("Prefabs/Player"));
            player.name = name;
            player.GetComponent<KinematicCharacterMotor>().SetPositionAndRotation(position, Quaternion.identity);
            Object.Destroy(player.GetComponent<Code.Game.Cleaning.Player.PlayerControlsProvider>());
            return player;
        }

        [Fact]
        public void HoloCopStepsTheCopyAndReturnsItToTheOriginalsSnapshot()
        {
            EngineLoop.Initialize();
            var origin = Player("Origin", new Vector3(5, 0, 0));
            var copyObject = Player("Copy", new Vector3(5, 0, 0));
            // The copy is inactive when HoloCop is added; the test expects Simulate to activate it
            // and, once cancelled, to deactivate it.
            copyObject.SetActive(false);
            var cop = copyObject.AddComponent<HoloCop>();
            // The cop gets the copy's own controller, motor and animator, and the origin's motor
            // and animator to take its snapshot from.
            Set(cop, "movementController", copyObject.GetComponent<MovementController>());
            Set(cop, "motor", copyObject.GetComponent<KinematicCharacterMotor>());
            Set(cop, "animator", copyObject.GetComponentInChildren<Animator>(true));
            Set(cop, "originMotor", origin.GetComponent<KinematicCharacterMotor>());
            Set(cop, "originAnimator", origin.GetComponentInChildren<Animator>());
            var originMotor = origin.GetComponent<KinematicCharacterMotor>();
            var copyMotor = copyObject.GetComponent<KinematicCharacterMotor>();
            var steps = new List<float>();
            var cancellation = new CancellationTokenSource();

            // The step callback moves the copy one metre forward on each call and answers true on
            // its fourth call.
            cop.Simulate((copy, step) =>
            {
                steps.Add(step);
                copyMotor.SetPosition(copyMotor.TransientPosition + Vector3.forward);
                return steps.Count == 4;
            }, cancellation.Token).Forget();
            originMotor.SetPosition(new Vector3(5, 0, 9));   // the original goes on after the snapshot

            Assert.True(copyObject.activeSelf);
            Frames(3);
            // Three frames give three calls, each with the fixed step of 1/60 s, and move the copy
            // from z 0 to z 3.
            Assert.Equal(new[] { 1f / 60f, 1f / 60f, 1f / 60f }, steps);
            Assert.Equal(new Vector3(5, 0, 3), copyMotor.TransientPosition);
            Assert.True(cop.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0f);
            Frames(1);
            Assert.Equal(new Vector3(5, 0, 0), copyMotor.TransientPosition);   // the action answered true
            // The two frames after the reset add calls 5 and 6; the two frames after Cancel add
            // none, so the count stays at 6.
            Frames(2);
            cancellation.Cancel();
            Frames(2);
            Assert.Equal(6, steps.Count);
            Assert.Equal(new Vector3(5, 0, 0), copyMotor.TransientPosition);
            // The copy returns to z 0, not to the origin's later z 9, so the snapshot is the
            // origin's state when Simulate was called.
            Assert.Equal(new Vector3(5, 0, 9), originMotor.TransientPosition);
            Assert.False(copyObject.activeSelf);
            Object.Destroy(origin);
            Object.Destroy(copyObject);
        }

        [Fact]
        public void EntityHealthTakesModifiedDamageHealsOnNegativeDamageAndIgnoresNegativeHeal()
        {
            EngineLoop.Initialize();
            var entity = new GameObject("Health");
            entity.SetActive(false);
            var health = entity.AddComponent<EntityHealth>();
            // Both health values are set while the object is inactive, so they are in place before
            // it is activated.
            Set(health, "maxHealth", 100);
            Set(health, "currentHealth", 100);
            // Only Head has a modifier: 10 damage times 2 takes 100 down to 80.
            health.hitBoxPartModifier[HitBoxPartType.Head] = 2;
            entity.SetActive(true);

            health.GetDamage(10, HitBoxPartType.Head);
            Assert.Equal(80, health.CurrentHealth.CurrentValue);
            // Negative damage on Body heals 5 without throwing, while a positive Body hit (below)
            // throws because Body has no modifier entry.
            health.GetDamage(-5, HitBoxPartType.Body);
            Assert.Equal(85, health.CurrentHealth.CurrentValue);
            health.GetHeal(-30);
            Assert.Equal(85, health.CurrentHealth.CurrentValue);
            Assert.Throws<KeyNotFoundException>(() => health.GetDamage(1, HitBoxPartType.Body));
            Object.Destroy(entity);
        }

        /// <summary>
        /// Only playing pooled sources, whose names start with AudioSource, are counted;
        /// PlayingSource requires exactly one.
        /// </summary>
        private static IEnumerable<AudioSource> PlayingSources() =>
            Object.FindObjectsByType<AudioSource>().Where(s => s.isPlaying && s.name.StartsWith("AudioSource"));

        private static AudioSource PlayingSource() => PlayingSources().Single();

        [Fact]
        public void AudioServicePlaysPooledSourcesOnTheGroupAndMovesMixerParameters()
        {
            EngineLoop.Initialize();
            var audio = Container.RootContainer.Resolve<IAudioService>();
            var factory = Container.RootContainer.Resolve<IAudioFactory>();
            // Two frames let the SFX clips finish loading before anything is played.
            factory.LoadAudioClips(AudioPartition.SFX).Forget();
            Frames(2);

            // 62 frames at 1/60 s cover the 1 s clip with two frames to spare; after that the
            // source has been deactivated.
            audio.PlayOneShot(AudioPartition.SFX, 0, AudioGroupType.SFX, new Vector3(1, 2, 3)).Forget();
            var source = PlayingSource();
            Assert.Equal(new Vector3(1, 2, 3), source.transform.position);
            Assert.Equal("SFX", source.outputAudioMixerGroup.name);
            Assert.Same(factory.ReferenceDictionary[AudioPartition.SFX][0].Clip, source.clip);
            Frames(62);   // the clip lasts 1 s
            Assert.False(source.gameObject.activeSelf);

            var parent = new GameObject("Speaker").transform;
            audio.PlayRepeatedly(AudioPartition.SFX, 0, AudioGroupType.Music, parent).Forget();
            var music = PlayingSource();
            audio.PlayRepeatedly(AudioPartition.SFX, 0, AudioGroupType.Music, Vector3.zero).Forget();   // the same sound again
            // After 90 frames, past the clip's 1 s, the repeating source still plays and keeps the
            // Speaker parent from the first call.
            Frames(90);
            Assert.True(music.isPlaying);
            Assert.Same(parent, music.transform.parent);
            // CancelMusic stops the sound by partition and index. Two frames later its source is
            // inactive and no pooled source plays.
            audio.CancelMusic(AudioPartition.SFX, 0);
            Frames(2);
            Assert.False(music.gameObject.activeSelf);
            Assert.Empty(PlayingSources());

            var called = false;
            // Fades Music to -20 over 0.5 s. After 15 frames, 0.25 s, the value lies between -12
            // and -8 and the callback has not run. After 20 more frames it is exactly -20 and the
            // callback has run.
            audio.ChangeGroupVolume(AudioGroupType.Music, -20f, 0.5f, () => called = true).Forget();
            Frames(15);
            var mixer = music.outputAudioMixerGroup.audioMixer;
            mixer.GetFloat("MusicVolume", out var halfway);
            Assert.InRange(halfway, -12f, -8f);
            Assert.False(called);
            Frames(20);
            mixer.GetFloat("MusicVolume", out var end);
            Assert.Equal(-20f, end);
            Assert.True(called);

            // Unloading removes the partition's key, not just its clips.
            factory.UnloadAudioClips(AudioPartition.SFX);
            Assert.False(factory.ReferenceDictionary.ContainsKey(AudioPartition.SFX));
            Object.Destroy(parent.gameObject);
        }

        [Fact]
        public void VolumeServiceLoadsTheVolumeOfItsSettingsAndRemovesIt()
        {
            EngineLoop.Initialize();
            // The service is built here from the root container's factory, so the volumes it loads
            // belong to this test alone.
            var volumes = new VolumeService(Container.RootContainer.Resolve<IVolumeFactory>());
            volumes.LoadVolume(VolumeId.Default).Forget();
            Frames(2);

            var volume = Object.FindAnyObjectByType<UnityEngine.Rendering.Volume>();
            Assert.Equal("DontDestroyOnLoad", volume.gameObject.scene.name);   // its settings keep it across loads
            volumes.RemoveVolume(VolumeId.Default);
            Frames(1);
            // Unity's overloaded == reports a destroyed object as null, which a plain reference
            // check would not.
            Assert.True(volume == null);
            // Once removed, the id is unknown, so a second removal throws.
            Assert.Throws<KeyNotFoundException>(() => volumes.RemoveVolume(VolumeId.Default));
        }

        [Fact]
        public void HitboxesAreDrawnAtEveryRenderUntilTheyExpire()
        {
            EngineLoop.Initialize();
            var box = new GameObject("Box").AddComponent<BoxCollider>();
            box.transform.position = new Vector3(0, 1, 0);
            var material = new Material(Shader.Find("Custom/HitboxVisualizer"));

            // One box lasts 0.1 s and the other 0.05 s, and both are drawn again at each render.
            // At 1/60 s a frame, 4 frames (0.067 s) leave only the 0.1 s box, and 7 frames (0.117
            // s) leave none.
            HitboxDrawer.DrawBox(box, Color.red, 0.1f);
            HitBoxUtil.DrawBoxCollider(box, material, 0.05f);
            Frames(1);
            Assert.Equal(2, Graphics.DrawCallsThisFrame.Count);
            // The first draw call's matrix maps the origin to the collider's position at (0, 1,
            // 0).
            Assert.Equal(new Vector3(0, 1, 0), Graphics.DrawCallsThisFrame[0].matrix.MultiplyPoint(Vector3.zero));
            Frames(3);
            Assert.Single(Graphics.DrawCallsThisFrame);   // the 0.05 s box expired
            Frames(3);
            Assert.Empty(Graphics.DrawCallsThisFrame);

            HitboxDrawer.DrawBox(box, Color.red, 1f);
            HitBoxUtil.DrawBox(Vector3.zero, Vector3.one, Quaternion.identity, material, 1f);
            // Clear on both drawers drops boxes that still have time left, so the next frame draws
            // nothing.
            HitboxDrawer.Clear();
            HitBoxUtil.Clear();
            Frames(1);
            Assert.Empty(Graphics.DrawCallsThisFrame);
            Object.Destroy(box.gameObject);
        }
    }
}

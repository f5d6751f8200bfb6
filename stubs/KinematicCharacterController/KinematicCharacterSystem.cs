// Stand-in for KinematicCharacterController (not the Kinematic Character Controller package): steps the registered motors, on FixedTick when auto-simulating.
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Steps the registered motors in two passes on each fixed tick; Interpolate is never read and
    /// PhysicsMover has no body, so movers never move and transforms are not interpolated.
    /// </summary>
    public class KCCSettings : ScriptableObject
    {
        public bool AutoSimulation = true;
        public bool Interpolate = true;
    }

    public class PhysicsMover : MonoBehaviour
    {
    }

    public static class KinematicCharacterSystem
    {
        public static KCCSettings Settings;
        public static List<KinematicCharacterMotor> CharacterMotors = new();
        public static List<PhysicsMover> PhysicsMovers = new();

        public static void EnsureCreation()
        {
            if (Settings == null)
                Settings = ScriptableObject.CreateInstance<KCCSettings>();
            EngineLoop.FixedTick -= OnFixedTick;
            EngineLoop.FixedTick += OnFixedTick;
        }

        public static void Simulate(float deltaTime, List<KinematicCharacterMotor> motors, List<PhysicsMover> movers)
        {
            for (int i = 0; i < motors.Count; i++)
                motors[i].UpdatePhase1(deltaTime);
            for (int i = 0; i < motors.Count; i++)
            {
                var motor = motors[i];
                motor.UpdatePhase2(deltaTime);
                motor.transform.SetPositionAndRotation(motor.TransientPosition, motor.TransientRotation);
            }
        }

        private static void OnFixedTick()
        {
            if (Settings.AutoSimulation)
                Simulate(Time.fixedDeltaTime, CharacterMotors, PhysicsMovers);
        }
    }
}

/*
 * Forwards Unity's Update and LateUpdate to the machine's current state when that state is a
 * BaseCameraState. If no machine is set, or the state is of another type, nothing happens.
 */
using Code.Infrastructure.Camera.CameraStates;
using UnityEngine;

namespace Code.Infrastructure.Camera
{
    public class CameraStateMachineRunner : MonoBehaviour
    {
        private CameraStateMachine _cameraStateMachine;

        public void SetStateMachine(CameraStateMachine cameraStateMachine) => _cameraStateMachine = cameraStateMachine;

        private void Update() => (_cameraStateMachine?.CurrentBaseState as BaseCameraState)?.Update();

        private void LateUpdate() => (_cameraStateMachine?.CurrentBaseState as BaseCameraState)?.LateUpdate();
    }
}

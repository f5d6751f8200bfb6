/*
 * On injection, makes this transform the follow target of the camera's current state. That state
 * must be an OpenMovementCameraState, or the cast throws.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.Camera.CameraStates;
using Reflex.Attributes;
using UnityEngine;

namespace Code.Game.Gameplay.Player
{
	public class PlayerCameraTarget : MonoBehaviour
	{
		[Inject]
		private void Construct(CameraStateMachine cameraStateMachine) =>
			((OpenMovementCameraState)cameraStateMachine.CurrentBaseState).SetTarget(transform);
	}
}

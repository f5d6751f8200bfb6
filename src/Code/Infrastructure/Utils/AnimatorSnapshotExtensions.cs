/*
 * Extension methods on Animator that pass snapshot capture and restore through to
 * AnimatorSnapshot, and put the animator's transform back at its parent's origin.
 */
using Code.OfficeGame.BattleMode.Actions;
using UnityEngine;

namespace Code.Infrastructure.Utils
{
    public  static class AnimatorSnapshotExtensions
    {
        public static AnimatorSnapshot GetSnapshot(this Animator animator)
            => AnimatorSnapshot.GetSnapshot(animator);

        public static void RestoreSnapshot(
            this Animator animator,
            AnimatorSnapshot snapshot)
            => snapshot.RestoreTo(animator);
        
        public static void ResetAnimatorPosition(this Animator animator)
        {
            // Root motion is turned off so that later animator updates stop moving the transform
            // away from the zeroed local pose.
            animator.applyRootMotion = false;
            animator.transform.localPosition = Vector3.zero;
            animator.transform.localRotation = Quaternion.identity;
        }
    }
}

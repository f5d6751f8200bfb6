/*
 * An asset holding the animation clip and tick timing for one action type; action classes pick
 * their entry from the config set by matching ActionType.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    [CreateAssetMenu(fileName = "BattleActionConfig", menuName = "Configs/BattleAction")]
    [Config("Configs/BattleAction")]
    public class BattleActionParameters : ScriptableObject
    {
        public BattleActionType ActionType;
        public AnimationClip AnimationClip;
        /// <summary>
        /// The hash is built from the clip's name, so it only finds an animator state whose name
        /// equals the clip name.
        /// </summary>
        public int StateHash => Animator.StringToHash(AnimationClip.name);
        public int TotalFrames;
        public int TransitionFrames;
    }
}

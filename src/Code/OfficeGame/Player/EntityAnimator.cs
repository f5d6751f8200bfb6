/*
 * Component exposing its inspector-assigned Animator through a read-only property.
 */
using UnityEngine;

namespace Code.OfficeGame.Player
{
    public class EntityAnimator : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        public Animator Animator => animator;
    }
}

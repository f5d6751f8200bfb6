/*
 * Checks one body part's box collider for overlaps with hit-box-layer colliders of other entities,
 * drawing the box for one tick's length of real time and passing each overlap to a callback with
 * the part's collider.
 */
using System;
using System.Collections.Generic;
using Alchemy.Serialization;
using Code.OfficeGame.BattleMode.Timeline;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.HitBoxes
{
    [AlchemySerialize]
    public partial class EntityHitBoxes : MonoBehaviour
    {
        [AlchemySerializeField, NonSerialized]
        private Dictionary<HitBoxPartType, BoxCollider> bodyParts;

        private LayerMask _hitBoxLayerMask;
        private readonly Collider[] _hitResults = new Collider[8]; // буфер

        private void Awake()
        {
            _hitBoxLayerMask = LayerMask.GetMask("HitBox");
        }

        public void CheckHitsForCurrentFrame(Action<Collider, Collider> onNewTargetHit,
            HitBoxPartType hitBoxPartType)
        {
            // The part must be present in bodyParts or the lookup throws.
            var boxCollider = bodyParts[hitBoxPartType];
            var t           = boxCollider.transform;

            HitboxDrawer.DrawBox(boxCollider, Color.red, BattleTimeline.TickDelta);

            var worldCenter    = t.TransformPoint(boxCollider.center);
            // OverlapBox takes world-space half extents, so the local size is halved and scaled by
            // the lossy scale.
            var worldHalfSize  = Vector3.Scale(boxCollider.size * 0.5f, t.lossyScale);
            var worldRotation  = t.rotation;

            // At most eight results fit the buffer; further overlaps are dropped. Trigger
            // colliders are included.
            int hitCount = Physics.OverlapBoxNonAlloc(
                worldCenter,
                worldHalfSize,
                _hitResults,
                worldRotation,
                _hitBoxLayerMask,
                QueryTriggerInteraction.Collide
            );
            
            for (int k = 0; k < hitCount; k++)
            {
                var targetHit = _hitResults[k];

                // Colliders under this entity's root are skipped; no earlier hits are remembered,
                // so every other overlap is reported on each call.
                if (targetHit.transform.root == transform.root)
                    continue;

                if (onNewTargetHit == null)
                    continue;

                onNewTargetHit(boxCollider, targetHit);
            }
        }
    }
}

/*
 * Keeps an entity's maximum and current health as reactive properties seeded in Awake from
 * serialized values, and changes the current value on damage and heal, scaling damage by a
 * per-hit-box-part multiplier.
 */
using System;
using System.Collections.Generic;
using Alchemy.Serialization;
using Code.OfficeGame.BattleMode.HitBoxes;
using R3;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Health
{
    [AlchemySerialize]
    public partial class EntityHealth : MonoBehaviour
    {
        [SerializeField]
        private int maxHealth;

        [SerializeField]
        private int currentHealth;

        public ReactiveProperty<int> _maxHealth;
        public ReactiveProperty<int> _currentHealth;

        public ReadOnlyReactiveProperty<int> MaxHealth => _maxHealth;
        public ReadOnlyReactiveProperty<int> CurrentHealth => _currentHealth;

        [AlchemySerializeField, NonSerialized]
        public Dictionary<HitBoxPartType, int> hitBoxPartModifier = new();

        private void Awake()
        {
            // The reactive properties exist only after Awake; reading MaxHealth or CurrentHealth
            // earlier gives null.
            _maxHealth = new ReactiveProperty<int>(maxHealth);
            _currentHealth = new ReactiveProperty<int>(currentHealth);
        }

        public virtual void GetDamage(int damage, HitBoxPartType hitBoxPart)
        {
            if (damage < 0)
            {
                GetHeal(-damage);
                return;
            }

            // The part needs a modifier entry or the lookup throws; damage 10 on a part with
            // modifier 2 lowers health by 20. Nothing here clamps the result to zero or MaxHealth.
            _currentHealth.Value -= damage * hitBoxPartModifier[hitBoxPart];
        }

        public virtual void GetHeal(int heal)
        {
            if (heal < 0) return;
            _currentHealth.Value += heal;
        }
    }
}

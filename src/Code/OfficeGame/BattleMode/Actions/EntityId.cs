/*
 * Identity of a battle entity. Equality and hashing use only the instance ID, so two IDs with the
 * same instance ID but different names are equal. The name is used only by ToString.
 */
using System;

namespace Code.OfficeGame.BattleMode.Actions
{
    public readonly struct EntityId : IEquatable<EntityId>
    {
        private readonly int _instanceId;
        private readonly string _name;

        public EntityId(int instanceId, string name)
        {
            _instanceId = instanceId;
            _name = name;
        }

        public bool Equals(EntityId other) => _instanceId == other._instanceId;

        public override bool Equals(object obj) => obj is EntityId other && Equals(other);

        public override int GetHashCode() => _instanceId;

        public override string ToString() => _name;
    }
}

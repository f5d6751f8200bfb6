/*
 * Builds an EntityId from the instance ID and name of the entity's GameObject.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public static class EntityIdExtensions
    {
        public static EntityId GetEntityId(this EntityProperties entity) =>
            new EntityId(entity.gameObject.GetInstanceID(), entity.gameObject.name);
    }
}

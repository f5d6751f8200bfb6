/*
 * InputService uses each value as an index into the asset's action maps, so this order must match
 * the asset's order.
 */
namespace Code.Infrastructure.Input
{
    public enum ActionMappings
    {
        Debug,
        OpenMovement,
        BattleMode,
        MusicMinigame,
        UI
    }
}

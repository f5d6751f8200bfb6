/*
 * Kinds of decider used when settling a battle action.
 */
namespace Code.OfficeGame.BattleMode.Actions.Deciders
{
    public enum DeciderType
    {
        AsIs,
        Position,
        Rotation
    }
}

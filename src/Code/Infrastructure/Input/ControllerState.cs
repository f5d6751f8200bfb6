namespace Code.Infrastructure.Input
{
    public enum ControllerState
    {
        Gameplay = (int)ActionMappings.BattleMode
    }
}

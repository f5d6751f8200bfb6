namespace Code.Infrastructure.Input
{
    public enum ActionMaps
    {
        Gameplay = (int)ActionMappings.OpenMovement
    }
}

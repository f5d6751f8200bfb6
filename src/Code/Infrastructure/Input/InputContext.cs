namespace Code.Infrastructure.Input
{
    public enum InputContext
    {
        MusicMinigame = (int)ActionMappings.MusicMinigame
    }
}

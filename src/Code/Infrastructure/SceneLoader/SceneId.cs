/*
 * Scenes the scene loader can load; BattleSceneInstaller registers its container under Battle.
 */
namespace Code.Infrastructure.SceneLoader
{
    public enum SceneId
    {
        Testing,
        FirstTestingSegment,
        SecondTestingSegment,
        Battle,
        MusicMinigame
    }
}

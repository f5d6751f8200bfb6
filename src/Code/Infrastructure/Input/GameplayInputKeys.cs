/*
 * Gameplay input keys, of which there are two: Movement and Look.
 */
namespace Code.Infrastructure.Input
{
    public enum GameplayInputKeys
    {
        Movement,
        Look
    }
}

/*
 * Six kinds of game component, in order from Battle to Look.
 */
namespace Code.Infrastructure.Input
{
    public enum GameComponent
    {
        Battle,
        BattleConfirm,
        Generic,
        Shoot,
        BattleCamera,
        Look
    }
}

/*
 * Attack and defend hits in four directions each, numbered 0 through 7 in the order listed.
 */
namespace Code.Infrastructure.Input
{
    public enum InputActionId
    {
        AttackingHitLeft,
        AttackingHitUp,
        AttackingHitDown,
        AttackingHitRight,
        DefendingHitLeft,
        DefendingHitUp,
        DefendingHitDown,
        DefendingHitRight
    }
}

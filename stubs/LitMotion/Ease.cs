// Stand-in for LitMotion (not LitMotion): the easing curves the game uses, with LitMotion's formulas.
namespace LitMotion;

public enum Ease { Linear, InBounce }

public static class EaseUtility
{
    public static float Evaluate(float t, Ease ease) => ease == Ease.InBounce ? 1f - OutBounce(1f - t) : t;

    private static float OutBounce(float x)
    {
        const float n1 = 7.5625f;
        const float d1 = 2.75f;
        if (x < 1f / d1) return n1 * x * x;
        if (x < 2f / d1) return n1 * (x -= 1.5f / d1) * x + 0.75f;
        if (x < 2.5f / d1) return n1 * (x -= 2.25f / d1) * x + 0.9375f;
        return n1 * (x -= 2.625f / d1) * x + 0.984375f;
    }
}

/*
 * Body parts that battle hit boxes are labelled with.
 */
namespace Code.OfficeGame.BattleMode.HitBoxes
{
    public enum HitBoxPartType
    {
        Head,
        Body,
        LHand,
        RHand,
        LAnkle,
        RAnkle
    }
}

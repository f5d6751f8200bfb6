/*
 * Concrete, empty Soul asset type that Unity's Create menu can instantiate under Configs/Soul.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Souls
{
    [CreateAssetMenu(fileName = "Soul", menuName = "Configs/Soul")]
    public class PlayerSoul : Soul
    {
        
    }
}

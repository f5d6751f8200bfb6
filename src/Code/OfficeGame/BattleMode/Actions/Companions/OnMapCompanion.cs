/*
 * Empty MonoBehaviour tagged as a Tremble prefab entity; it adds no behaviour.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Companions
{
    [PrefabEntity]
    public class OnMapCompanion : MonoBehaviour
    {
    }
}

/*
 * A scene marker that can be shown, hidden and placed at a world position; its prefab is supplied
 * through a config asset.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Player
{
    public class PlayerDecisionMarker : MonoBehaviour
    {
        public void Toggle(bool onOff)
        {
            // Hiding deactivates the whole object, but MoveMarker still repositions it while
            // hidden.
            gameObject.SetActive(onOff);
        }

        public void MoveMarker(Vector3 position)
        {
            transform.position = position;
        }
    }

    [CreateAssetMenu(fileName = "PlayerDecisionMarkerConfig", menuName = "Configs/PlayerDecisionMarker")]
    [Config("Configs/PlayerDecisionMarker", useResources: false)]
    public class PlayerDecisionMarkerConfig : ScriptableObject
    {
        public PlayerDecisionMarker PlayerDecisionMarkerPrefab;
    }
}

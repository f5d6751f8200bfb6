/*
 * Creates decision marker instances from a prefab in the config read once at construction, each
 * starting hidden and kept across scene loads, and destroys them on release; since they survive
 * scene changes, each instance stays until passed to ReleaseMarkerInstance.
 */
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions.Player;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Marker
{
    public class MarkerManager {
    
        PlayerDecisionMarkerConfig _playerDecisionMarkerConfig;

        public MarkerManager(SingleConfig<PlayerDecisionMarkerConfig> config) {
            _playerDecisionMarkerConfig = config.Config;
        }


        public PlayerDecisionMarker GetMarkerInstance() {
            var newMarker = Object.Instantiate(_playerDecisionMarkerConfig.PlayerDecisionMarkerPrefab);
            newMarker.Toggle(false);
            Object.DontDestroyOnLoad(newMarker);

            return newMarker;
        }
        
        public void ReleaseMarkerInstance(PlayerDecisionMarker marker) {
            Object.Destroy(marker.gameObject);
        }
    }
}

/*
 * Shows the player's health as one heart object per point, each instantiated from a prefab under
 * this transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Code.Game.Minigames.MusicGame.UI
{
    public class MusicMinigamePlayerHealth : MonoBehaviour
    {
        [SerializeField] private GameObject heartPrefab;
        
        private List<GameObject> _hearts = new();
        
        /// <summary>
        /// Grows by instantiating hearts until there are count of them, and shrinks by destroying
        /// from the front. With 5 hearts and count 2, i runs 3, 2, 1 and removes indices 2, 1, 0,
        /// leaving the last two. A negative count changes nothing.
        /// </summary>
        public void SetHealth(int count)
        {
            if (_hearts.Count < count)
                while (_hearts.Count < count)
                {
                    _hearts.Add(Instantiate(heartPrefab, transform));
                }
            else if (count >= 0)
            {
                for (var i = _hearts.Count - count; i > 0; i--)
                {
                    Destroy(_hearts[i - 1]);
                    _hearts.RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// Removes the first heart, the same end SetHealth shrinks from, and does nothing when no
        /// hearts remain.
        /// </summary>
        public void DecreaseHealth()
        {
            if (_hearts.Count <= 0)
                return;
            
            Destroy(_hearts[0]);
            _hearts.RemoveAt(0);
        }
    }
}

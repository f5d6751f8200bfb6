/*
 * Exposes the world positions of two serialized transforms that mark a beat line's start and its
 * spot.
 */
using UnityEngine;

namespace Code.Game.Minigames.MusicGame.UI
{
    public class BeatLine : MonoBehaviour
    {
        [SerializeField] private Transform startPosition;
        [SerializeField] private Transform spotPosition;
        
        public Vector3 StartPosition => startPosition.position;
        public Vector3 SpotPosition => spotPosition.position;
    }
}

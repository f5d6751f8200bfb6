/*
 * Holds one TextMeshPro text reference on a scene component.
 */
using TMPro;
using UnityEngine;

namespace Code.Game.Minigames.MusicGame
{
    public class BeatSeems : MonoBehaviour
    {
        public TMP_Text beatText;
    }
}

/*
 * Empty MonoBehaviour; the panel exposes its beat line zone as a RectTransform, not as this
 * component.
 */
using UnityEngine;

namespace Code.Game.Minigames.MusicGame.UI
{
    public class BeatLineZone : MonoBehaviour
    {
    }
}

/*
 * An empty component registered as a Tremble point entity; it has no data or behaviour of its own.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    [PointEntity]
    public class DoNotThaShi : MonoBehaviour
    {
    }
}

using TinyGoose.Tremble;
using UnityEditor;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    [PointEntity]
    public class DoNotThaShi : MonoBehaviour
    {
    }
}

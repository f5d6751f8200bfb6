/*
 * Tremble brush entity of the Invisible type. When imported from a map, it moves its GameObject
 * onto the Environment layer.
 */
using System;
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    [BrushEntity(null, null, BrushType.Invisible)]
    public class InvisibleWall : MonoBehaviour, IOnImportFromMapEntity
    {
        public void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity)
        {
            gameObject.layer = LayerMask.NameToLayer("Environment");
        }
    }
}

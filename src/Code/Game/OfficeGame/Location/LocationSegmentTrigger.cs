/*
 * Trigger brush entity that points back to its LocationSegment. On import, it moves to the
 * LocationTrigger layer, and LocationSegmentPreProcessor fills in its segment.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
	[BrushEntity("LocationSegmentTrigger", null, BrushType.Trigger)]
	public class LocationSegmentTrigger : MonoBehaviour, IOnImportFromMapEntity
	{
		public LocationSegment segment;

		public void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity)
		{
			gameObject.layer = LayerMask.NameToLayer("LocationTrigger");
		}
	}
}

/*
 * Tremble map processor that links trigger brushes to the map's LocationSegment. The worldspawn
 * pass finds the segment among the root's children. Each func_LocationSegmentTrigger brush then
 * receives that segment and is appended to its trigger list. Brush processing uses the segment
 * stored by the worldspawn pass, so that pass must run first.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
	public class LocationSegmentPreProcessor : MapProcessorBase
	{
		private LocationSegment _locationSegment;

		public override void ProcessWorldSpawnProperties(MapBsp mapBsp, BspEntity entity, GameObject rootGameObject)
		{
			_locationSegment = rootGameObject.GetComponentInChildren<LocationSegment>();
		}

		public override void ProcessBrushEntity(MapBsp mapBsp, BspEntity entity, GameObject brush)
		{
			if (entity.GetClassname() != "func_LocationSegmentTrigger")
				return;

			var trigger = brush.GetComponent<LocationSegmentTrigger>();
			trigger.segment = _locationSegment;
			_locationSegment.triggers.Add(trigger);
		}
	}
}

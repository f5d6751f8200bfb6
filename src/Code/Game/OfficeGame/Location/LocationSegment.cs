/*
 * Worldspawn component that records a location ID and collects the segment triggers that
 * LocationSegmentPreProcessor links to it.
 */
using System.Collections.Generic;
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
	public class LocationSegment : Worldspawn
	{
		public LocationIDs locationID;
		public List<LocationSegmentTrigger> triggers = new List<LocationSegmentTrigger>();
	}
}

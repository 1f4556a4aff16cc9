/*
 * Pairs a zone id with its description. MapZoneList.GetMapZoneById returns the first zone with
 * that id, or null when none matches.
 */
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
	public class MapZone : BaseObject
	{
		private int _id;
		private string _description;

		public MapZone(int id, string description)
		{
			_id = id;
			_description = description;
		}

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
	}

	public class MapZoneList : List<MapZone>
	{
		public MapZone GetMapZoneById(int id)
		{
			foreach (MapZone mapZone in this)
			{
				if (mapZone.Id == id)
				{
					return mapZone;
				}
			}

			return null;
		}
	}
}

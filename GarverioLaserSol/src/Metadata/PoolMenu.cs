/*
 * A pool groups the plates offered under one id, with a description and a recurrence count. A
 * PlateMenu ties a menu plate to its pools, and PlateMenuList finds a plate's menu by PlateId.
 */
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
	public class PoolMenu : BaseObject
	{
		private int _id;
		private int _recurrences;
		private string _description;
		private PlatesList _plates;

		public PoolMenu(int id, int recurrences, string description, PlatesList plates)
		{
			_id = id;
			_recurrences = recurrences;
			_description = description;
			_plates = plates;
		}

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public int Recurrences
		{
			get { return _recurrences; }
			set { _recurrences = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public PlatesList Plates
		{
			get { return _plates; }
			set { _plates = value; }
		}
	}

	public class PoolMenuList : List<PoolMenu>
	{

	}

	public class PlateMenu : BaseObject
	{
		private Plate _plate;
		private PoolMenuList _pools;

		public PlateMenu(Plate plate, PoolMenuList pools)
		{
			_plate = plate;
			_pools = pools;
		}

		public Plate Plate
		{
			get { return _plate; }
			set { _plate = value; }
		}

		public PoolMenuList Pools
		{
			get { return _pools; }
			set { _pools = value; }
		}
	}

	public class PlateMenuList : List<PlateMenu>
	{
		/// <summary>
		/// Compares PlateId rather than object identity, so a different Plate instance with the
		/// same id still matches. A null plate returns null without scanning.
		/// </summary>
		public PlateMenu GetPlateMenu(Plate plate)
		{
			if (plate != null)
			{
				for (int i = 0; i < Count; i++)
				{
					if (this[i].Plate.PlateId == plate.PlateId)
					{
						return this[i];
					}
				}
			}

			return null;
		}
	}
}

/*
 * Holds a destination's id, description and type, filled by the constructor and changeable later
 * through public properties, and gathers destinations in an unindexed list.
 */
using Garverio.OLE;
using Garverio.OLE.HotelAutomationWrap;
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
    /// <summary>
    /// Kitchen or print target with its type.
    /// </summary>
    public class Destination : BaseObject
    {
        private int id;
        private string description;
        private GeriDestinationType geriDestinationType;

        /// <summary>
        /// Stores each argument exactly as passed, with no checks, so a null description or
        /// duplicate id is kept.
        /// </summary>
        public Destination(int id, string description, GeriDestinationType geriDestinationType)
        {
            this.id = id;
            this.description = description;
            this.geriDestinationType = geriDestinationType;
        }

        /// <summary>
        /// Setters can change the id later, since nothing here indexes by it.
        /// </summary>
        public int Id { get => id; set => id = value; }
        public string Description { get => description; set => description = value; }
        public GeriDestinationType GeriDestinationType { get => geriDestinationType; set => geriDestinationType = value; }
    }

    /// <summary>
    /// Holds destinations; no lookup by id is provided.
    /// </summary>
    public class DestinationList : List<Destination>
    {

    }
}

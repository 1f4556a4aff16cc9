/*
 * Wraps the destination, map and map-zone objects of the Hotel automation server so callers read
 * ids, descriptions and types without touching COM types. DestinationsObj takes the destination
 * collection from a connected HotelAutomationObj and builds a new DestinationObj on each GetItem
 * call. MapObj, obtained through HotelAutomationObj.GetMapObject, builds a MapZoneObj for every
 * zone. None of these wrappers has a Close method: each releases its COM reference only in its
 * finalizer, so the underlying object stays referenced until the garbage collector runs it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Garverio.OLE.HotelAutomationWrap
{
    public class DestinationObj : BaseOLEObject
    {
        Hotel.Destinazione _haDestination;

        public DestinationObj(Hotel.Destinazione haDestination)
        {
            this._haDestination = haDestination;
        }

        public int GetId()
        {
            return this._haDestination.Id;
        }

        public string GetDescription()
        {
            return this._haDestination.descrizione;
        }

        public GeriDestinationType GetDestinationType()
        {
            // The cast goes by number, so the server's Tipo values must match GeriDestinationType,
            // including the jump to 10 at tdStampantePrimaNota.
            return (GeriDestinationType)this._haDestination.Tipo;
        }

        ~DestinationObj()
        {
            if (this._haDestination != null && Marshal.IsComObject(this._haDestination))
                Marshal.ReleaseComObject(this._haDestination);

            this._haDestination = null;
        }
    }

    public class MapZoneObj : BaseOLEObject
    {
        Hotel.Zona _haZona;

        public MapZoneObj(Hotel.Zona haZona)
        {
            this._haZona = haZona;
        }

        public int GetId()
        {
            return this._haZona.Id;
        }

        public string GetDescription()
        {
            return this._haZona.descrizione;
        }

        ~MapZoneObj()
        {
            if (this._haZona != null && Marshal.IsComObject(this._haZona))
                Marshal.ReleaseComObject(this._haZona);

            this._haZona = null;
        }
    }

    public class MapObj : BaseOLEObject
    {
        Hotel.Mappa _haMappa;

        public MapObj(Hotel.Mappa haMappa)
        {
            this._haMappa = haMappa;
        }

        public List<MapZoneObj> GetMapZoneList()
        {
            // CountZone is read once and zones are taken by index from 0 to CountZone - 1, so a
            // map with no zones gives an empty list.
            int count = this._haMappa.CountZone;
            List<MapZoneObj> list = new List<MapZoneObj>();

            for (int i = 0; i < count; i++)
            {
                list.Add(new MapZoneObj(this._haMappa[i]));
            }

            return list;
        }

        ~MapObj()
        {
            if (this._haMappa != null && Marshal.IsComObject(this._haMappa))
                Marshal.ReleaseComObject(this._haMappa);

            this._haMappa = null;
        }
    }

    public class DestinationsObj : BaseOLEObject
    {
        Hotel.Destinazioni _haDestinations;

        public DestinationsObj(HotelAutomationObj hotelAutomationObj)
        {
            // Needs a connected HotelAutomationObj: before ConnectToServer the instance is null
            // and this line throws NullReferenceException.
            this._haDestinations = hotelAutomationObj.HotelAutomationInstance.Destinazioni;
        }

        public int GetCount()
        {
            return this._haDestinations.Count;
        }

        public DestinationObj GetItem(int index)
        {
            return new DestinationObj(this._haDestinations[index]);
        }

        ~DestinationsObj()
        {
            if (this._haDestinations != null && Marshal.IsComObject(this._haDestinations))
                Marshal.ReleaseComObject(this._haDestinations);

            this._haDestinations = null;
        }
    }
}

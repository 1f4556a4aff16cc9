/*
 * Pairs a Plate with an image id and a System.Drawing.Rectangle. FavouritesList is an ordinary
 * list of these with no added behaviour.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Garverio.LaserSol.Metadata
{
    public class Favourite : BaseObject
    {
        private Plate _plate;
        private int _imageId;
        private Rectangle _rectangle;

        /// <summary>
        /// Rectangle is a struct, so the stored copy is not affected by later changes to the
        /// caller's variable.
        /// </summary>
        public Favourite(Plate plate, int imageId, Rectangle rectangle)
        {
            _plate = plate;
            _imageId = imageId;
            _rectangle = rectangle;
        }

        public Plate Plate
        {
            get { return _plate; }
            set { _plate = value; }
        }

        public int ImageId
        {
            get { return _imageId; }
            set { _imageId = value; }
        }

        public Rectangle Rectangle
        {
            get { return _rectangle; }
            set { _rectangle = value; }
        }
    }

    public class FavouritesList : List<Favourite>
    {

    }
}

/*
 * Empty base class from which Table, User and PlateNode derive.
 */
namespace Garverio.LaserSol.Metadata
{
    public class BaseObject
    {
        public BaseObject()
        {
        }
    }
}

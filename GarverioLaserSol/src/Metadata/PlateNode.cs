/*
 * Base for nodes of a plate tree, holding a node id and its parent's id in protected fields for
 * subclasses.
 */
namespace Garverio.LaserSol.Metadata
{
    public class PlateNode : BaseObject
    {
        protected int _nodeId;
        protected int _fatherId;

        #region Constructor
        public PlateNode(int nodeId, int fatherId)
        {
            _nodeId = nodeId;
            _fatherId = fatherId;
        }
        #endregion
    }
}

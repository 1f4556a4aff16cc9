/*
 * Represents a category as a node in a plate tree. The base PlateNode keeps the node and parent
 * ids, exposed here as NodeId and FatherId, and the class adds a category id and a description.
 * CategoryList looks categories up by CategoryId, not by NodeId, so the two ids are separate keys.
 */
namespace Garverio.LaserSol.Metadata
{
    public class Category : PlateNode
    {
        private int _categoryId;
        private string _description;

        #region Constructor
        public Category(int nodeId, int father, int categoryId, string description)
            : base(nodeId, father)
        {
            _categoryId = categoryId;
            _description = description;
        }
        #endregion

        #region Properties
        public int NodeId
        {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        public int FatherId
        {
            get { return _fatherId; }
            set { _fatherId = value; }
        }

        public int CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        #endregion
    }
}

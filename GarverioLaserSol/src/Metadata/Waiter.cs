/*
 * Extends User with operator settings: a left-handed flag, rights and allowed documents held as
 * flag values, and a default destination. CheckRight and CheckDoc mask the stored flags and return
 * true only when every requested bit is set. For example, with rights holding bits 1 and 4,
 * checking 1 is true and checking 1|2 is false; checking 0 is always true. AllowedDocs is private,
 * so outside code reads those flags only through CheckDoc.
 */
namespace Garverio.LaserSol.Metadata
{
    public class Waiter : User
    {
        private bool _leftHanded;
        private OperatorRights _operatorRights;
        private OperatorAllowedDocs _allowedDocs;
        private int _defaultDest;


        #region Constructor
        public Waiter(int id, string name, string password, bool leftHanded, OperatorRights operatorRight, OperatorAllowedDocs allowedDocs,
                      int defaultDest)
            : base(id, name, password)
        {
            _leftHanded = leftHanded;
            _operatorRights = operatorRight;
            _allowedDocs = allowedDocs;
            _defaultDest = defaultDest;
        }
        #endregion

        #region Properties
        public bool LeftHanded
        {
            get { return _leftHanded; }
            set { _leftHanded = value; }
        }

        public OperatorRights Rights
        {
            get { return _operatorRights; }
            set { _operatorRights = value; }
        }

        public bool CheckRight(OperatorRights opRights)
        {
            return (_operatorRights & opRights) == opRights;
        }

        private OperatorAllowedDocs AllowedDocs
        {
            get { return _allowedDocs; }
            set { _allowedDocs = value; }
        }

        public bool CheckDoc(OperatorAllowedDocs aDocs)
        {
            return (_allowedDocs & aDocs) == aDocs;
        }

        public int DefaultDest
        {
            get { return _defaultDest; }
            set { _defaultDest = value; }
        }
        #endregion
    }
}

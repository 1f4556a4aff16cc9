/*
 * Base user record with id, name and password, each settable after construction. Waiter extends
 * it, and in OLETest the name comes from ANAGRAF through SetMaxLength with 12 while the password
 * is an empty string.
 */
namespace Garverio.LaserSol.Metadata
{
    public class User : BaseObject
    {
        private int _id;
        private string _name;
        private string _password;

        #region Constructor
        public User(int id, string name, string password)
        {
            _id = id;
            _name = name;
            _password = password;
        }
        #endregion

        #region Properties
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion
    }
}

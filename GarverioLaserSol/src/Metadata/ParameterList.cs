/*
 * Dictionary from parameter name to a loosely typed value, with typed getters. Each getter returns
 * a default (false, an empty string or 0) both when the name is missing and when the stored value
 * has another type or is null. For example, a stored 5L read with GetAsInteger gives 0, since only
 * a boxed int passes the is check. Keys match by the dictionary's default string comparer.
 */
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
    public class ParameterList : Dictionary<string, object>
    {
        #region Methods
        private bool ParamExists(string paramName)
        {
            return ContainsKey(paramName);
        }

        public bool GetAsBool(string paramName)
        {
            if (!ParamExists(paramName))
            {
                return false;
            }
            object tmpValue = this[paramName];
            if (!(tmpValue is bool))
            {
                return false;
            }
            return (bool)tmpValue;
        }

        public string GetAsString(string paramName)
        {
            if (!ParamExists(paramName))
            {
                return "";
            }
            object tmpValue = this[paramName];
            if (!(tmpValue is string))
            {
                return "";
            }
            return (string)tmpValue;
        }

        public int GetAsInteger(string paramName)
        {
            if (!ParamExists(paramName))
            {
                return 0;
            }
            object tmpValue = this[paramName];
            if (!(tmpValue is int))
            {
                return 0;
            }
            return (int)tmpValue;
        }
        #endregion
    }
}

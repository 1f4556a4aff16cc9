/*
 * Plain list of Table objects with no members of its own.
 */
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
    public class TablesList : List<Table>
    {
    }
}

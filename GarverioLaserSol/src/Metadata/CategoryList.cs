/*
 * List of categories with a linear search by CategoryId that returns the first match, or null when
 * none matches.
 */
using System.Collections.Generic;

namespace Garverio.LaserSol.Metadata
{
    public class CategoryList : List<Category>
    {
        public Category GetCategoryById(int id)
        {
            foreach (Category c in this)
            {
                if (c.CategoryId == id)
                {
                    return c;
                }
            }

            return null;
        }
    }
}

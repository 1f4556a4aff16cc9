namespace Garverio.LaserSol.DataManager
{
    /// <summary>Cells of the split-bill list records (lstOrders, SPLIT_ORDER_CHILDREN).</summary>
    public enum ORDERSSPLIT
    {
        COLUMN_REMAINING = 0,
        COLUMN_DESCRIPTION = 1,
        COLUMN_TOPAY = 2
    }

    /// <summary>Cells of the MENU_PLATES records: the course, then the plate chosen.</summary>
    public enum MENUITEMSCOLUMNS
    {
        PLATECODE = 1
    }
}

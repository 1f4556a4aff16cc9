/*
 * Deep-copies orders and their nested linked orders, and builds a separate order for the added
 * quantity when an amount increase has to be split off. CloneOrder recurses through LinkedOrders.
 * CreateAmountIncreaseClone uses it, then clears the ids at every level and sets every level's
 * amount to the difference. IsAmountIncreaseCloneRequired tells callers when that path applies.
 */
using Garverio.LaserSol.Metadata;

namespace Garverio.LaserSol
{
    internal static class OrderCloning
    {
        internal static OrdersList CloneOrders(OrdersList orders)
        {
            OrdersList clonedOrders = new OrdersList();

            for (int i = 0; i < orders.Count; i++)
            {
                clonedOrders.Add(CloneOrder(orders[i]));
            }

            return clonedOrders;
        }

        internal static Order CloneOrder(Order order)
        {
            // The constructor copies the scalar fields, and linked orders are cloned below, so
            // each nested level becomes a new Order rather than a shared reference.
            Order clonedOrder = new Order(order.Plate, order.Description, order.Amount, order.Modifier, order.IdMovTav,
                order.Sequence, order.IdMovMenu, order.IdPoolMenu, order.ImgData, order.IdMainPMix, order.IdMainMovTav, order.Price, order.BillRef, order.NoPrint);

            for (int i = 0; i < order.LinkedOrders.Count; i++)
            {
                Order clonedLinkedOrder = CloneOrder(order.LinkedOrders[i]);
                clonedOrder.AddLinkedOrder(clonedLinkedOrder);
            }

            return clonedOrder;
        }

        internal static bool IsAmountIncreaseCloneRequired(Order selectedOrder, double requestedAmount, bool hasLinkedOrderItems)
        {
            if (selectedOrder == null)
            {
                return false;
            }

            // An equal or smaller requested amount never needs a clone.
            if (requestedAmount <= selectedOrder.Amount)
            {
                return false;
            }

            if (!hasLinkedOrderItems)
            {
                return false;
            }

            // A split is needed only for a menu plate, or for an order whose IdMovTav is positive.
            return (selectedOrder.Plate != null && selectedOrder.Plate.IsMenu) || selectedOrder.IdMovTav > 0;
        }

        internal static Order CreateAmountIncreaseClone(Order originalOrder, double requestedAmount)
        {
            if (originalOrder == null)
            {
                return null;
            }

            // Example: with an original amount of 2, a request of 5 gives 3 for the clone. A
            // request of 2 gives 0, so null is returned.
            double addedAmount = requestedAmount - originalOrder.Amount;

            if (addedAmount <= 0)
            {
                return null;
            }

            Order clonedOrder = CloneOrder(originalOrder);
            // Zeroes the four ids on the clone and on all its linked orders, so the clone carries
            // none of the original's ids.
            ResetPersistedOrderIds(clonedOrder);
            clonedOrder.Amount = addedAmount;
            SetLinkedOrdersAmount(clonedOrder.LinkedOrders, addedAmount);

            return clonedOrder;
        }

        private static void ResetPersistedOrderIds(Order order)
        {
            order.IdMovTav = 0;
            order.IdMovMenu = 0;
            order.IdMainMovTav = 0;
            order.IdMainPMix = 0;

            for (int i = 0; i < order.LinkedOrders.Count; i++)
            {
                ResetPersistedOrderIds(order.LinkedOrders[i]);
            }
        }

        private static void SetLinkedOrdersAmount(OrdersList orders, double amount)
        {
            for (int i = 0; i < orders.Count; i++)
            {
                // Each nested level gets the same added amount as the top clone, not one scaled
                // from its own previous amount.
                orders[i].Amount = amount;
                SetLinkedOrdersAmount(orders[i].LinkedOrders, amount);
            }
        }
    }
}

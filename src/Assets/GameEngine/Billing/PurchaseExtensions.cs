/*
 * Reads the order id of a billing-plugin purchase through an extension method.
 */
using Prime31;

namespace Assets.GameEngine.Billing
{
    internal static class PurchaseExtensions
    {
        public static string OrderId(this GooglePurchase purchase)
        {
            return purchase.orderId;
        }
    }
}

/*
 * Runs card sales and settlements on the terminal at the shared static devport, records each
 * answer through Api, and wraps it in a MyResult. A sale that needs a settlement is recorded
 * first, then the batch is settled and the sale is retried once.
 */
using ECRT1000;

namespace Calneria.Local
{
    public class TDB
    {
        public static string devport;
        public static string refNo;
        public static int timeout = 60;

        public static MyResult Sale(double amount, string memberSaleId, bool isRecurse)
        {
            IPPOSPurchase purchase = IPPOSPurchase.fromDictionary(new ECR(devport).Sale(amount, refNo, timeout));
            purchase.memberSaleId = memberSaleId;
            Api.TdbPurchaseCreate(purchase, Api.token);

            if (purchase.isSettlementRequired && isRecurse)
            {
                Settlement();
                // Passing false stops the retry from settling and recursing again.
                return Sale(amount, memberSaleId, false);
            }
            return new MyResult(purchase.success, purchase.getMessage(), purchase);
        }

        public static MyResult Settlement()
        {
            IPPOSPurchase purchase = IPPOSPurchase.fromDictionary(new ECR(devport).Settlement());
            Api.IPPOSPurchaseCreate(purchase);
            return new MyResult(purchase.success, purchase.getMessage(), purchase);
        }
    }
}

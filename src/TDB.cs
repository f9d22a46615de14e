using System.Collections.Generic;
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
            IPPOSPurchase purchase = Read(new ECR(devport).Sale(amount, refNo, timeout));
            purchase.memberSaleId = memberSaleId;
            Api.TdbPurchaseCreate(purchase, Api.token);

            if (purchase.isSettlementRequired && isRecurse)
            {
                Settlement();
                return Sale(amount, memberSaleId, false);
            }
            return new MyResult(purchase.success, purchase.getMessage(), purchase);
        }

        public static MyResult Settlement()
        {
            IPPOSPurchase purchase = Read(new ECR(devport).Settlement());
            Api.IPPOSPurchaseCreate(purchase);
            return new MyResult(purchase.success, purchase.getMessage(), purchase);
        }

        // The terminal's answer as an IPPOSPurchase whose getters (success, isSettlementRequired) can always be read.
        static IPPOSPurchase Read(Dictionary<ECRField, object> answer)
        {
            IPPOSPurchase purchase = IPPOSPurchase.toDictionary(answer);
            purchase.respCode = purchase.respCode ?? "";
            return purchase;
        }
    }
}

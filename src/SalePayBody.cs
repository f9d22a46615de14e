/*
 * JSON body that MemberSalePay posts for a member sale payment.
 */
namespace Calneria.Local
{
    public class SalePayBody
    {
        public string memberSaleId;
        public string branchId;
        public double price;
        public int paymentType;
    }
}

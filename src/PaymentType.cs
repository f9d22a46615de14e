/*
 * Two credit-card payment kinds; their values follow declaration order from zero.
 */
namespace Calneria.Local
{
    public enum PaymentType
    {
        CreditCardManual,
        CreditCardMag
    }
}

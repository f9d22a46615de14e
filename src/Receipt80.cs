/*
 * Builds a printable receipt from a Sale by adding one text label per line to a header, a detail
 * and a footer band. The header carries the shop, sale and cashier lines, and a customer line when
 * one is set. The detail band gets one line per item across every SalePosAPI. The footer gets the
 * totals, then the card lines when a bank transaction exists, then each POS's bill, lottery and QR
 * lines.
 */
using DevExpress.XtraReports.UI;

namespace Calneria.Local
{
    public class Receipt80 : XtraReport
    {
        public Receipt80(Sale sale)
        {
            var header = new ReportHeaderBand();
            var detail = new DetailBand();
            var footer = new ReportFooterBand();
            Bands.Add(header);
            Bands.Add(detail);
            Bands.Add(footer);

            Add(header, sale.Name);
            Add(header, sale.Address);
            Add(header, sale.BillCustomerType);
            Add(header, "Дугаар: " + sale.Number);
            Add(header, "Огноо: " + sale.Date.ToString("yyyy-MM-dd HH:mm:ss"));
            Add(header, "Кассчин: " + sale.CashierName);
            Add(header, "Ширээ: " + sale.TableNumber);
            // CustomerName is only concatenated, so a null name leaves just the code.
            if (!string.IsNullOrEmpty(sale.CustomerCode))
                Add(header, "Худалдан авагч: " + sale.CustomerCode + " " + sale.CustomerName);

            // For example, Qty 2 and Price 500 give "Tea  2 x 500.00 = 1,000.00"; 0.## drops
            // trailing zeros, so 1.5 prints as 1.5. N2 uses the current culture's separators.
            foreach (var pos in sale.SalePosAPIs)
                foreach (var item in pos.SalePosAPIItems)
                    Add(detail, string.Format("{0}  {1:0.##} x {2:N2} = {3:N2}", item.ItemName, item.Qty, item.Price, item.Qty * item.Price));

            Add(footer, string.Format("Нийт дүн: {0:N2}", sale.TotalPrice));
            // The single discount figure is the sum of the plain discount and the card discount.
            Add(footer, string.Format("Хөнгөлөлт: {0:N2}", sale.TotalDiscount + sale.TotalDiscountCard));
            Add(footer, string.Format("НӨАТ: {0:N2}", sale.TotalTax));
            Add(footer, string.Format("НХАТ: {0:N2}", sale.TotalCityTax));
            Add(footer, string.Format("Төлөх дүн: {0:N2}", sale.TotalNetPrice));
            Add(footer, string.Format("Төлсөн: {0:N2} (бэлэн {1:N2}, бэлэн бус {2:N2})", sale.TotalPaidAmount, sale.TotalCashAmount, sale.TotalNonCashAmount));
            Add(footer, string.Format("Хариулт: {0:N2}", sale.TotalChange));

            var bank = sale.BankTransaction;
            // The card lines are omitted entirely when there is no bank transaction.
            if (bank != null)
            {
                Add(footer, string.Format("Карт: {0}  {1}  {2:N2}", bank.Pan, bank.Entry_mode, bank.Amount));
                Add(footer, string.Format("Терминал: {0}  RRN: {1}  Зөвшөөрөл: {2}  Trace: {3}", bank.Terminal_id, bank.Rrn, bank.Auth_code, bank.Trace_no));
            }

            // This is a second pass over the same POS entries, so these lines always follow all of
            // the totals.
            foreach (var pos in sale.SalePosAPIs)
            {
                Add(footer, "ДДТД: " + pos.BillNumber);
                if (sale.IsHasLottery)
                    Add(footer, "Сугалаа: " + pos.LotteryNumber);
                Add(footer, "QR: " + pos.QRData);
            }
        }

        /// <summary>
        /// The labels get no position and are kept in call order.
        /// </summary>
        static void Add(Band band, string text)
        {
            band.Controls.Add(new XRLabel { Text = text });
        }
    }
}

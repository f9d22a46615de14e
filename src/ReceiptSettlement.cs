/*
 * Makes a report with one label per line of text, trimming a trailing carriage return; null gives
 * one empty label.
 */
using DevExpress.XtraReports.UI;

namespace Calneria.Local
{
    public class ReceiptSettlement : XtraReport
    {
        public ReceiptSettlement(string data)
        {
            var detail = new DetailBand();
            Bands.Add(detail);
            foreach (var line in (data ?? "").Split('\n'))
                detail.Controls.Add(new XRLabel { Text = line.TrimEnd('\r') });
        }
    }
}

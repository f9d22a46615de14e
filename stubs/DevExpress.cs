// Stand-in for DevExpress reporting (report classes, renderer and printer). Not the vendor's code: only the
// members that Listener, Receipt80 and ReceiptSettlement use. ReportPrintTool.Print appends the report's
// text, a line per label, to a file named after the printer (PrinterName + ".txt") in the working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrinting
{
    public class PrinterSettings
    {
        public string PrinterName { get; set; }
    }
}

namespace DevExpress.XtraReports
{
    public interface IReport
    {
        IEnumerable<string> Lines();
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XRLabel
    {
        public string Text { get; set; }
    }

    public class Band
    {
        public List<XRLabel> Controls { get; } = new List<XRLabel>();
    }

    public class ReportHeaderBand : Band { }
    public class DetailBand : Band { }
    public class ReportFooterBand : Band { }

    public class XtraReport : IReport
    {
        public List<Band> Bands { get; } = new List<Band>();

        public IEnumerable<string> Lines()
        {
            return Bands.SelectMany(b => b.Controls).Select(l => l.Text);
        }
    }

    public class ReportPrintTool : IDisposable
    {
        readonly IReport report;

        public ReportPrintTool(IReport report, bool showPreview)
        {
            this.report = report;
        }

        public PrinterSettings PrinterSettings { get; } = new PrinterSettings();

        public void Print()
        {
            File.AppendAllLines(PrinterSettings.PrinterName + ".txt", report.Lines(), new UTF8Encoding(false));
        }

        public void Dispose() { }
    }
}

/*
 * Checks printing and the update commands through the running program. Printer output is read back
 * from POS80.txt in the program's folder; the update commands are checked through the batch files
 * they write and through the commands logged to cmd.log. Because the program is shared, the print
 * file accumulates across tests, and the empty-body test compares the file before and after.
 */
using System.IO;
using Xunit;
using static Calneria.Local.Tests.ProgramFixture;

namespace Calneria.Local.Tests
{
    [Collection("program")]
    public class PrintAndUpdateTests
    {
        readonly ProgramFixture program;

        public PrintAndUpdateTests(ProgramFixture program)
        {
            this.program = program;
        }

        string Printed()
        {
            // A missing file reads as empty, so these checks work before anything has been
            // printed.
            var file = Path.Combine(program.Folder, "POS80.txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void PrintWritesTheReceiptToThePrinter()
        {
            // The expected lines follow Receipt80's formats: Qty 2 at Price 500 gives "2 x 500.00
            // = 1,000.00".
            Send(@"{""Name"":""Demo Shop"",""Number"":""100524"",""TotalPrice"":3000,""TotalNetPrice"":3000,
                ""SalePosAPIs"":[{""BillNumber"":""B-77"",""LotteryNumber"":""ZX 1"",""SalePosAPIItems"":[
                {""ItemName"":""Tea"",""Qty"":2,""Price"":500},{""ItemName"":""Cake"",""Qty"":1,""Price"":2000}]}]}", "print: 1");
            var printed = Printed();
            Assert.Contains("Дугаар: 100524", printed);
            Assert.Contains("Tea  2 x 500.00 = 1,000.00", printed);
            Assert.Contains("Cake  1 x 2,000.00 = 2,000.00", printed);
            Assert.Contains("Нийт дүн: 3,000.00", printed);
            Assert.Contains("ДДТД: B-77", printed);
            Assert.Contains("Сугалаа: ZX 1", printed);
        }

        [Fact]
        public void PrintWithAnEmptyBodyPrintsNothing()
        {
            var before = Printed();
            Send("", "print: 1");
            Assert.Equal(before, Printed());
        }

        [Fact]
        public void CreateBatchesWritesBothBatchFiles()
        {
            Send("", "createBatches: 1");
            // On Linux, where this runs under bash, a backslash is not a separator, so these names
            // are files beginning with a backslash inside the folder.
            var updateLocal = File.ReadAllText(Path.Combine(program.Folder, "\\updateLocal.bat"));
            Assert.Contains("start Calneria.Local.exe", updateLocal);
            Assert.Contains("Expand-Archive '\\updateLocal.zip' '\\local'", updateLocal);
            Assert.Contains("start brirodex.exe", File.ReadAllText(Path.Combine(program.Folder, "\\updateApp.bat")));
        }

        [Fact]
        public void UpdateLocalAndUpdateAppHandTheirBatchToTheShell()
        {
            Send("", "updateLocal: 1");
            Send("", "updateApp: 1");
            var log = Path.Combine(program.Folder, "cmd.log");
            // Polls for up to 50 × 100 ms = 5 s, because the log may be written only after both
            // answers have returned.
            for (int i = 0; i < 50 && !(File.Exists(log) && File.ReadAllText(log).Contains("updateApp.bat")); i++)
                System.Threading.Thread.Sleep(100);
            var commands = File.ReadAllText(log);
            Assert.Contains("start updateLocal.bat", commands);
            Assert.Contains("start updateApp.bat", commands);
        }
    }
}

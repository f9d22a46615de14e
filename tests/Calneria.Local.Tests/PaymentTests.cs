/*
 * Runs card purchases and settlements end to end against the running program. Each request is a
 * POST whose headers name the command. Purchase adds the branch and payment type, then logs in
 * with either a fresh backend token or the given username and password headers. A successful
 * payment is checked twice: in the answer, and in the member sale fetched from the backend, whose
 * orderStatus must be 3. Every class in the "program" collection shares one program, so terminal
 * batches and the kiosk key carry over between tests.
 */
using System.Collections.Generic;
using ECRT1000;
using Xunit;
using static Calneria.Local.Tests.ProgramFixture;

namespace Calneria.Local.Tests
{
    [Collection("program")]
    public class PaymentTests
    {
        /// <summary>
        /// These are member sale ids on the backend. Tests that check a sale's state each use their
        /// own id, and OtherSale serves wherever the sale itself is not checked.
        /// </summary>
        const string KhaanSale = "5f1c2a9e-0001-4b7e-9c1d-000000000001";
        const string OtherSale = "5f1c2a9e-0001-4b7e-9c1d-000000000002";
        const string TdbSale = "5f1c2a9e-0001-4b7e-9c1d-000000000003";
        const string LoginSale = "5f1c2a9e-0001-4b7e-9c1d-000000000004";

        static Newtonsoft.Json.Linq.JObject Purchase(string[] command, string[] login)
        {
            var headers = new List<string>(command) { "branchId: 1", "paymentType: 2" };
            // An empty login array means a token login; any login headers that are given replace
            // the token.
            headers.AddRange(login.Length > 0 ? login : new[] { "memberToken: " + Token() });
            return Send("", headers.ToArray());
        }

        static Newtonsoft.Json.Linq.JObject Khaan(string amount, string memberSaleId, params string[] login)
        {
            // Resets the key first, so the purchase runs under the known kiosk key whatever an
            // earlier test left.
            Send("", "setKey: " + KnownKey);
            return Purchase(new[] { "purchaseKhaan: 1", "amount: " + amount, "memberSaleId: " + memberSaleId, "saleNo: S-1" }, login);
        }

        static Newtonsoft.Json.Linq.JObject Tdb(string amount, string memberSaleId, params string[] login)
        {
            return Purchase(new[] { "purchaseTDB: 1", "amount: " + amount, "memberSaleId: " + memberSaleId, "refNo: R-1" }, login);
        }

        [Fact]
        public void PurchaseKhaanApprovedPaysTheMemberSale()
        {
            var answer = Khaan("15000", KhaanSale);
            Assert.True((bool)answer["status"]);
            Assert.Equal("Амжилттай", (string)answer["message"]);
            var sale = MemberSale(KhaanSale)["data"];
            Assert.Equal(3, (int)sale["orderStatus"]);
            Assert.Equal(15000, (double)sale["paidPrice"]);
        }

        [Fact]
        public void PurchaseTdbApprovedAnswersTheTerminalAndPaysTheMemberSale()
        {
            var answer = Tdb("12000", TdbSale);
            Assert.True((bool)answer["status"]);
            Assert.Equal("Transaction approved.", (string)answer["message"]);
            Assert.Equal("00", (string)answer["data"]["respCode"]);
            Assert.Equal("R-1", (string)answer["data"]["rrn"]);
            Assert.Equal(3, (int)MemberSale(TdbSale)["data"]["orderStatus"]);
        }

        [Fact]
        public void SettlementAnswersTheBatchCountAndTotal()
        {
            // The first settlement clears any batch left by earlier tests, so the count and total
            // cover only the next two sales: 2 sales and 100 + 250 = 350. The third call then
            // finds the batch empty.
            Send("", "settlement: 1", "devport: COM9");
            Tdb("100", OtherSale);
            Tdb("250", OtherSale);
            var answer = Send("", "settlement: 1", "devport: COM9");
            Assert.True((bool)answer["status"]);
            Assert.Equal("2", (string)answer["data"]["count"]);
            Assert.Equal(350, (double)answer["data"]["amountDouble"]);
            Assert.Equal("No Record in Batch", (string)Send("", "settlement: 1", "devport: COM9")["message"]);
        }

        [Fact]
        public void PurchaseKhaanErrorsAnswerTheirMessage()
        {
            // An amount of 0 is refused with the amount message, an empty memberSaleId with the
            // empty-sale-number message, and a wrong password gives the backend's 400 status.
            var declined = Khaan("0", OtherSale);
            Assert.False((bool)declined["status"]);
            Assert.Equal("Гүйлгээний дүн буруу байна.", (string)declined["message"]);

            var noSale = Khaan("100", "");
            Assert.False((bool)noSale["status"]);
            Assert.StartsWith("Борлуулалтын дугаар хоосон", (string)noSale["message"]);

            var wrongLogin = Khaan("100", OtherSale, "username: kiosk", "password: wrong");
            Assert.False((bool)wrongLogin["status"]);
            Assert.StartsWith("400", (string)wrongLogin["message"]);
        }

        [Fact]
        public void PurchaseKhaanWithTheTerminalOnAnotherPortAnswersThePingError()
        {
            // The known key is restored before any assertion, so a failing check does not leave
            // the later tests on KIOSK-0002.
            Send("", "setKey: KIOSK-0002");
            var answer = Purchase(new[] { "purchaseKhaan: 1", "amount: 100", "memberSaleId: " + OtherSale, "saleNo: S-1" }, new string[0]);
            Send("", "setKey: " + KnownKey);
            Assert.False((bool)answer["status"]);
            Assert.Contains("COM5", (string)answer["message"]);
        }

        [Fact]
        public void PurchaseTdbLogsInWithUsernameAndPasswordAndAnswersAWrongLogin()
        {
            var answer = Tdb("4000", LoginSale, "username: kiosk", "password: kiosk123");
            Assert.True((bool)answer["status"]);
            Assert.Equal(3, (int)MemberSale(LoginSale)["data"]["orderStatus"]);

            var wrongLogin = Tdb("4000", OtherSale, "username: kiosk", "password: wrong");
            Assert.False((bool)wrongLogin["status"]);
            Assert.StartsWith("400", (string)wrongLogin["message"]);
        }

        [Fact]
        public void PurchaseTdbSettlesAndRetriesWhenTheBatchIsFull()
        {
            // This loop makes BatchSize + 1 = 11 sales. Whatever count k of up to 10 sales earlier
            // tests left, the batch fills after 10 − k of them, so at least one sale reaches a
            // full batch and can only pass through the settle-and-retry path.
            for (int i = 0; i <= ECR.BatchSize; i++)
                Assert.True((bool)Tdb("100", OtherSale)["status"]);
        }

        [Fact]
        public void SettlementOnAnEmptyDevportAnswersConnectionFailed()
        {
            // Send trims the header value to empty, so the program sees an empty port.
            var answer = Send("", "settlement: 1", "devport: ");
            Assert.False((bool)answer["status"]);
            Assert.Equal("NC", (string)answer["data"]["respCode"]);
            Assert.Equal("Connection failed.", (string)answer["message"]);
        }

        [Fact]
        public void FromDictionaryReadsTheTerminalsFields()
        {
            // Calls fromDictionary directly. Here CB maps to code 9999 and to settlement being
            // required, an Amount of "12.5" becomes amount "1250" while reqAmount keeps the text,
            // and the date and time are joined with a space. An unreadable amount with no response
            // code still gives 9999, with neither success nor settlement required.
            var purchase = IPPOSPurchase.fromDictionary(new Dictionary<ECRField, object>
            {
                { ECRField.ResponseCode, "CB" }, { ECRField.Amount, "12.5" },
                { ECRField.TransactionDate, "20261213" }, { ECRField.TransactionTime, "101500" }
            });
            Assert.Equal(9999, purchase.code);
            Assert.True(purchase.isSettlementRequired);
            Assert.Equal("1250", purchase.amount);
            Assert.Equal("12.5", purchase.reqAmount);
            Assert.Equal("20261213 101500", purchase.dateTime);
            var unreadable = IPPOSPurchase.fromDictionary(new Dictionary<ECRField, object> { { ECRField.Amount, "x" } });
            Assert.Equal(9999, unreadable.code);
            Assert.False(unreadable.success || unreadable.isSettlementRequired);
        }
    }
}

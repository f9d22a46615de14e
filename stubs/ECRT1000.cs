// Stand-in for ECRT1000, the TDB ECR T1000 card terminal's library, and for the terminal itself.
// Not the vendor's code: only what TDB and IPPOSPurchase use. A terminal on an empty port answers NC,
// an amount of 0 or less answers 13, a full batch answers CB; otherwise the sale is approved (00).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ECRT1000
{
    public enum ECRField
    {
        ResponseCode, PAN, CardholderName, TraceNo, TransactionDate, TransactionTime, Amount, CurrencyCode,
        ApprovalCode, TerminalID, MerchantID, RRN, ExpirationDate, BatchNo, CardType, TransactionCount
    }

    public class ECR
    {
        public const int BatchSize = 10;
        static readonly Dictionary<string, List<double>> batches = new Dictionary<string, List<double>>();
        static int trace = 0, batchNo = 1;
        readonly string port;

        public ECR(string port)
        {
            this.port = port;
        }

        public Dictionary<ECRField, object> Sale(double amount, string refNo, int timeout)
        {
            lock (batches)
            {
                if (string.IsNullOrEmpty(port)) return Answer("NC");
                if (amount <= 0) return Answer("13");
                var batch = Batch();
                if (batch.Count >= BatchSize) return Answer("CB");
                batch.Add(amount);
                var answer = Answer("00");
                answer[ECRField.Amount] = amount.ToString("0.00");
                answer[ECRField.TraceNo] = (++trace).ToString("000000");
                answer[ECRField.PAN] = "4000********" + (1000 + trace % 9000);
                answer[ECRField.CardholderName] = "CARD HOLDER";
                answer[ECRField.ApprovalCode] = (100000 + trace).ToString();
                answer[ECRField.RRN] = string.IsNullOrEmpty(refNo) ? DateTime.Now.ToString("yyMMddHHmmss") : refNo;
                answer[ECRField.CurrencyCode] = "496";
                answer[ECRField.CardType] = "VISA";
                answer[ECRField.ExpirationDate] = "2912";
                return answer;
            }
        }

        public Dictionary<ECRField, object> Settlement()
        {
            lock (batches)
            {
                if (string.IsNullOrEmpty(port)) return Answer("NC");
                var batch = Batch();
                if (batch.Count == 0) return Answer("NT");
                var answer = Answer("00");
                answer[ECRField.TransactionCount] = batch.Count.ToString();
                answer[ECRField.Amount] = batch.Sum().ToString("0.00");
                batch.Clear();
                batchNo++;
                return answer;
            }
        }

        List<double> Batch()
        {
            if (!batches.ContainsKey(port)) batches[port] = new List<double>();
            return batches[port];
        }

        Dictionary<ECRField, object> Answer(string code)
        {
            return new Dictionary<ECRField, object>
            {
                { ECRField.ResponseCode, code },
                { ECRField.TransactionDate, DateTime.Now.ToString("yyyyMMdd") },
                { ECRField.TransactionTime, DateTime.Now.ToString("HHmmss") },
                { ECRField.TerminalID, "T1000" + (port ?? "") },
                { ECRField.MerchantID, "TDB000001" },
                { ECRField.BatchNo, batchNo.ToString("000000") }
            };
        }
    }
}

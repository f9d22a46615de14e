/*
 * Holds one card-terminal transaction in the shape the backend receives, built from the field
 * dictionary returned by the ECRT1000 library. fromDictionary copies each field that is present,
 * parses the response code into code, and derives the amount strings. getMessage and the success
 * and isSettlementRequired properties interpret respCode. Fields fromDictionary leaves unset, such
 * as memberSaleId, stay null for the caller to fill before posting through Api.
 */
using System;
using System.Collections.Generic;
using ECRT1000;

namespace Calneria.Local
{
    public class IPPOSPurchase
    {
        public IPPOSPurchase()
        {
            // Starting at zero means amount derives to 0 when the dictionary has no Amount entry.
            amountDouble = 0;
        }
        public string memberSaleId { get; set; }
        public int type { get; set; }
        public int code { get; set; }
        public string respCode { get; set; }
        public string message { get; set; }
        public string pan { get; set; }
        public string cardHolder { get; set; }
        public string trace { get; set; }
        public string dateTime { get; set; }
        /// <summary>
        /// fromDictionary sets this to amountDouble times 100, and Api.TdbPurchaseCreate divides it
        /// by 100 again before posting.
        /// </summary>
        public string amount { get; set; }
        public double amountDouble { get; set; }
        public string currency { get; set; }
        public string approvalCode { get; set; }
        public string terminalID { get; set; }
        public string merchantID { get; set; }
        public string rrn { get; set; }
        public string expireDate { get; set; }
        public string batchNo { get; set; }
        public string pinVerified { get; set; }
        public string settledAmnt { get; set; }
        public string totalVoidAmt { get; set; }
        public string totalVoidCnt { get; set; }
        public string cardType { get; set; }
        /// <summary>
        /// The terminal's Amount value copied unchanged, unlike amount, which is scaled.
        /// </summary>
        public string reqAmount { get; set; }
        public string count { get; set; }
        public string voidCnt { get; set; }
        public string voidAmt { get; set; }

        #region extra properties
        /// <summary>
        /// Trims before comparing, so padded codes still match, and a null respCode yields false
        /// through the null-conditional operator.
        /// </summary>
        public bool isSettlementRequired { get { return respCode?.Trim() == "SR" || respCode?.Trim() == "CB"; } }
        public bool success { get { return respCode?.Trim() == "00"; } }
        #endregion

        #region helper methods
        /// <summary>
        /// Copies only the keys present, so missing fields stay null. Any exception, such as an
        /// Amount that cannot be parsed, returns a new purchase holding only code 9999 and the
        /// exception message.
        /// </summary>
        public static IPPOSPurchase fromDictionary(Dictionary<ECRField, object> dic)
        {
            try
            {
                IPPOSPurchase purchase = new IPPOSPurchase();
                if (dic.ContainsKey(ECRField.ResponseCode))
                {
                    purchase.respCode = dic[ECRField.ResponseCode].ToString();
                    try
                    {
                        // Numeric codes become integers, so 05 becomes 5; letter codes such as SR
                        // fail to parse and set code to 9999.
                        purchase.code = int.Parse(purchase.respCode);
                    }
                    catch (Exception)
                    {
                        purchase.code = 9999; // Unknown
                    }
                }
                if (dic.ContainsKey(ECRField.PAN))
                {
                    purchase.pan = dic[ECRField.PAN].ToString();
                }
                if (dic.ContainsKey(ECRField.CardholderName))
                {
                    purchase.cardHolder = dic[ECRField.CardholderName].ToString();
                }
                if (dic.ContainsKey(ECRField.TraceNo))
                {
                    purchase.trace = dic[ECRField.TraceNo].ToString();
                }
                // Set only when both date and time exist, joined with a single space.
                if (dic.ContainsKey(ECRField.TransactionDate) && dic.ContainsKey(ECRField.TransactionTime))
                {
                    purchase.dateTime = dic[ECRField.TransactionDate].ToString() + " " + dic[ECRField.TransactionTime].ToString();
                }
                if (dic.ContainsKey(ECRField.Amount))
                {
                    purchase.amountDouble = double.Parse(dic[ECRField.Amount].ToString());
                }
                // Runs even without an Amount key, so amount is always set: 12.5 gives 1250, and a
                // missing amount gives 0.
                purchase.amount = (purchase.amountDouble * 100).ToString();
                if (dic.ContainsKey(ECRField.CurrencyCode))
                {
                    purchase.currency = dic[ECRField.CurrencyCode].ToString();
                }
                if (dic.ContainsKey(ECRField.ApprovalCode))
                {
                    purchase.approvalCode = dic[ECRField.ApprovalCode].ToString();
                }
                if (dic.ContainsKey(ECRField.TerminalID))
                {
                    purchase.terminalID = dic[ECRField.TerminalID].ToString();
                }
                if (dic.ContainsKey(ECRField.MerchantID))
                {
                    purchase.merchantID = dic[ECRField.MerchantID].ToString();
                }
                if (dic.ContainsKey(ECRField.RRN))
                {
                    purchase.rrn = dic[ECRField.RRN].ToString();
                }
                if (dic.ContainsKey(ECRField.ExpirationDate))
                {
                    purchase.expireDate = dic[ECRField.ExpirationDate].ToString();
                }
                if (dic.ContainsKey(ECRField.BatchNo))
                {
                    purchase.batchNo = dic[ECRField.BatchNo].ToString();
                }
              
                if (dic.ContainsKey(ECRField.CardType))
                {
                    purchase.cardType = dic[ECRField.CardType].ToString();
                }
                if (dic.ContainsKey(ECRField.Amount))
                {
                    purchase.reqAmount = dic[ECRField.Amount].ToString();
                }
                if (dic.ContainsKey(ECRField.TransactionCount))
                {
                    purchase.count = dic[ECRField.TransactionCount].ToString();
                }


                return purchase;
            }
            catch (Exception ex)
            {
                return new IPPOSPurchase() { code = 9999, message = ex.Message };
            }
        }

        /// <summary>
        /// Maps respCode to readable text by exact match. Unlike the properties above, it does not
        /// trim, so a padded or null code falls to the default text.
        /// </summary>
        public string getMessage(string message = "")
        {
            switch (respCode)
            {
                // Numeric codes come first, then two-letter codes. SR and CB here are the codes
                // isSettlementRequired checks.
                case "00": return "Transaction approved.";
                case "01": return "Refer to card issuer";
                case "03": return "Invalid merchant";
                case "05": return "Do not honour";
                case "08": return "Honour with ID only";
                case "12": return "Invalid message";
                case "13": return "Invalid dollar amount";
                case "14": return "Invalid card number";
                case "21": return "No action taken";
                case "24": return "No file update allowed";
                case "25": return "Record not found";
                case "26": return "Duplicated record found";
                case "28": return "Record locked";
                case "29": return "File update denied";
                case "30": return "Format error";
                case "31": return "Invalid acquirer";
                case "33": return "Card expired";
                case "38": return "Capture card – PIN entries exceeded";
                case "41": return "Lost card.";
                case "43": return "Stolen card.";
                case "51": return "Insufficient funds";
                case "52": return "Transaction Declined";
                case "54": return "Card expired – not allowed";
                case "55": return "Invalid pin – re-enter";
                case "56": return "Not activated card";
                case "60": return "Call Acquirer";
                case "61": return "Exceeds cash withdrawal limit";
                case "62": return "Restricted card";
                case "63": return "Invalid МАС";
                case "64": return "Invalid original amount";
                case "65": return "Cash withdrawal count exceeded";
                case "75": return "PIN retries exceeded";
                case "77": return "Invalid business date";
                case "78": return "Deactivated card";
                case "79": return "Invalid account";
                case "80": return "Card denied";
                case "81": return "Card is canceled";
                case "91": return "Message time out";
                case "92": return "Issuer not found";
                case "94": return "Duplicate TXN - ignore";
                case "95": return "Batch Transfer";
                case "96": return "Internal switch error";
                case "CB": return "Please do settlement as Batch is full.";
                case "CN": return "Cancelled by operator.";
                case "EX": return "Over Transaction Limit";
                case "IP": return "Invalid Processing Code";
                case "IR": return "Invalid Message Type";
                case "IS": return "Invalid Trace Number";
                case "IT": return "Invalid Terminal";
                case "LC": return "Communication failed.";
                case "NA": return "Transaction Not Allowed";
                case "NC": return "Connection failed.";
                case "NT": return "No Record in Batch";
                case "NV": return "Transaction not allow Void.";
                case "NP": return "No Paper";
                case "PF": return "Password fail.";
                case "RE": return "Read Card Error";
                case "TO": return "Response time out.";
                case "UC": return "Unsupported Card";
                case "VN": return "Transaction not found in batch.";
                case "VD": return "Transaction voided.";
                case "EC": return "Card Expired";
                case "BC": return "Card Blocked";
                case "CR": return "Card Removed";
                case "BA": return "App Blocked";
                case "NS": return "Not Supported";
                case "TE": return "Transmit Error";
                case "DE": return "Decryption Error";
                case "MV": return "Mac Validation Error";
                case "MG": return "Mac Generation Error";
                case "SC": return "Card Status Unchanged";
                case "PT": return "Pin Tries Exceeded";
                case "MF": return "Memory Failure";
                case "IL": return "Incorrect Length";
                case "CU": return "Condition Unstatisfied";
                case "ID": return "Invalid Data";
                case "KG": return "Key Generation Failed";
                case "IM": return "Invalid MAC";
                case "AP": return "Alternative Payment Success";
                case "AE": return "Record Already Exists";
                case "NM": return "Merchant Not Allowed";
                case "UR": return "Config Update Required";
                case "SR": return "Settlement Required";
                case "NE": return "Batch Not Empty";
                case "NH": return "No Host To Settle";
                case "MP": return "Msg Parse Error";
                case "RF": return "Reversal Failure";
                case "NR": return "No Reversal Found";
                case "SE": return "Software Exception";
                case "DU": return "Data base Update Error";
                case "IA": return "Amount Mismatch Error";
                case "PE": return "Printer Error";
                case "TI": return "Tip Not Allowed";
                case "LD": return "Amount Limit For Day";
                case "RT": return "Retries Exceeded";
                default: return "Хариу код тодорхойгүй байна";
            }
        }
        #endregion
    }
}

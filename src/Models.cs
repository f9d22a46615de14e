/*
 * Holds the data shapes that the local service passes around: the Sale receipt model read from
 * print requests together with its fiscal bills, items and bank transaction; the MyConfig device
 * and printer settings; and the JSON reply envelopes. MyResult is the envelope every Listener
 * reply is built from, through its static error and success helpers or its toString method. Some
 * Sale properties are computed from other fields rather than stored, and MyConfig.isEmpty reads
 * the shared Api.config.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calneria.Local {
    
    /// <summary>
    /// Receipt model built from the print request's JSON by Newtonsoft.Json and passed to the
    /// Receipt80 report.
    /// </summary>
    public class Sale {

        public Sale()
        {
            // The list starts out empty, so a Sale built without bills still has a non-null list
            // to iterate over or add to.
            SalePosAPIs = new List<SalePosAPI>();
        }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public string CashierName { get; set; }
        public string TableNumber { get; set; }

        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// Chooses the receipt heading: an empty or missing CustomerCode gives the citizen heading,
        /// and any code gives the organization heading.
        /// </summary>
        public string BillCustomerType
        {
            get
            {
                if (string.IsNullOrEmpty(this.CustomerCode))
                    return "ИРГЭН ТАНД ОЧИХ БАРИМТ";
                else
                    return "БАЙГУУЛЛАГАД ОЧИХ БАРИМТ";
            }
        }
        /// <summary>
        /// True only when CustomerCode is null or empty, the same test that picks the citizen
        /// heading above.
        /// </summary>
        public bool IsHasLottery
        {
            get
            {
                return string.IsNullOrEmpty(this.CustomerCode);
            }
        }

        public decimal TotalPrice { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalDiscountCard { get; set; }
        public decimal TotalDiscountCardSave { get; set; }
        public decimal TotalNetPrice { get; set; }
        public decimal TotalCityTax { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalPaidAmount { get; set; }
        public decimal TotalCashAmount { get; set; }
        public decimal TotalNonCashAmount { get; set; }
        public decimal TotalTaxPrice { get; set; }
        public decimal TotalChange { get; set; }

        public BankTransaction BankTransaction { get; set; }

        public List<SalePosAPI> SalePosAPIs { get; set; }

        public int orderStatus { get; set; }
        /// <summary>
        /// Paid only for orderStatus values 3, 5, 6, 8 and 9; for example 4 gives false and 5 gives
        /// true.
        /// </summary>
        public bool isPaid {
            get {
                return (orderStatus == 3 
                    || orderStatus == 5
                    || orderStatus == 6
                    || orderStatus == 8
                    || orderStatus == 9); 
            }
        }

        /// <summary>
        /// Builds a filled-in sample sale with fixed values, one bill and nine items, for example
        /// for trying out receipt layouts.
        /// </summary>
        public static Sale CreateData(){

            var s = new Sale(); 
            s.Address = "Жишээ дүүрэг 1-р хороо Жишээ хотхон";
            s.CashierName = "Туршилт";
            s.Code = "1234567";
            s.CustomerCode = "1234567";
            s.CustomerName = "Demo Trade";
            s.Date = DateTime.Now;
            s.Name = "Demo Trade";
            s.Number = "100524";
            s.TableNumber = "36";
            s.TotalCashAmount = 1;
            s.TotalChange = 2;
            s.TotalCityTax = 3;
            s.TotalDiscount = 4;
            s.TotalDiscountCard = 5;
            s.TotalDiscountCardSave = 6;
            s.TotalNetPrice = 7;
            s.TotalNonCashAmount = 8;
            s.TotalPaidAmount = 9;
            s.TotalPrice = 10;
            s.TotalTax = 11;
            s.TotalTaxPrice = 12;
            s.BankTransaction = new BankTransaction
            {
                Amount = 12,
                Auth_code = "15454",
                Entry_mode = "PIN VERIFIED",
                Pan = "4564********4654",
                Rrn = "65497893",
                Terminal_id = "2225",
                Trace_no = ""
            };

            var pos = new SalePosAPI();
            pos.BillNumber = "012345678901234567890123456789012";
            pos.LotteryNumber = "ZX 84030418";
            pos.LotteryPrice = 999999999;
            pos.QRData = "012345678901234567890123456789012012345678901234567890123456789012012345678901234567890123456789012012345678901234567890123456789012";

            // Runs for i from 1 to 9; for example, i = 3 gives price 1638, quantity 10 and tax
            // price 1638.
            for (int i = 1; i < 10; i++)
            {
                var item = new SalePosAPIItem();
                item.ItemName = "Item " + i;
                item.Price = 546 * i;
                item.Qty = i + 7;
                item.Tax = 54;
                item.TaxPrice = 546 * i;
                pos.SalePosAPIItems.Add(item); 
                
            }
            s.SalePosAPIs.Add(pos);
            return s;
        
        }
    }
    public class SalePosAPI
    {
        /// <summary>
        /// Starts with an empty item list so that items can be added right away, as CreateData
        /// does.
        /// </summary>
        public SalePosAPI()
        {
            this.SalePosAPIItems = new List<SalePosAPIItem>();
        }
        public string BillNumber { get; set; }
        public string LotteryNumber { get; set; }
        public decimal LotteryPrice { get; set; }
        public string QRData { get; set; }
        public List<SalePosAPIItem> SalePosAPIItems { get; set; }
    }

    /// <summary>
    /// Public fields so that Newtonsoft.Json can fill them from the config returned by
    /// Api.GetConfig.
    /// </summary>
    public class MyConfig
    {
        public string devport;
        public string host;
        public string port;
        public bool isPrint;
        public string printerName;

        /// <summary>
        /// Ignores this instance and checks the shared Api.config instead: it returns true when
        /// that config is null or when devport or port is null or empty.
        /// </summary>
        public bool isEmpty() { return !(Api.config != null && Api.config.devport != "" && Api.config.devport != null && Api.config.port != "" && Api.config.port != null); }

    }
    public class SalePosAPIItem
    {
        public string ItemName { get; set; }
        public decimal Qty { get; set; }
        public decimal Price { get; set; }
        public decimal Tax { get; set; }
        public decimal TaxPrice { get; set; }
    }

    public class BankTransaction {
        public decimal Amount { get; set; }
        public string Trace_no { get; set; }
        public string Rrn { get; set; }
        public string Auth_code { get; set; }
        public string Entry_mode { get; set; }
        public string Terminal_id { get; set; }
        public string Pan { get; set; }
    }
    /// <summary>
    /// Reply wrapper built by Listener.GetServiceRespJson, with any terminal data carried in
    /// TDBResp.
    /// </summary>
    public class ServiceResp
    {
        public object TDBResp { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// JSON reply envelope whose status and message keep their lowercase names, while Data is
    /// written as "data".
    /// </summary>
    public class MyResult
    {
        
        public MyResult()
        {
            this.status = true;
            this.message = "";
            this.Data = null;
        }
        /// <summary>
        /// Every parameter has a default, but new MyResult() still calls the parameterless
        /// constructor; both give status true, an empty message and null data.
        /// </summary>
        public MyResult(bool status = true, string message = "",object data=null)
        {
            this.status = status;
            this.message = message;
            this.Data = data;
        }
        public bool status { get; set; }
        public string message { get; set; }
        [JsonProperty("data")]
        public object Data { get; set; }

        /// <summary>
        /// Returns serialized JSON, not a MyResult, and never includes data.
        /// </summary>
        public static string error(bool status = false, string message = "") {
            return JsonConvert.SerializeObject(new MyResult() { status = status, message = message });
        }

        /// <summary>
        /// Returns serialized JSON; despite the name, status can be passed as false, as Listener
        /// does for declined purchases.
        /// </summary>
        public static string success(bool status = true, string message = "", object data = null)
        {
            return JsonConvert.SerializeObject(new MyResult() { status = status, message = message,Data=data });
        }

        /// <summary>
        /// Serializes this instance; it is a separate method, not an override of ToString.
        /// </summary>
        public string toString() {
            return JsonConvert.SerializeObject(this);
        }

    }
}

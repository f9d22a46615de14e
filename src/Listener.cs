/*
 * Runs a small local HTTP service inside a hidden Windows form, listening on localhost port 8888
 * on a background thread. Each request is sent to one action by the first non-empty command
 * header, checked in a fixed order: card sales through TDB or Databank, settlement, receipt
 * printing, configuration and key handling, or updates. All replies are JSON bodies built by
 * MyResult. Credentials, tokens, ports and config are kept in static state on Api and TDB, so each
 * request changes what later requests see. The constructor starts Init, which loops on
 * ProcessRequest, and each accepted request is handled in ListenerCallback.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using Newtonsoft.Json;

namespace Calneria.Local
{
    public class Listener : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        /// <summary>
        /// Created on the worker thread in Init and then used by ProcessRequest and
        /// ListenerCallback.
        /// </summary>
        private HttpListener _listener;
        /// <summary>
        /// Init checks this flag before each accept; the constructor sets it to true before the
        /// thread starts, so the loop runs.
        /// </summary>
        private bool _runThread;


        /// <summary>
        /// Builds the form, then starts the listener on a background thread so the UI thread stays
        /// free for its message loop; a background thread also does not keep the process alive
        /// after the form closes.
        /// </summary>
        public Listener()
        {
            this.InitializeComponent();

            _runThread = true;
            new Thread(Init) { IsBackground = true }.Start();
        }

        void Init()
        {
            _listener = new HttpListener();
            // Only requests sent to localhost on port 8888 are accepted; Start throws if this
            // prefix cannot be registered.
            _listener.Prefixes.Add("http://localhost:8888/");
            _listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;

            _listener.Start();
            while (_runThread)
            {
                ProcessRequest();
            }

        }

        void ProcessRequest()
        {
            // Begins an asynchronous accept with ListenerCallback as the handler, then blocks
            // until that accept completes, so Init never has more than one accept pending.
            IAsyncResult result = _listener.BeginGetContext(ListenerCallback, _listener);
            result.AsyncWaitHandle.WaitOne();
        }

        void ListenerCallback(IAsyncResult asyncResult)
        {

            // Runs once per accepted request; every path through the try ends in the finally
            // block, which closes the response.
            var context = _listener.EndGetContext(asyncResult);

            // The status is set to 200 before any work, so failures show up only in the JSON body,
            // whose status field is false, and not in the HTTP code.
            context.Response.StatusCode = 200;
            context.Response.StatusDescription = "OK";

            string json = string.Empty;

            try
            {


                // The body is read for every request, but only the print branch uses it.
                using (
                StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }



                // Headers returns null for a missing header and interpolation turns null into an
                // empty string, so missing and empty headers count the same; the first matching
                // header in this chain wins, so a request that carries both purchaseTDB and print
                // only runs the sale.
                if ($"{context.Request.Headers["purchaseTDB"]}" != string.Empty)
                {
                    // Credentials are chosen in this order: a member token first, then a username
                    // and password only when both are present; otherwise the stored username and
                    // password are cleared.
                    if ($"{context.Request.Headers["memberToken"]}" != string.Empty)
                    {
                        Api.token = $"{context.Request.Headers["memberToken"]}";
                    }
                    else if ($"{context.Request.Headers["username"]}" != string.Empty && $"{context.Request.Headers["password"]}" != string.Empty)
                    {
                        Api.username = $"{context.Request.Headers["username"]}";
                        Api.password = $"{context.Request.Headers["password"]}";
                    }
                    else
                    {
                        Api.username = null;
                        Api.password = null;
                    }

                    Api.token = $"{context.Request.Headers["memberToken"]}";

                    

                    // A new token is requested only when Api reports that no access token is
                    // usable.
                    if (!Api.HasAccessToken())
                    {
                        Api.setToken();
                    }

                    // In this branch the TDB device port is a fixed value, not one taken from the
                    // request or from the config.
                    TDB.devport = "COM9";

                    if ($"{context.Request.Headers["refNo"]}" != string.Empty)
                    {
                        TDB.refNo = context.Request.Headers["refNo"];
                    }
                    else
                        TDB.refNo = null;

                    // timeout is optional; when it is missing, TDB.timeout keeps the value from an
                    // earlier request, and a non-numeric value throws into the catch below.
                    if ($"{context.Request.Headers["timeout"]}" != string.Empty)
                        TDB.timeout = Int32.Parse(context.Request.Headers["timeout"]);

                    // Calling ToString on a missing header throws, so memberSaleId, branchId,
                    // paymentType and amount are all required in practice; any failure here ends
                    // in the catch as an error reply.
                    string memberSaleId = context.Request.Headers["memberSaleId"].ToString();
                    string branchId = context.Request.Headers["branchId"].ToString();
                    int paymentType = Int32.Parse(context.Request.Headers["paymentType"]);


                    double amount = double.Parse(context.Request.Headers["amount"]);


                    // The sale is recorded through Api only after the terminal reports success;
                    // the reply is always the terminal's result, never the result of
                    // MemberSalePay.
                    MyResult res = TDB.Sale(amount, memberSaleId, true);
                    if (res.status)
                    {
                        Api.MemberSalePay(memberSaleId, amount, paymentType, true);
                    }




                    SendResponse(context.Response, res.toString());

                }
                else if ($"{context.Request.Headers["purchaseKhaan"]}" != string.Empty)
                {
                    var result = new MyResult();
                    var response = new Databank.DatabankResp();
                    if ($"{context.Request.Headers["memberToken"]}" != string.Empty)
                    {
                        Api.token = $"{context.Request.Headers["memberToken"]}";
                    }
                    else if ($"{context.Request.Headers["username"]}" != string.Empty && $"{context.Request.Headers["password"]}" != string.Empty)
                    {
                        Api.username = $"{context.Request.Headers["username"]}";
                        Api.password = $"{context.Request.Headers["password"]}";
                    }
                    else
                    {
                        Api.username = null;
                        Api.password = null;
                    }

                    Api.token = $"{context.Request.Headers["memberToken"]}";



                    if (Api.token == null)
                    {
                        Api.setToken();
                    }

                    if (!Api.HasAccessToken()) Api.setToken();

                    // Unlike the TDB branch, this branch takes the device port from the loaded
                    // configuration.
                    var devport = Api.config.devport;
                    var memberSaleId = context.Request.Headers["memberSaleId"].ToString();
                    var saleNo = context.Request.Headers["saleNo"].ToString();
                    var branchId = context.Request.Headers["branchId"].ToString();
                    var amount = context.Request.Headers["amount"];
                    int paymentType = Int32.Parse(context.Request.Headers["paymentType"]);

                    // The device is pinged before anything else; an unreachable device or an empty
                    // memberSaleId stops here and goes through the catch, with the thrown message
                    // as the error.
                    var ping = Databank.PingCheck(devport);

                    if (!ping.status)
                        throw new Exception(ping.message + " --" + devport);

                    if (memberSaleId == null || memberSaleId == "")
                        throw new Exception("Борлуулалтын дугаар хоосон илгээж байна. Дахин оролдлого хийнэ үү.");

                    result = Databank.Purchase(amount.ToString(), memberSaleId, saleNo);

                    if (result.status)
                    {
                        response = (Databank.DatabankResp)result.Data;
                        // The paymentType from the header is replaced by one based on the
                        // terminal's entry mode: exactly "SWIPE Swiped" after trimming gives
                        // CreditCardMag, and anything else gives CreditCardManual; the recorded
                        // amount is the one the terminal returns, parsed as a double.
                        paymentType = (response.response != null && response.response.entry_mode.Trim() == "SWIPE Swiped" ) ? (int)PaymentType.CreditCardMag : (int)PaymentType.CreditCardManual;
                        result = Api.MemberSalePay(memberSaleId, Double.Parse(response.response.amount), paymentType, true);
                        if (result.status)
                        {
                            SendResponse(context.Response, MyResult.success(true, "Амжилттай", null));
                        }
                        else
                            SendResponse(context.Response, MyResult.error(false, result.message));
                    }
                    else
                        SendResponse(context.Response, MyResult.success(false, result.message, result));


                }
                else if ($"{context.Request.Headers["print"]}" != string.Empty)
                {
                    // Printing needs a non-empty JSON body that holds a Sale, and the printer
                    // comes from the printerName app setting; no JSON is written, so the client
                    // gets an empty 200 response.
                    if (!string.IsNullOrEmpty(json))
                    {
                        string printerName = ConfigurationManager.AppSettings["printerName"].ToString();


                        var sale = JsonConvert.DeserializeObject<Sale>(json);

                        PrintReceipt(sale, printerName);
                    }
                }
                else if ($"{context.Request.Headers["createBatches"]}" != string.Empty)
                {
                    // createBatches, updateLocal and updateApp also reply with an empty body once
                    // the finally block closes the response.
                    Api.CreateBatches();
                }
                else if ($"{context.Request.Headers["updateLocal"]}" != string.Empty)
                {
                    Api.UpdateService();
                }
                else if ($"{context.Request.Headers["updateApp"]}" != string.Empty)
                {
                    Api.UpdateApp();
                }
                else if ($"{context.Request.Headers["getVersion"]}" != string.Empty)
                {
                    SendResponse(context.Response, Api.GetVersion());
                }
                else if ($"{context.Request.Headers["getKey"]}" != string.Empty)
                {
                    SendResponse(context.Response, Api.GetKey());
                }
                else if ($"{context.Request.Headers["setKey"]}" != string.Empty)
                {
                    // The header's own value is the key: its config is fetched and, when present,
                    // replaces Api.config before SetKey stores the key; if the fetch fails,
                    // nothing is stored and the fetch message is returned.
                    var key = $"{context.Request.Headers["setKey"]}";
                    var resp = Api.GetConfig(key);
                    if(resp.Data != null && resp.status)
                        Api.config = JsonConvert.DeserializeObject<MyConfig>(resp.Data.ToString());

                    SendResponse(context.Response, resp.status ? Api.SetKey(key) : MyResult.error(false,resp.message));
                }
                else if ($"{context.Request.Headers["settlement"]}" != string.Empty)
                {
                    // Settlement uses the port given in the devport header, and that port stays
                    // set on TDB for later requests.
                    TDB.devport = context.Request.Headers["devport"].ToString();

                    var resp = TDB.Settlement();



                    SendResponse(context.Response, resp.toString());
                }
            }
            catch (Exception e)
            {

                // Any exception from the branches above becomes an error JSON carrying the
                // exception message.
                SendResponse(context.Response, MyResult.error(false, e.Message));
            }
            finally
            {
                // Closing the response here ends every request, including the branches that wrote
                // no body.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Writes the string as UTF-8 with an exact Content-Length taken from the encoded bytes, so
        /// Cyrillic text is counted correctly; the using block disposes the output stream, so call
        /// this at most once per response.
        /// </summary>
        void SendResponse(HttpListenerResponse response, string json)
        {
            using (Stream output = response.OutputStream)
            {
                response.ContentType = "application/json; charset=utf-8";
                response.ContentEncoding = Encoding.UTF8;

                byte[] buffer = Encoding.UTF8.GetBytes(json);
                response.ContentLength64 = buffer.Length;
                output.Write(buffer, 0, buffer.Length);
                output.Close();
            }
        }


        /// <summary>
        /// Wraps a success flag and a message in a ServiceResp and serializes it with
        /// Newtonsoft.Json.
        /// </summary>
        string GetServiceRespJson(bool success, string message)
        {
            ServiceResp resp = new ServiceResp
            {
                Success = success,
                Message = message
            };
            return JsonConvert.SerializeObject(resp);
        }

        /// <summary>
        /// This overload always reports success with an empty message and puts the given object in
        /// TDBResp.
        /// </summary>
        string GetServiceRespJson(object data)
        {
            ServiceResp resp = new ServiceResp
            {
                Success = true,
                Message = "",
                TDBResp = data
            };
            return JsonConvert.SerializeObject(resp);
        }

        
        
        /// <summary>
        /// Builds the Receipt80 report for the sale and sends it straight to the named printer; the
        /// using block disposes the print tool afterwards.
        /// </summary>
        void PrintReceipt(Sale sale,string printerName)
        {


            using (ReportPrintTool tool = new ReportPrintTool(LoadReceiptReport(sale), false))
            {
                tool.PrinterSettings.PrinterName = printerName;
                tool.Print();  //this method doesn't show print preview
            }
        }

        /// <summary>
        /// Same as PrintReceipt, but the report is a ReceiptSettlement built from a raw data
        /// string.
        /// </summary>
        void PrintSettlement(string data, string printerName)
        {
            using (ReportPrintTool tool = new ReportPrintTool(LoadSettlementReport(data), false))
            {
                tool.PrinterSettings.PrinterName = printerName;
                tool.Print();  //this method doesn't show print preview
            }
        }

        private IReport LoadReceiptReport( Sale sale)
        {
            return new Receipt80(sale);
        }


        private IReport LoadSettlementReport(string data)
        {
            return new ReceiptSettlement(data);
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null and only the base
            // disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Running";
            // 
            // Listener
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(224, 50);
            this.Controls.Add(this.label1);
            this.Name = "Listener";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

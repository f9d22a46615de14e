/*
 * Talks to a local HTTP service at host that runs card-terminal operations: it posts JSON commands
 * and reads back DatabankResp replies. PingCheck checks a port and Settlement asks for a batch
 * settlement. Purchase runs a sale and forwards every outcome, approved or not, to the backend
 * through Api.IPPOSDatabank, marked with status 1 or 2 and the sale id. Each method turns failures
 * into a false MyResult instead of throwing.
 */
using Newtonsoft.Json;
using RestSharp;
using System;

namespace Calneria.Local
{
    public class Databank
    {
        public static string host = "http://localhost:27028/";
        public class Check
        {
            public string port_num;
        }

        /// <summary>
        /// Command envelope: service_name selects the operation and service_params carries its
        /// arguments. Newtonsoft serializes public fields and properties alike, so both appear in
        /// the JSON.
        /// </summary>
        public class DatabankSaleBody
        {
            public string service_name { get; set; }
            public ServiceParams service_params;
        }

        public class ServiceParams
        {
            public string db_ref_no { get; set; }
            public string amount { get; set; }
            public string vatps_bill_type { get; set; }
        }
        public static string terminalId = "";
        public class PingCheckResp
        {

        };

        /// <summary>
        /// Reply envelope. PingCheck tests status_code, Settlement and Purchase test status, and
        /// response holds the transaction details.
        /// </summary>
        public class DatabankResp
        {
            public string status_code;
            public bool status;
            public DatabankResp()
            {
                msg = null;
                response = null;
            }


            public DatabankRespBody response { get; set; }
            public DatabankMsg msg { get; set; }
        }
        public class DatabankMsg
        {
            public string body;
            public string code;
            public string module;
        }
        /// <summary>
        /// Transaction details as the service returns them. Purchase overwrites status and
        /// memberSaleId before forwarding the object to the backend.
        /// </summary>
        public class DatabankRespBody
        {
            public DatabankRespBody()
            {

            }

            public int status { get; set; }
            public string db_ref_no { get; set; }
            public string has_kb_loyalty { get; set; }
            public string model { get; set; }
            public string pos_firmware { get; set; }
            public string reader_id { get; set; }
            public string response_code { get; set; }
            public string response_msg { get; set; }
            public string term_app_name { get; set; }
            public string terminal_date { get; set; }
            public string aid { get; set; }
            public string amount { get; set; }
            public string app_name { get; set; }
            public string auth_code { get; set; }
            public string bank_mb_code { get; set; }
            public string batch_no { get; set; }
            public string card_holder_name { get; set; }
            public string date { get; set; }
            public string entry_mode { get; set; }
            public string is_vatps { get; set; }
            public string merchant_id { get; set; }
            public string merchant_name { get; set; }
            public string pan { get; set; }
            public string rrn { get; set; }
            public string tc { get; set; }
            public string terminal_id { get; set; }
            public string time { get; set; }
            public string trace_no { get; set; }
            public string memberSaleId { get; set; }
        }

        /// <summary>
        /// Asks the service to check the given port. A status_code of ok succeeds; otherwise the
        /// service's msg.body is returned, and a missing or unparsable reply falls back to a fixed
        /// message.
        /// </summary>
        public static MyResult PingCheck(string port)
        {
            try
            {
                Check check = new Check();
                check.port_num = port;
                var client = new RestSharp.RestClient(host + "ping");
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddParameter("application/json", JsonConvert.SerializeObject(check), RestSharp.ParameterType.RequestBody);

                RestSharp.IRestResponse response = client.Execute(request);
                DatabankResp resp = JsonConvert.DeserializeObject<DatabankResp>(response.Content);

                if (resp != null && resp.status_code == "ok")
                {
                    return new MyResult(true, "", null);
                }
                else if (resp != null && resp.msg != null)
                {
                    return new MyResult(false, resp.msg.body, null);
                }
                else
                {
                    return new MyResult(false, "Төхөөрөмжийн холболт салсан байна.", null);
                }
            }
            catch (Exception ex)
            {
                return new MyResult(false, ex.Message, null);
            }

        }

        /// <summary>
        /// Requests settlement with a fixed db_ref_no. Success depends only on resp.status, and
        /// every other reply, including none, returns a fixed message.
        /// </summary>
        public static MyResult Settlement()
        {
            try
            {
                DatabankSaleBody body = new DatabankSaleBody();
                body.service_name = "doSettlement";
                ServiceParams param = new ServiceParams();
                param.db_ref_no = "123123";
                body.service_params = param;

                var client = new RestSharp.RestClient(host);
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);

                RestSharp.IRestResponse response = client.Execute(request);
                DatabankResp resp = JsonConvert.DeserializeObject<DatabankResp>(response.Content);

                if (resp != null && resp.status)
                {
                    return new MyResult(true, "", null);
                }
                else
                {
                    return new MyResult(false, "Карт уншигч салсан байна", null);
                }
            }
            catch (Exception ex)
            {
                return new MyResult(false, ex.Message, null);
            }

        }

        /// <summary>
        /// Runs a sale for amount with saleNo as the reference and returns the whole DatabankResp
        /// on approval. saleId is used only in the report sent to the backend.
        /// </summary>
        public static MyResult Purchase(string amount, string saleId, string saleNo)
        {
            // Starting from an empty DatabankResp, whose response is null, lets the catch block
            // tell a failure before any parsed reply from one after it.
            DatabankResp resp = new DatabankResp();
            try
            {
                DatabankSaleBody body = new DatabankSaleBody();
                body.service_name = "doSaleTransaction";
                ServiceParams param = new ServiceParams();
                param.db_ref_no = saleNo;
                param.amount = amount;
                body.service_params = param;

                var client = new RestSharp.RestClient(host);
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);

                RestSharp.IRestResponse response = client.Execute(request);
                resp = JsonConvert.DeserializeObject<DatabankResp>(response.Content);

                // Approval needs both the status flag and response code 000. A reply with no
                // response object throws here and is reported by the catch block.
                if (resp.response.response_code == "000" && resp.status)
                {
                    resp.response.memberSaleId = saleId;
                    resp.response.status = 1;
                    Api.IPPOSDatabank(resp.response, true);
                    return new MyResult(true, "", resp);
                }
                resp.response.memberSaleId = saleId;
                resp.response.status = 2;
                Api.IPPOSDatabank(resp.response, true);
                // If the service set status but the code was not 000, its own response_msg is
                // shown; otherwise a fixed message is used.
                return new MyResult(false, resp.status ? resp.response.response_msg : "Алдаатай гүйлгээ", null);
            }
            catch (Exception ex)
            {
                DatabankResp newResp = new DatabankResp();
                newResp.response = new DatabankRespBody();
                newResp.response.memberSaleId = saleId;
                newResp.response.status = 2;
                // With nothing usable parsed, only the exception message is reported. When a
                // response did exist, the full exception text is sent with response_code set to
                // Exception.
                if (resp == null || resp.response == null)
                {
                    newResp.response.response_msg = ex.Message;
                    Api.IPPOSDatabank(newResp.response, true);
                }
                else
                {
                    newResp.response.response_msg = ex.ToString();
                    newResp.response.response_code = "Exception";
                    Api.IPPOSDatabank(newResp.response, true);
                }
                return new MyResult(false, ex.Message, null);
            }
        }
    }
}

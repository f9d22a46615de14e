/*
 * Wraps the kiosk backend's REST calls and some local housekeeping in static methods that share
 * one bearer token. Authorized calls read token. When a reply has a false status and an
 * Unauthorized code, they call setToken, which logs in with the static username and password, and
 * then retry once with isRecurse false. SetKey, GetKey and CreateBatches all work in the parent of
 * the current directory, found by splitting the path on backslashes. UpdateService and UpdateApp
 * call CreateBatches when their script is missing and then launch it from that parent directory
 * through a hidden cmd.exe.
 */
using ECRT1000;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
namespace Calneria.Local
{
    public class Api
    {
        /// <summary>
        /// Base address that every backend call appends a route to, such as kiosk/get or token. It
        /// comes from the apiUrl app setting when present, so that value must end with a slash for
        /// the concatenated routes to be valid.
        /// </summary>
        public static string apiUrl = System.Configuration.ConfigurationManager.AppSettings["apiUrl"] ?? "https://api.kiosk-backend.example/";

        public static MyConfig config = null;
        /// <summary>
        /// Credentials that setToken sends as a password grant; they must be assigned before any
        /// call can refresh the token.
        /// </summary>
        public static string username = null;
        public static string password = null;
        /// <summary>
        /// Bearer token shared by every authorized call. It stays null until setToken succeeds, and
        /// HasAccessToken treats both null and empty as having no token.
        /// </summary>
        public static string token = null;


        /// <summary>
        /// Shape of the token endpoint's JSON reply, with field names matching its keys. A non-null
        /// error makes setToken throw with error_description.
        /// </summary>
        public class ApiTokenResponse
        {
            public string access_token;
            public string token_type;
            public string error;
            public string error_description;
            public long expires_in;
        }
        public static bool HasAccessToken()
        {
            return token != null && token != "";
        }
        /// <summary>
        /// Overwrites key.txt in the parent directory with key and returns the key wrapped by
        /// MyResult.success. Any IO failure is returned through MyResult.error instead of being
        /// thrown.
        /// </summary>
        public static string SetKey(string key)
        {
            try
            {
                string currentDirectory = Directory.GetCurrentDirectory();
                // Rejoins every segment except the last. For C:\kiosk\local the segments are C:,
                // kiosk and local, so parentDirectory becomes C:\kiosk.
                string[] folders = currentDirectory.Split(new char[] { '\\' });
                string parentDirectory = "";
                if (folders.Length != 0)
                {
                    for (int i = 0; i < folders.Length - 1; i++)
                    {
                        parentDirectory = ((parentDirectory == "") ? folders[i] : (parentDirectory + "\\" + folders[i]));
                    }
                }
                string path = parentDirectory + "\\key.txt";
                using (FileStream fs = File.Create(path))
                {
                    // The true flag only affects GetPreamble, so GetBytes writes the key's UTF-8
                    // bytes with no byte-order mark.
                    Byte[] bytes = new UTF8Encoding(true).GetBytes(key);
                    fs.Write(bytes, 0, bytes.Length);
                }
                return MyResult.success(true, "", key);
            }
            catch (Exception ex)
            {
                return MyResult.error(false, ex.Message);
            }
        }
        /// <summary>
        /// Returns the last line of key.txt in the parent directory through MyResult.success, or an
        /// empty key if the file has no lines. Failures come back through MyResult.error.
        /// </summary>
        public static string GetKey()
        {
            try
            {
                string currentDirectory = Directory.GetCurrentDirectory();
                string[] folders = currentDirectory.Split(new char[] { '\\' });
                string parentDirectory = "";

                if (folders.Length != 0)
                {
                    for (int i = 0; i < folders.Length - 1; i++)
                    {
                        parentDirectory = ((parentDirectory == "") ? folders[i] : (parentDirectory + "\\" + folders[i]));
                    }
                }
                string fileName = parentDirectory + "\\key.txt";
                string key = "";
                // A missing file is first created empty through SetKey, so the read below still
                // succeeds and yields an empty key.
                if (!File.Exists(fileName))
                {
                    SetKey(key);
                }
                using (StreamReader sr = File.OpenText(fileName))
                {
                    string s = "";
                    // Each line overwrites key, so a file with several lines yields only its final
                    // line.
                    while ((s = sr.ReadLine()) != null)
                    {
                        key = s;
                    }
                }
                return MyResult.success(true, "", key);
            }
            catch (Exception ex)
            {
                return MyResult.error(false, ex.Message);
            }
        }

        /// <summary>
        /// Launches updateLocal.bat through a hidden cmd.exe and returns without waiting for the
        /// update to finish. Exceptions reach the caller.
        /// </summary>
        public static void UpdateService()
        {
            try
            {
                string batName = "updateLocal.bat";
                if (!File.Exists(batName)) CreateBatches();

                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();

                string workingDirectory = Directory.GetCurrentDirectory();

                startInfo.FileName = "cmd.exe";
                // Standard input is redirected so commands can be typed into cmd.exe, and
                // redirection requires UseShellExecute to be false.
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.WorkingDirectory = workingDirectory;

                process.StartInfo = startInfo;
                process.Start();

                // Disposing the writer closes standard input, so cmd.exe reaches end of input and
                // exits after issuing the commands.
                using (StreamWriter streamWriter = process.StandardInput)
                {
                    if (streamWriter.BaseStream.CanWrite)
                    {
                        streamWriter.WriteLine("cd " + workingDirectory);
                        // The embedded newline splits this into two commands. cd .. moves to the
                        // parent directory, where the script and the relative paths it uses live.
                        // start runs the script as its own process, so it keeps going after this
                        // cmd.exe exits.
                        streamWriter.WriteLine("cd .. \nstart updateLocal.bat");
                    }
                }

                process.StandardInput.Close();
                process.Close();
            }catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same launch sequence as UpdateService, but runs updateApp.bat, which replaces the app
        /// folder.
        /// </summary>
        public static void UpdateApp()
        {
            try
            {
                string batName = "updateApp.bat";
                if (!File.Exists(batName)) CreateBatches();

                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();

                string workingDirectory = Directory.GetCurrentDirectory();

                startInfo.FileName = "cmd.exe";
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.WorkingDirectory = workingDirectory;

                process.StartInfo = startInfo;
                process.Start();

                using (StreamWriter streamWriter = process.StandardInput)
                {
                    if (streamWriter.BaseStream.CanWrite)
                    {
                        streamWriter.WriteLine("cd " + workingDirectory);
                        streamWriter.WriteLine("cd .. \nstart updateApp.bat");
                    }
                }

                process.StandardInput.Close();
                process.Close();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the two update scripts into the parent directory only when each is missing. It
        /// then clears their read-only attribute whether or not they were just written. Exceptions
        /// reach the caller.
        /// </summary>
        public static void CreateBatches()
        {
            try
            {
                string currentDirectory = Directory.GetCurrentDirectory();
                string[] folders = currentDirectory.Split(new char[] { '\\' });
                string parentDirectory = "";

                if (folders.Length != 0)
                {
                    for (int i = 0; i < folders.Length - 1; i++)
                    {
                        parentDirectory = ((parentDirectory == "") ? folders[i] : (parentDirectory + "\\" + folders[i]));
                    }
                }
                string path = parentDirectory + "\\updateLocal.bat";

                if (!File.Exists(path))
                {
                    string taskName = "Calneria.Local.exe";
                    // Expand-Archive gets absolute paths, so the archive unpacks beside the script
                    // even though its other commands use relative paths.
                    string powershellCommand = "Expand-Archive '" + parentDirectory + "\\updateLocal.zip' '" + parentDirectory + "\\local'";

                    using (StreamWriter outputFile = new StreamWriter(path))
                    {
                        // The running executable is killed before its folder is removed and
                        // replaced.
                        outputFile.WriteLine("taskkill /F /IM " + taskName);
                        outputFile.WriteLine("taskkill /F /IM " + taskName);
                        outputFile.WriteLine("\n");

                        // Order matters: the old folder goes first, then the archive is
                        // downloaded, expanded and deleted, and only then is the executable
                        // restarted from the new folder.
                        outputFile.WriteLine("rmdir /S /Q local");
                        outputFile.WriteLine("curl.exe --output updateLocal.zip --url https://api.kiosk-backend.example/update/updateLocal.zip");
                        outputFile.WriteLine("\n");

                        outputFile.WriteLine("powershell.exe -NoP -NonI -Command " + powershellCommand);
                        outputFile.WriteLine("\n");

                        outputFile.WriteLine("del /f updateLocal.zip");
                        outputFile.WriteLine("cd local");
                        outputFile.WriteLine("start " + taskName);
                        outputFile.WriteLine("\n");
                        // Force-kills every cmd.exe process, which also ends the one running this
                        // script.
                        outputFile.WriteLine("taskkill /F /IM cmd.exe");
                    }
                }

                FileInfo fileInfo = new FileInfo(parentDirectory + "\\updateLocal.bat");
                fileInfo.Attributes &= ~FileAttributes.ReadOnly;




                path = parentDirectory + "\\updateApp.bat";
                if (!File.Exists(path))
                {
                    string taskName = "brirodex.exe";
                    string powershellCommand = "Expand-Archive '" + parentDirectory + "\\updateApp.zip' '" + parentDirectory + "\\app'";

                    using (StreamWriter outputFile = new StreamWriter(path))
                    {
                        outputFile.WriteLine("taskkill /F /IM " + taskName);
                        outputFile.WriteLine("taskkill /F /IM " + taskName);
                        outputFile.WriteLine("\n");

                        outputFile.WriteLine("rmdir /S /Q app");
                        outputFile.WriteLine("curl.exe --output updateApp.zip --url https://api.kiosk-backend.example/update/updateApp.zip");
                        outputFile.WriteLine("\n");

                        outputFile.WriteLine("powershell.exe -NoP -NonI -Command " + powershellCommand);
                        outputFile.WriteLine("\n");

                        outputFile.WriteLine("del /f updateApp.zip");
                        outputFile.WriteLine("cd app");
                        outputFile.WriteLine("start " + taskName);
                        outputFile.WriteLine("\n");
                        outputFile.WriteLine("taskkill /F /IM cmd.exe");
                    }
                }

                fileInfo = new FileInfo(parentDirectory + "\\updateApp.bat");
                fileInfo.Attributes &= ~FileAttributes.ReadOnly;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static string GetVersion()
        {
            return MyResult.success(true, "", Utils.version);
        }
        /// <summary>
        /// Fetches the kiosk configuration for id with no Authorization header and no try block, so
        /// exceptions from the request or from deserializing its content reach the caller.
        /// </summary>
        public static MyResult GetConfig(string id)
        {
            var client = new RestSharp.RestClient(apiUrl + "kiosk/get");
            client.Timeout = -1;
            var request = new RestSharp.RestRequest(RestSharp.Method.GET);
            request.AddParameter("id", id);

            RestSharp.IRestResponse response = client.Execute(request);
            MyResult result = JsonConvert.DeserializeObject<MyResult>(response.Content);
            return result;
        }
        /// <summary>
        /// Posts a SalePayBody and returns the backend's MyResult. Any exception, including a
        /// failed token refresh, comes back as a false MyResult carrying the message.
        /// </summary>
        public static MyResult MemberSalePay(string memberSaleId, double price, int paymentType,bool isRecurse = true)
        {
            try
            {
                SalePayBody body = new SalePayBody();
                body.memberSaleId = memberSaleId;
                body.paymentType = paymentType;
                body.price = price;

                var client = new RestSharp.RestClient(apiUrl + "member/sale/pay");
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Authorization", string.Format("Bearer {0}", token));
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);


                RestSharp.IRestResponse response = client.Execute(request);
                MyResult result = JsonConvert.DeserializeObject<MyResult>(response.Content);

                // After refreshing the token, the method calls itself once with isRecurse false,
                // so a second Unauthorized reply is returned rather than retried. An unparsable
                // body leaves result null, which throws here and is caught below.
                if (!result.status && response.StatusCode == HttpStatusCode.Unauthorized && isRecurse)
                {
                    setToken();
                    result = MemberSalePay(memberSaleId, price, paymentType, false);
                }
                return result;
            }
            catch (Exception ex)
            {
                return new MyResult(false, ex.Message, null);
            }
        }

        /// <summary>
        /// Reads one member sale with the shared token. Unlike the posting methods, it never
        /// refreshes the token on an Unauthorized reply.
        /// </summary>
        public static MyResult GetMemberSale(string memberSaleId)
        {
            try
            {
                var client = new RestSharp.RestClient(apiUrl + "member/sale/get");
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.GET);
                request.AddHeader("Authorization", string.Format("Bearer {0}", token));
                request.AddParameter("id", memberSaleId);

                RestSharp.IRestResponse response = client.Execute(request);
                MyResult result = JsonConvert.DeserializeObject<MyResult>(response.Content);
                return result;
            }
            catch (Exception ex)
            {
                return new MyResult(false, ex.Message, null);
            }
        }

        /// <summary>
        /// Sends a card purchase authorized by the caller's memberToken. It returns nothing and
        /// swallows every exception, including a failed token refresh.
        /// </summary>
        public static void TdbPurchaseCreate(IPPOSPurchase purchase,string memberToken, bool isRecurse = true)
        {
            try
            {
                // Only the first call divides, and it changes the caller's object, so the retry
                // sends the converted value: 150000 becomes 1500 once and stays 1500.
                if(isRecurse && purchase.amount != "" && purchase.amount != null)
                {
                    purchase.amount = (double.Parse(purchase.amount) / 100).ToString();
                }
                var client = new RestSharp.RestClient(apiUrl + "tdb/purchase");
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Authorization", string.Format("Bearer {0}", memberToken));
                request.AddParameter("application/json", JsonConvert.SerializeObject(purchase), RestSharp.ParameterType.RequestBody);

                RestSharp.IRestResponse response = client.Execute(request);
                MyResult result = JsonConvert.DeserializeObject<MyResult>(response.Content);

                if (!result.status && response.StatusCode == HttpStatusCode.Unauthorized && isRecurse)
                {
                    setToken();
                    // The retry sends the refreshed shared token instead of memberToken, with
                    // isRecurse false so it runs at most once.
                    TdbPurchaseCreate(purchase, token,false);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Logs in with a form-encoded password grant and stores access_token in token. A non-OK
        /// status or a non-null error in the reply throws, and each caller's catch block then
        /// decides whether the failure is returned or swallowed.
        /// </summary>
        public static void setToken()
        {
            var client = new RestSharp.RestClient(string.Format("{0}{1}", apiUrl, "token"));
            client.Timeout = -1;
            var request = new RestSharp.RestRequest(RestSharp.Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("lang", "mn");
            request.AddParameter("grant_type", "password");
            request.AddParameter("password", password);
            request.AddParameter("username", username);

            RestSharp.IRestResponse<ApiTokenResponse> response = client.Execute<ApiTokenResponse>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                ApiTokenResponse tokenResponse = JsonConvert.DeserializeObject<ApiTokenResponse>(response.Content);
                if (tokenResponse.error == null)
                {
                    token = tokenResponse.access_token;
                }
                else
                {
                    throw new Exception(tokenResponse.error_description);
                }
            }
            else
            {
                throw new Exception(((int)response.StatusCode).ToString() + ": " + response.StatusDescription);
            }
        }
        /// <summary>
        /// Posts the purchase exactly as given with the shared token, refreshing the token and
        /// retrying once on Unauthorized. All exceptions are swallowed.
        /// </summary>
        public static void IPPOSPurchaseCreate(IPPOSPurchase purchase, bool isRecurse = true)
        {
            try
            {
                var client = new RestSharp.RestClient(apiUrl + "ippos/purchase");
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Authorization", string.Format("Bearer {0}", token));
                request.AddParameter("application/json", JsonConvert.SerializeObject(purchase), RestSharp.ParameterType.RequestBody);

                RestSharp.IRestResponse response = client.Execute(request);
                MyResult result = JsonConvert.DeserializeObject<MyResult>(response.Content);

                if (!result.status && response.StatusCode == HttpStatusCode.Unauthorized && isRecurse)
                {
                    setToken();
                    IPPOSPurchaseCreate(purchase, false);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reports a terminal transaction result with the same single retry. Exceptions are
        /// swallowed, so Databank.Purchase can call it from inside its own catch block without a
        /// second exception escaping.
        /// </summary>
        public static void IPPOSDatabank(Databank.DatabankRespBody resp,bool isRecurse = true)
        {
            try
            {
                var client = new RestSharp.RestClient(apiUrl + "ippos/databank");
                client.Timeout = -1;
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                request.AddHeader("Authorization", string.Format("Bearer {0}", token));
                request.AddParameter("application/json", JsonConvert.SerializeObject(resp), RestSharp.ParameterType.RequestBody);


                RestSharp.IRestResponse response = client.Execute(request);
                MyResult result = JsonConvert.DeserializeObject<MyResult>(response.Content);
                if (!result.status && response.StatusCode == HttpStatusCode.Unauthorized && isRecurse)
                {
                    setToken();
                    IPPOSDatabank(resp,false);
                }
            }
            catch (Exception)
            {
                

            }
        }

    }
}

/*
 * Calls remote licensing endpoints with form-encoded POSTs and keeps a local license file.
 * CheckLicense sends the order code, email, name and a network interface's hardware address; on a
 * positive result it reads the product code from the returned license record, and CreateFile
 * writes the sale code and product code to a two-line file under ApplicationData. IsHaveLicense
 * later reads that file back and asks IsSaleExists whether the server still knows the sale.
 * ActivateFreeVersion and CheckLicense both return "active" on success and otherwise a message
 * taken from the response or from CreateFile.
 */
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace Tarantula_MAUI
{
    public class LicenseAPI
    {
        private const string SECRET = "YOUR_LICENSE_SECRET";
        private const string FREESECRET = "YOUR_FREE_LICENSE_SECRET";

        /// <summary>
        /// One HttpClient per instance, reused by every request this instance sends.
        /// </summary>
        private HttpClient _client = new HttpClient();
        string BaseURL = "https://licensing.example/api/checklicense";
        string BaseURLExist = "https://licensing.example/api/issaleexists";
        string BaseURLFreeVersion = "https://freelicense.example/api/generatelicensekey";

        /// <summary>
        /// Posts name, email and FREESECRET and returns "active" when the response's result field
        /// converts to true, else the text of its reason field. A body without those keys, or one
        /// that is not JSON, throws out of this method, since nothing here catches it.
        /// </summary>
        public async Task<string> ActivateFreeVersion(string email, string orderCode, string name)
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            string macAddress = Convert.ToString(networkInterfaces[0].GetPhysicalAddress());

            var values = new List<KeyValuePair<string, string>>
    {
        new KeyValuePair<string, string>("name", name),
        new KeyValuePair<string, string>("email", email),
        new KeyValuePair<string, string>("secret", FREESECRET)
    };

            var content = new FormUrlEncodedContent(values);

            var request = new HttpRequestMessage(HttpMethod.Post, Spider.RemoteHosts.Url(BaseURLFreeVersion))
            {
                Content = content
            };

            var response = await _client.SendAsync(request);
            var responseString = await response.Content.ReadAsStringAsync();
            var responseJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseString);

            if (Convert.ToBoolean(responseJson["result"]))
            {


                return "active";
            }
            else
            {
                return (responseJson["reason"].ToString());
            }

        }

        /// <summary>
        /// Returns "active" only when the server accepts the sale and the license file is written;
        /// otherwise it returns the server's value text or CreateFile's error message, so callers
        /// compare the result with "active". PhysicalAddress.ToString gives hex digits without
        /// separators, taken from whichever interface the OS lists first.
        /// </summary>
        public async Task<string> CheckLicense(string email, string orderCode, string name)
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            string macAddress = Convert.ToString(networkInterfaces[0].GetPhysicalAddress());

            var values = new List<KeyValuePair<string, string>>
    {
        new KeyValuePair<string, string>("secret", SECRET),
        new KeyValuePair<string, string>("salecode", orderCode),
        new KeyValuePair<string, string>("custemail", email),
        new KeyValuePair<string, string>("custname", name),
        new KeyValuePair<string, string>("macAddres", macAddress)
    };

            var content = new FormUrlEncodedContent(values);

            var request = new HttpRequestMessage(HttpMethod.Post, Spider.RemoteHosts.Url(BaseURL))
            {
                Content = content
            };

            var response = await _client.SendAsync(request);
            var responseString = await response.Content.ReadAsStringAsync();
            var responseJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseString);

            if (Convert.ToBoolean(responseJson["result"]))
            {
                // For a positive result, value is a nested object held as a JObject; ToString
                // turns it back into JSON text so it can be read as LicenseData, of which only
                // Product.Code is used.
                var jsonData = responseJson["value"].ToString();

                LicenseData data = JsonConvert.DeserializeObject<LicenseData>(jsonData);

                var prodcode = data.Product.Code;

                // If the write fails, the caller gets CreateFile's error text instead of "active",
                // even though the server returned a positive result.
                var (isCreated, errorValue) = CreateFile(orderCode, prodcode);

                if(isCreated)
                {
                    return ("active");
                }
                else
                {
                    return (errorValue);
                }
            }
            else
            {
                return responseJson["value"].ToString();
            }

        }

        public class Product
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Code { get; set; }
            public string DownloadLink { get; set; }
            public decimal Price { get; set; }
            public int Category { get; set; }
            public string SalesSite { get; set; }
        }

        /// <summary>
        /// Target for the nested value object; a field is filled only when a JSON key matches its
        /// property name.
        /// </summary>
        public class LicenseData
        {
            public int ID { get; set; }
            public string SaleCode { get; set; }
            public DateTime Created { get; set; } 
            public string CustomerEmail { get; set; }
            public string CustomerName { get; set; }
            public int Status { get; set; }
            public Product Product { get; set; }
            public string MacAddress { get; set; }
            public decimal Amount { get; set; }
            public DateTime MailedOn { get; set; } 
            public bool UpdateNotify { get; set; }
            public bool ListOptIn { get; set; }
            public string Via { get; set; }
            public string CCustCC { get; set; }
            public string State { get; set; }
            public string ActivationCode { get; set; }
            public string CustIPAddr { get; set; }
            public string PhCountry { get; set; }
            public string PhNumber { get; set; }
            public DateTime UpdatedOn { get; set; }
            public string Tag { get; set; }
            public int Validity { get; set; }
            public DateTime EndDate { get; set; }

        }

        private bool IsInternetConnected()
        {
            return true;
        }

        /// <summary>
        /// Writes saleCode and prodcode as two lines joined by "\n", so "S1" and "P1" become
        /// "S1\nP1", replacing any existing file. The path uses a literal folder name rather than
        /// APP_NAME, so the file is not under the folder GetAppDataPath returns. Failures to create
        /// the folder or write the file are logged and returned as (false, message) instead of
        /// thrown. A sale code containing a newline would split into the wrong parts when read
        /// back.
        /// </summary>
        public (bool, string) CreateFile(string saleCode, string prodcode)
        {
            string userappPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string aesKeyFilePath = Path.Combine(userappPath, Globals.COMPANY_NAME, "Tarantula", Globals.DATA_FOLDER, "Tarantula.dat");

            string directory = Path.GetDirectoryName(aesKeyFilePath);
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error creating directory: " + ex.Message);
                    return (false, ex.Message);
                }
            }

            try
            {
                string content = saleCode + "\n" + prodcode;
                File.WriteAllText(aesKeyFilePath, content);
                return (true, "Success");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error writing to file: " + ex.Message);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Returns (sale confirmed, product code, sale code, flag); the flag is false only when
        /// IsInternetConnected returns false. A missing, empty or one-line file gives (false, "",
        /// "", true). Any exception, from reading the file or from IsSaleExists, is caught, and its
        /// message comes back in the second element with false first, so read the second element as
        /// a product code only after checking the first.
        /// </summary>
        public async Task<(bool,string,string,bool)> IsHaveLicense()
        {
            try
            {
                if (!IsInternetConnected())
                {
                    return (false, "","",false); // Internet is not connected
                }

                string saleCode = string.Empty;
                string userappPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string aesKeyFilePath = Path.Combine(
           userappPath,
           Globals.COMPANY_NAME,
           "Tarantula",
           Globals.DATA_FOLDER,
           "Tarantula.dat"
       );
                if (!File.Exists(aesKeyFilePath))
                {
                    return (false, "","",true);
                }

                saleCode = File.ReadAllText(aesKeyFilePath);

                if (!string.IsNullOrEmpty(saleCode))
                {
                    // For example, "S1\nP1\n" becomes "S1\nP1" and splits into "S1" and "P1"; any
                    // lines past the second are ignored.
                    saleCode = saleCode.Trim(); // Trim to remove any leading/trailing whitespace

                    // Split the content to get the SaleCode and ProdCode
                    string[] parts = saleCode.Split('\n');
                    if (parts.Length >= 2)
                    {
                        saleCode = parts[0];
                        string ProdCode = parts[1];
                        // Check if the sale exists
                        bool exists = await IsSaleExists(saleCode);
                        return (exists, ProdCode, saleCode, true);
                    }
                    else
                    {
                        return (false, "", "", true); // Parts do not have the expected number of entries
                    }
                }
                else
                {
                    return (false, "", "", true); // SaleCode is empty
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message, "", true);
            }
        }

        /// <summary>
        /// Returns false without reading the body when the status code is not a success; otherwise
        /// it returns the converted result field. Network errors, or a body without result, throw
        /// to the caller, where IsHaveLicense catches them.
        /// </summary>
        private async Task<bool> IsSaleExists(string orderCode)
        {
            var values = new List<KeyValuePair<string, string>>
    {
        new KeyValuePair<string, string>("secret", SECRET),
        new KeyValuePair<string, string>("salecode", orderCode)
    };

            var content = new FormUrlEncodedContent(values);

            var request = new HttpRequestMessage(HttpMethod.Post, Spider.RemoteHosts.Url(BaseURLExist))
            {
                Content = content
            };

            HttpResponseMessage response = await _client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                var responseJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseString);

                if (Convert.ToBoolean(responseJson["result"]))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


    }
}

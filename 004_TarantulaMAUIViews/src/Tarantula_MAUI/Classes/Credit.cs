/*
 * Wraps a remote credit service for one licence code. Each call sends the sale code and secret as
 * form-encoded fields to an endpoint under BASEURL, then reads a JSON reply whose "value" holds
 * the payload. The four calls look up the member, add credits, renew credits and read the credit
 * history. They share one HttpClient and the sale code fixed at construction, and no call needs
 * another to have run first. Replies are read through dynamic JSON access, so a missing or
 * mistyped field fails at run time rather than at compile time.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Tarantula_MAUI.Classes
{
    public class Credit
    {
        public string BASEURL = "https://seo-credits.example";
        public string SECRET = "YOUR_API_SECRET";
       
        /// <summary>
        /// One client per Credit object, reused by every request this object sends.
        /// </summary>
        HttpClient _client = new HttpClient();

        /// <summary>
        /// Sent as the "licence" field of every request.
        /// </summary>
        public string SaleCode = string.Empty;
       
        public Credit(string saleCode)
        {
            SaleCode = saleCode;
        }

        /// <summary>
        /// Returns (member, message, success). When the reply's result flag is true, the member is
        /// filled from "value" and the message is "Success". Otherwise the member is null and the
        /// message is the server's "value" text. Network and parsing exceptions reach the caller
        /// unchanged.
        /// </summary>
        public async Task<(Member, string, bool)> GetMemberDetails()
        {
            try
            {
                Member member = new Member();
                var parameters = new List<KeyValuePair<string, string>>()
                 {
                     new KeyValuePair<string, string>("licence", SaleCode),
                     new KeyValuePair<string, string>("secret", SECRET)
                 };

                var content = new FormUrlEncodedContent(parameters);
                // The endpoint address is built from BASEURL and passed through
                // Spider.RemoteHosts.Url before sending.
                var request = new HttpRequestMessage(HttpMethod.Get, Spider.RemoteHosts.Url($"{BASEURL}/api/getmember")) { Content = content };
                var response = await _client.SendAsync(request);
                // The HTTP status is not checked here, so the reply's result flag alone decides
                // which tuple comes back.
                var responseBody = await response.Content.ReadAsStringAsync();
                dynamic dResult = JsonConvert.DeserializeObject(responseBody);
                if (Convert.ToBoolean(dResult["result"]) == true)
                {
                    member.Name = dResult["value"]["name"].ToString();
                    member.Email = dResult["value"]["email"].ToString();
                    member.ID = Convert.ToInt32(dResult["value"]["id"]);
                    member.Credit = Convert.ToInt32(dResult["value"]["credit"]);
                    return (member, "Success", true);
                }
                else
                {
                    return (null, dResult["value"].ToString(), false);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Filled only by GetMemberDetails. Credit holds the credit count the server reports for
        /// the member.
        /// </summary>
        public class Member
        {
            public int ID;
            public string Name { get; set; }
            public string Email { get; set; }
            public int Credit { get; set; }
        }

        /// <summary>
        /// Returns true only when the status is a success code and the reply's result flag is true.
        /// Any other status, or a false flag, gives false. The amount is sent as its decimal text,
        /// so 5 becomes "5".
        /// </summary>
        public async Task<bool> AddCredit(int credit,string creditSource)
        {

            var parameters = new List<KeyValuePair<string, string>>()
             {
                     new KeyValuePair<string, string>("licence", SaleCode),
                     new KeyValuePair<string, string>("secret", SECRET),
                     new KeyValuePair<string, string>("credits", credit.ToString()),
                     new KeyValuePair<string, string>("creditSource", creditSource)
             };

            var content = new FormUrlEncodedContent(parameters);
            var request = new HttpRequestMessage(HttpMethod.Post, Spider.RemoteHosts.Url($"{BASEURL}/api/addcredit")) { Content = content };
            var response = await _client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                dynamic dResult = JsonConvert.DeserializeObject(responseBody);
                if (Convert.ToBoolean(dResult["result"]) == true)
                    return true;              
            }

            return false;
        }

        /// <summary>
        /// Returns an empty list when the status is not a success code or "value" is null. The
        /// reply's result flag is not read, so the list holds whatever entries "value" contains.
        /// </summary>
        public async Task<List<CreditResult>> GetCreditHistory()
        {
            List<CreditResult> credits = new List<CreditResult>();
            var parameters = new List<KeyValuePair<string, string>>()
             {
                 new KeyValuePair<string, string>("licence", SaleCode),
                 new KeyValuePair<string, string>("secret", SECRET)
             };

            var content = new FormUrlEncodedContent(parameters);
            var request = new HttpRequestMessage(HttpMethod.Post, Spider.RemoteHosts.Url($"{BASEURL}/api/getcredithistory")) { Content = content };
            var response = await _client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                dynamic dResult = JsonConvert.DeserializeObject(responseBody);

                if (dResult["value"] != null)
                {
                    foreach (var item in dResult["value"])
                    {
                        CreditResult credit = new CreditResult();
                        credit.Id = item.id;
                        credit.MemberId = item.memberId;
                        // Only creditType 2 maps to CreditUse. Any other value, such as 1, 3 or a
                        // missing field, becomes CreditPurchase.
                        if (item.creditType == 2)
                            credit.CreditType = CreditType.CreditUse;
                        else
                            credit.CreditType = CreditType.CreditPurchase;
                        credit.CreditSource = item.creditSource;
                        credit.Credits = item.credits;
                        // The date field is converted with Convert.ToDateTime, so text the
                        // conversion cannot read throws, and the exception leaves the method.
                        credit.Date = Convert.ToDateTime(item.date);
                        credits.Add(credit);
                    }                 
                }                
            }
            
            return credits;
        }

        /// <summary>
        /// The numeric values match the creditType codes compared in GetCreditHistory.
        /// </summary>
        public enum CreditType
        {
            CreditPurchase = 1,
            CreditUse = 2
        }

        public class CreditResult
        {
            public int Id;
            public int MemberId;
            public CreditType CreditType;
            public string CreditSource;
            public int Credits;
            public DateTime Date;
        }

        /// <summary>
        /// Sends only the licence and secret fields. Returns true only when the status is a success
        /// code and the reply's result equals true, and false otherwise.
        /// </summary>
        public async Task<bool> AddRenewCredit()
        {

            var parameters = new List<KeyValuePair<string, string>>()
             {
                     new KeyValuePair<string, string>("licence", SaleCode),
                     new KeyValuePair<string, string>("secret", SECRET),
             };

            var content = new FormUrlEncodedContent(parameters);
            var request = new HttpRequestMessage(HttpMethod.Post, Spider.RemoteHosts.Url($"{BASEURL}/api/renewcredit")) { Content = content };
            var response = await _client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                dynamic dResult = JsonConvert.DeserializeObject(responseBody);
                if (dResult["result"] == true)
                return true;
            }

            return false;
        }
    }
}

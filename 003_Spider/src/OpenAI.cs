using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using TarantulaDb;
using static TarantulaDb.AIKeywordsManager;
using static TarantulaDb.LinkManager;
using static TarantulaDb.RewriteKeywordsManager;

namespace Spider
{

    public class OpenAI
    {
        private readonly HttpClient _client = Globals.Client;
        public SpiderDb Db;
        public ApiSettings ApiSettings;
        public bool IsEnded;

        public OpenAI(SpiderDb DataBase, ApiSettings apiSettings)
        {
            Db = DataBase;
            ApiSettings = apiSettings;
        }

        /// <summary>
        /// No member has the value 0, so default(ActionEnum) matches no prompt.
        /// </summary>
        public enum ActionEnum
        {
            GetKeywords = 1,
            Re_WriteKeywords = 2
        }
        public async Task<string> AskAI(ActionEnum action, Link link)
        {
            string quesiton = action switch
            {
                ActionEnum.GetKeywords => "Identify the SEO kewyords that the following html link is targeting and return them. Return 3 or more kewyords in comma seprated form. Do not include any explanation. The link of the HTML page is below. \n" + link.Url,
                ActionEnum.Re_WriteKeywords => $"Analyze the article on this link {link.Url} and re-write it. " +
                $"Improve the quality whenever you can. Retain the tone and the basic information provided. " +
                $"If you can add relevant information, add it. Write an article which is similar in length to the sample provided." +
                $" Return only the article. Do not return any explanations or greetings.",
                _ => string.Empty
            };

            // An action with no prompt, such as the default value 0, sends nothing and returns
            // empty.
            if (!string.IsNullOrEmpty(quesiton))
            {
                var content = new
                {
                    model = "gpt-3.5-turbo",
                    messages = new[]
                        {
                        new { role = "user", content = quesiton }
                    },
                    temperature = 0.7
                };

                StringContent cs = new StringContent(JsonConvert.SerializeObject(content), System.Text.Encoding.UTF8, "application/json");

                // The key goes on this request only, not on the shared Globals.Client.
                var request = new HttpRequestMessage(HttpMethod.Post, "https://api.openai.com/v1/chat/completions") { Content = cs };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "YOUR_OPENAI_API_KEY");
                var response = await _client.SendAsync(request);

                // A failed status returns empty without reading the body, and nothing is stored.
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var json = JToken.Parse(responseBody);
                    var choices = json["choices"];

                    foreach (var item in choices)
                    {
                        // Each choice overwrites the previous one, so only the last choice's text
                        // is kept. A request asks for one completion, so this is normally the
                        // single answer.
                        responseBody = item["message"]["content"].ToString();
                    }
                    if (!string.IsNullOrEmpty(responseBody))
                    {
                        // Actions are compared by name. Only Re_WriteKeywords goes to
                        // RewriteKeywords, and every other action is saved as AIKeywords.
                        if (action.ToString().Equals(ActionEnum.Re_WriteKeywords.ToString()))
                        {
                            SaveReWriteKeywords(responseBody, link);
                        }
                        else
                        {
                            SaveKeywords(responseBody, link);
                        }
                        // A non-empty result means the answer was also saved. Empty means nothing
                        // was stored.
                        return responseBody;
                    }
                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        void SaveKeywords(string answer, Link link)
        {
            if (!string.IsNullOrEmpty(answer))
            {
                AIKeywords aIKeywords = new AIKeywords();
                aIKeywords.LinkId = link.Id;
                aIKeywords.Keywords = answer;
                Db.AIKeywords.Insert(aIKeywords);
            }
        }
        void SaveReWriteKeywords(string answer, Link link)
        {
            if (!string.IsNullOrEmpty(answer))
            {
                RewriteKeyword aIKeywords = new RewriteKeyword();
                aIKeywords.LinkId = link.Id;
                aIKeywords.RewriteKeywords = answer;
                Db.RewriteKeywords.Insert(aIKeywords);
            }
        }

        public List<AIKeywords> GetKeywordsFromDb()
        {
            // Once IsEnded is set, callers get an empty list instead of the stored rows.
            if (!IsEnded)
            {
                return Db.AIKeywords.Gets().ToList();
            }
            else
            {
                return new List<AIKeywords>();
            }
        }
        public List<RewriteKeyword> GetRewriteKeywordsFromDb()
        {
            if (!IsEnded)
            {
                return Db.RewriteKeywords.Gets().ToList();
            }
            else
            {
                return new List<RewriteKeyword>();
            }
        }
    }
}

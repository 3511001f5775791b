/*
 * Downloads a site's robots.txt and turns its User-agent groups into a per-agent map of allowed
 * and disallowed path patterns. The constructor builds the robots.txt address from the base URL.
 * GetRobot fetches the text, follows at most one 301 or 302 redirect, and returns "emptydata" when
 * no successful response arrives. ParseRobotTxt then fills BotDataDictionary, which callers read
 * afterwards; neither method calls the other.
 */
using System.Text.RegularExpressions;

namespace Spider
{
    public class Robot
    {
        /// <summary>
        /// Outer key is the agent name; inner key true holds Allow patterns and false holds
        /// Disallow patterns, each list in file order.
        /// </summary>
        public Dictionary<string, Dictionary<bool, List<string>>> BotDataDictionary { get; set; }
        private HttpClient _client = Globals.Client;
        private string RobotUrl { get; set; } = string.Empty;
        public Robot(string baseUrl)
        {
            RobotUrl = new Uri(new Uri(baseUrl), $"robots.txt").AbsoluteUri;
            BotDataDictionary = new Dictionary<string, Dictionary<bool, List<string>>>();
        }

        public async Task<string> GetRobot()
        {
            using (var response = await _client.GetAsync(RobotUrl))
            {
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return content;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Found || //302
                       response.StatusCode == System.Net.HttpStatusCode.Moved) //301
                {
                    // Overwriting RobotUrl keeps the redirect target for any later call; a second
                    // redirect is not followed.
                    RobotUrl = response.Headers.Location.ToString();

                    var response2 = await _client.GetAsync(RobotUrl);
                    if (response2.IsSuccessStatusCode)
                    {
                        var content = await response2.Content.ReadAsStringAsync();
                        return content;
                    }
                    return "emptydata";
                }
                return "emptydata";
            }
        }
        public void ParseRobotTxt(string robotTxt)
        {
            string[] lines = robotTxt.Split('\n');
            string currentUserAgent = "";
            List<string> currentAgents = new List<string>();
            bool inAgentLines = false;
            bool start = false;
            foreach (string allLines in lines)
            {
                string trimmedLine = allLines.Trim();
                if (!string.IsNullOrWhiteSpace(trimmedLine))
                {
                    if (trimmedLine.StartsWith("User-agent:", StringComparison.OrdinalIgnoreCase))
                    {
                        currentUserAgent = trimmedLine.Substring("User-agent:".Length).Trim();
                        start = true;
                        // Consecutive User-agent lines pile up in currentAgents so they share the
                        // rules that follow; once a rule line has been seen, the next User-agent
                        // line starts a fresh group.
                        if (!inAgentLines)
                        {
                            currentAgents.Clear();
                        }
                        if (!currentAgents.Contains(currentUserAgent))
                        {
                            currentAgents.Add(currentUserAgent);
                        }
                        inAgentLines = true;
                        // Naming an agent again replaces its map, so rules from an earlier group
                        // for that agent are lost.
                        BotDataDictionary[currentUserAgent] = new Dictionary<bool, List<string>>();
                    }
                    else
                    {
                        // The pattern needs at least one character after the colon, so a bare
                        // "Disallow:" records nothing.
                        Match match = Regex.Match(trimmedLine, "^(Allow|Disallow):\\s*(.+)$", RegexOptions.IgnoreCase);
                        // Any Allow or Disallow line, an empty one too, ends the run of
                        // User-agent lines that share the rules below them.
                        if (Regex.IsMatch(trimmedLine, "^(Allow|Disallow):", RegexOptions.IgnoreCase))
                        {
                            inAgentLines = false;
                        }
                        // Without start, rules appearing before any User-agent line would index
                        // agents never added to the dictionary.
                        if (match.Success && start)
                        {
                            string directive = match.Groups[1].Value.ToLower();
                            string pattern = match.Groups[2].Value.Trim();
                            bool canAllow = directive.Equals("allow", StringComparison.OrdinalIgnoreCase);
                            foreach (string agent in currentAgents)
                            {
                                if (!BotDataDictionary[agent].ContainsKey(canAllow))
                                {
                                    BotDataDictionary[agent][canAllow] = new List<string>();
                                }
                                BotDataDictionary[agent][canAllow].Add(pattern);
                            }
                        }
                    }
                }
            }

        }
    }
}

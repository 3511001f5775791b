/*
 * Holds process-wide settings and a single shared HttpClient that the static constructor
 * configures once, plus small helpers for file names, URL encoding and embedded resources.
 * Credential starts unset; the Google Analytics login code fills it in, and the report calls read
 * it later.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using Google.Apis.Auth.OAuth2;

namespace Spider;

internal static class Globals
{
    public static string RobotName = "TARANTULA SEO SPIDER";

    #region Usefull settings

    public const string OpenAiApiUrl = "https://api.openai.com/v1/chat/completions";
    public const string OpenAiApiKey = "YOUR_API_KEY";

    #endregion

    #region File and Directory

    public const string DATA_PATH = "Data";

    #endregion

    #region http Client

    public static HttpClientHandler _clientHandler;
    public static HttpClient Client;
    
    #endregion

    public static UserCredential Credential { get; set; }

    static Globals()
    {
        // Configure the HTTP client
        _clientHandler = new HttpClientHandler();
        // All requests through Client share this one cookie container, so cookies set by one
        // response are sent with later requests.
        _clientHandler.UseCookies = true;
        _clientHandler.CookieContainer = new CookieContainer();
        // Redirects are not followed: callers get the 3xx response itself and must read its
        // Location header if they want the target.
        _clientHandler.AllowAutoRedirect = false;


        // The client wraps the handler above, so every request made through Client uses its cookie
        // and redirect settings.
        Client = new HttpClient(_clientHandler);
        Client.DefaultRequestHeaders.Add("User-Agent", RobotName);
        Client.Timeout = TimeSpan.FromSeconds(30);
    }

    public static string GetAppPath()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    public static string GetValidFilename(string fileName)
    {
        // Each character the current platform forbids in file names becomes '_'. For example,
        // "a/b" gives "a_b".
        foreach (var c in Path.GetInvalidFileNameChars()) fileName = fileName.Replace(c, '_');
        return fileName;
    }

    /// <summary>
    /// These are extension methods on string, so they can be called as url.UrlDecode().
    /// </summary>
    public static string UrlDecode(this string url)
    {
        return WebUtility.UrlDecode(url);
    }

    public static string UrlEncode(this string url)
    {
        return WebUtility.UrlEncode(url);
    }

    public static string GetResourceFile(string fileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        // The resource name is the assembly name, then ".Data.", then fileName, so the file must
        // be embedded from the Data folder. A missing resource throws ApplicationException instead
        // of returning null.
        using var stream =
            assembly.GetManifestResourceStream($"{assembly.GetName().Name}.Data.{fileName}") ??
            throw new ApplicationException("Could not load embedded resource");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}

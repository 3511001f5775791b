/*
 * Static yes-or-no checks on URL strings, plus a test that a string parses as an absolute http or
 * https address.
 */
using System.Text;
using System.Web;

namespace Spider;

public static class Utility
{
    /// <summary>
    /// In UTF-8, any character above U+007F takes more than one byte, which makes the byte count
    /// exceed the length.
    /// </summary>
    public static bool HasNonACII(string str) =>
        !(Encoding.UTF8.GetByteCount(str) == str.Length);
    public static bool HasUnderscores(string str) => str.IndexOf('_') > 0;
    public static bool HasUppercase(string str) => str != str.ToLower();
    public static bool HasDoubleSlash(string str) => str.IndexOf("//") >= 0;
    /// <summary>
    /// Decoding first makes %20 and + count as spaces.
    /// </summary>
    public static bool HasSpace(string str) => HttpUtility.UrlDecode(str).IndexOf(' ') >= 0;
    public static bool Over115Chars(string str) => str.Length > 115;
    public static bool HasParameters(string str)
    {
        if (str.Split('?').Length > 1)
            return true;
        return false;
    }

    public static bool HasCorrectUrlFormate(string str) =>
    Uri.TryCreate(str, UriKind.Absolute, out Uri? uriResult)
    && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
}

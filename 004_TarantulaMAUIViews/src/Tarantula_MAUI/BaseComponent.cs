using Microsoft.AspNetCore.Components;

namespace Tarantula_MAUI
{
    /// <summary>
    /// Base of every view: Term looks a translation key up in the app's language data.
    /// </summary>
    public class BaseComponent : ComponentBase
    {
        public string Term(string key)
        {
            return Globals.Belrolia.Term(key);
        }
    }
}

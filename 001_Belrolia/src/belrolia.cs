/*
 * Loads translation tables from JSON files embedded in the assembly and looks up terms by JSON
 * path, falling back first to English and then to the term text itself. The constructor parses
 * both tables up front, so later lookups only query the in-memory objects.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;

namespace Belrolia
{
    public class Belrolia
    {
        public string CurLang { get; set; }
        public JObject Terms { get; set; }
        public JObject EngTerms { get; set; }

        public Belrolia(string langCode)
        {
            CurLang = langCode;
            Terms = LoadLanguage(langCode);
            // For "en" both properties share one parsed object, so English is loaded only once.
            if (langCode != "en")
            {
                EngTerms = LoadLanguage("en");
            }
            else
            {
                EngTerms = Terms;
            }
        }

        public string Term(string term)
        {
            try
            {
                // The term is a JSON path, so "menu.open" reads the nested "open" key under
                // "menu"; any exception from the lookup also falls back to English.
                var t = Terms!.SelectToken(term);
                if (t != null)
                {
                    return t.ToString();
                }
                else
                {
                    return EngTerm(term);
                }
            }
            catch
            {
                return EngTerm(term);
            }
        }

        public string EngTerm(string term)
        {
            var t = EngTerms!.SelectToken(term);
            if (t != null)
            {
                return t.ToString();
            }
            else
            {
                // Returning the key unchanged means an untranslated term shows its path instead of
                // failing.
                return term;
            }
        }

        private string GetResourceFile(string fileName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The resource name is the fixed prefix plus the file name, e.g. "de.json".
            using (Stream stream = assembly.GetManifestResourceStream($"Belrolia.Data.Langs.{fileName}")!)
            {
                if (stream == null)
                {
                    throw new ApplicationException("Could not load embedded resource");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private JObject LoadLanguage(string langCode)
        {
            return JObject.Parse(GetResourceFile($"{langCode}.json"));
        }

        private string GetResourceFileData(string resName)
        {
            var exeAssembly = Assembly.GetExecutingAssembly();
            var exeFilePath = Path.GetDirectoryName(exeAssembly.Location)!;
            // Reads the file from a data/langs folder beside the assembly on disk instead of from
            // embedded resources.
            var resFile = Path.Combine(exeFilePath, "data", "langs", resName);
            return File.ReadAllText(resFile);
        }
    }
}

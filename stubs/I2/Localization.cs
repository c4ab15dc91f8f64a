// Stands in for I2 Localization (I2.Loc): terms read from Resources/I2Languages for the system language.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // language name -> term -> text
        static Dictionary<string, Dictionary<string, string>> languages;

        // The term's text in Application.systemLanguage, else in English; null for an unknown term.
        public static string GetTranslation(string term)
        {
            if (languages == null)
                languages = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(Resources.Load<TextAsset>("I2Languages").text);
            string text;
            if (languages.TryGetValue(Application.systemLanguage.ToString(), out Dictionary<string, string> terms) && terms.TryGetValue(term, out text))
                return text;
            return languages["English"].TryGetValue(term, out text) ? text : null;
        }
    }

    // Sets the Text on its GameObject to the primary term's text; the secondary term names the font.
    public class Localize : MonoBehaviour
    {
        public string SecondaryTerm;

        public void SetTerm(string primary, string secondary)
        {
            SecondaryTerm = secondary;
            GetComponent<Text>().text = LocalizationManager.GetTranslation(primary);
        }
    }

    public static class ScriptLocalization
    {
        public static string freeCoin { get { return LocalizationManager.GetTranslation("freeCoin"); } }
        public static string watch { get { return LocalizationManager.GetTranslation("watch"); } }
        public static string removeAdTitle { get { return LocalizationManager.GetTranslation("removeAdTitle"); } }
        public static string coin { get { return LocalizationManager.GetTranslation("coin"); } }
    }
}

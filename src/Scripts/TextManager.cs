/*
 * Resolves display text by dropping a leading asterisk marker and turning double hashes into
 * newlines, and applies this to every Text component the engine finds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire
{
    public static class TextManager
    {
        public static string GetLanguageISO()
        {
            return "en";
        }

        public static string GetString(string text)
        {
            if (string.IsNullOrEmpty(text) || text[0] != '*')
            {
                return text;
            }
            // For example, "*Hi##there" gives "Hi" and "there" on two lines.
            return text.Substring(1).Replace("##", "\n");
        }

        public static void TranslateAllFoundTexts()
        {
            foreach (Text text in Object.FindObjectsOfType<Text>())
            {
                text.text = GetString(text.text);
            }
        }
    }
}

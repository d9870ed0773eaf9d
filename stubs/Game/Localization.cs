// Stand-in for the game's localization: a word table that replaces each $key in a text.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance;

    readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    /// <summary>
    /// The key is given without its leading '$'.
    /// </summary>
    public void AddWord(string key, string text)
    {
        m_words[key] = text;
    }

    /// <summary>
    /// Replaces each $key found in the table and leaves the rest of the text as it is.
    /// </summary>
    public string Localize(string text)
    {
        return Regex.Replace(
            text,
            @"\$(\w+)",
            match => m_words.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
    }
}

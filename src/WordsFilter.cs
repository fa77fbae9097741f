/*
 * Masks every listed word found in a text with one '*' per character and passes the masked copy to
 * the callback. On first use, the word list is read from a Resources text asset; each line is
 * trimmed, blank lines are dropped, and the words are grouped in a dictionary by their first
 * character. At each position of the text, only the words starting with that character are
 * compared, case-sensitively.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Masks the words of the list in Resources/WordsFilter with '*', one star a character. The words
/// are grouped by their first character.
/// </summary>
public static class WordsFilter
{
    static Dictionary<char, WordGroup> _groups;

    static void Load()
    {
        _groups = new Dictionary<char, WordGroup>();
        foreach (string line in Tools.SplitTextWithLines(Resources.Load<TextAsset>("WordsFilter").text))
        {
            string word = line.Trim();
            if (word.Length == 0)
            {
                continue;
            }
            WordGroup group;
            if (!_groups.TryGetValue(word[0], out group))
            {
                group = new WordGroup();
                _groups.Add(word[0], group);
            }
            group.Add(word);
        }
    }

    public static void DoFiter(string text, Action<string> callBack)
    {
        if (_groups == null)
        {
            Load();
        }
        char[] result = text.ToCharArray();
        for (int i = 0; i < text.Length; i++)
        {
            WordGroup group;
            if (!_groups.TryGetValue(text[i], out group))
            {
                continue;
            }
            for (int j = 0; j < group.Count(); j++)
            {
                string word = group.GetWord(j);
                // This compares at most word.Length characters from i, so a word longer than the
                // rest of the text never matches, which keeps i + k in range. Stars go into a
                // separate array, so overlapping matches are all masked.
                if (string.CompareOrdinal(text, i, word, 0, word.Length) == 0)
                {
                    for (int k = 0; k < word.Length; k++)
                    {
                        result[i + k] = '*';
                    }
                }
            }
        }
        callBack(new string(result));
    }
}

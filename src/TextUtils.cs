using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace evmevo
{
    //Contains functions for bolding, adding colour to Text, find newlines counts in text and escape tags in text.
    internal static class TextUtils  // Utilities for dealing with text and logging within Unity.
    {
        //Bold given text to a <b> tag.
        public static string MakeBold(string input)
        {
            return "<b>" + input + "</b>";
        }

        //Add color only tags to the given text. Starts with <color=#RRGGBBAA?\> and ends with </color>
        public static string SetColor(string input, Color color)
        {
            string hex = ColorUtility.ToHtmlStringRGBA(color);
            return string.Format("<color=#{0}>{1}</color>", hex, input);
        }

        //Get line count in text.
        public static int GetLineCount(string text)
        {
            MatchCollection matches = Regex.Matches(text, "\n");
            int count = matches.Count + 1; // #newlines = 2, #Text lines = 3
            return count;
        }

        //Escape any <> tokens in the text.
        public static string EscapeTags(string input)
        {
            return input.Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}

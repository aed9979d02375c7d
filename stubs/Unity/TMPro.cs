// Stand-in for TextMesh Pro (TMPro): text components that hold their text and style, and a font
// asset whose characters the host sets. Nothing is rendered.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_FontAsset : Object
    {
        // Host side: the characters the font has.
        public string characters { get; set; } = "";

        // Answers from `characters` alone; there are no fallbacks and nothing is added.
        public bool HasCharacters(string text, out uint[] missingCharacters, bool searchFallbacks,
            bool tryAddCharacter)
        {
            var have = new HashSet<uint>(CodePoints(characters ?? ""));
            var missing = new List<uint>();
            foreach (var c in CodePoints(text ?? ""))
                if (!have.Contains(c) && !missing.Contains(c)) missing.Add(c);
            missingCharacters = missing.ToArray();
            return missing.Count == 0;
        }

        static IEnumerable<uint> CodePoints(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                bool pair = char.IsSurrogatePair(s, i);
                yield return (uint)(pair ? char.ConvertToUtf32(s, i++) : s[i]);
            }
        }
    }

    public class TMP_Text : Graphic
    {
        string _text = "";

        public string text { get => _text; set => _text = value ?? ""; }
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public bool richText = true;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
    }

    public class TextMeshProUGUI : TMP_Text { }
}

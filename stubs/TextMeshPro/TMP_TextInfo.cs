// Plain stand-in of TextMeshPro (TMPro): the parsed characters and vertex colours of a text, for running the
// project's code outside Unity.
using UnityEngine;

namespace TMPro
{
    /// <summary>One character info per shown char; all glyphs use material 0, so meshInfo has one entry.</summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_MeshInfo[] meshInfo;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        /// <summary>Index of the char in the source text (tags included).</summary>
        public int index;
        /// <summary>False for whitespace, which has no vertices.</summary>
        public bool isVisible;
        public int materialReferenceIndex;
        /// <summary>First of the char's four vertices in meshInfo[materialReferenceIndex].colors32.</summary>
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }
}

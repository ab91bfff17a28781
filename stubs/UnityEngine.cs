// Stand-in for the Unity engine: only the members that Hauntlet uses, so the code builds and runs
// without Unity.
using System;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>Only aliased by the instruction files; nothing is logged.</summary>
    public static class Debug
    {
    }

    public class TextAsset
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}

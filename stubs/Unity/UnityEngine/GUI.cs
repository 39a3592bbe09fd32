// Stand-in for the editor's API: UnityEngine's immediate-mode GUI, drawn as text on standard
// output. Each control prints its label and value and reads a new value from standard input; an
// empty line keeps the old value.
using System;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public string tooltip;

        public GUIContent(string text = "", string tooltip = null)
        {
            this.text = text;
            this.tooltip = tooltip;
        }
    }

    public class GUIStyle
    {
        public readonly string name;
        public GUIStyle(string name) { this.name = name; }
    }

    public class GUILayoutOption { }

    /// <summary>The text-mode drawing shared by the GUI stand-ins.</summary>
    internal static class TextGUI
    {
        internal static int disabledDepth;
        internal static int indentLevel;

        internal static void Print(string text)
        {
            Console.WriteLine(new string(' ', 2 * indentLevel) + text);
        }

        /// <summary>Prints the control and returns the typed line, or null to keep the value.</summary>
        internal static string Ask(string label, object current)
        {
            if (disabledDepth > 0)
            {
                Print($"{label}: {current} (disabled)");
                return null;
            }
            Print($"{label}: {current}");
            Console.Write(new string(' ', 2 * indentLevel) + "> ");
            var line = Console.In.ReadLine();
            Console.WriteLine();
            return string.IsNullOrEmpty(line) ? null : line.Trim();
        }

        internal static T Edit<T>(string label, T current, Func<string, T> parse)
        {
            var line = Ask(label, current);
            if (line == null) return current;
            T value;
            try { value = parse(line); }
            catch (FormatException) { Print($"'{line}' is not a valid value; kept {current}"); return current; }
            if (!Equals(value, current)) GUI.changed = true;
            return value;
        }

        internal static bool ParseBool(string s)
        {
            switch (s.ToLowerInvariant())
            {
                case "y": case "yes": case "true": case "1": return true;
                case "n": case "no": case "false": case "0": return false;
            }
            throw new FormatException();
        }
    }

    public static class GUI
    {
        public static bool changed;

        public static void FocusControl(string name) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption MinWidth(float width) { return new GUILayoutOption(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) { TextGUI.Print(text); }

        /// <summary>Answer y to press the button.</summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return TextGUI.Edit($"[{text}] press? (y/N)", false, TextGUI.ParseBool);
        }
    }
}

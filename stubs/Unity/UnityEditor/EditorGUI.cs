// Stand-in for the editor's API: the editor GUI controls, drawn as text through UnityEngine's
// text-mode GUI stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public enum MessageType { None, Info, Warning, Error }

    public static class EditorStyles
    {
        public static readonly GUIStyle boldLabel = new GUIStyle("boldLabel");
        public static readonly GUIStyle miniButton = new GUIStyle("miniButton");
        public static readonly GUIStyle helpBox = new GUIStyle("helpBox");
    }

    public static class EditorGUIUtility
    {
        /// <summary>
        /// The icon argument is ignored and the content has no image in this stub, unlike the
        /// editor's TrTextContent, which puts the icon into the GUIContent it returns.
        /// </summary>
        public static GUIContent TrTextContent(string text, string tooltip = null, Texture icon = null)
        {
            return new GUIContent(text, tooltip);
        }
    }

    public static class EditorGUI
    {
        private static readonly Stack<bool> s_ChangeStack = new Stack<bool>();

        public static int indentLevel
        {
            get { return TextGUI.indentLevel; }
            set { TextGUI.indentLevel = value; }
        }

        public static void BeginChangeCheck()
        {
            s_ChangeStack.Push(GUI.changed);
            GUI.changed = false;
        }

        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed = s_ChangeStack.Pop() || changed;
            return changed;
        }

        /// <summary>Controls drawn inside the scope show their value but take no input.</summary>
        public class DisabledScope : IDisposable
        {
            private readonly bool m_Disabled;

            public DisabledScope(bool disabled)
            {
                m_Disabled = disabled;
                if (m_Disabled) TextGUI.disabledDepth++;
            }

            public void Dispose()
            {
                if (m_Disabled) TextGUI.disabledDepth--;
            }
        }
    }

    public static class EditorGUILayout
    {
        public static void LabelField(GUIContent label, GUIStyle style, params GUILayoutOption[] options) { TextGUI.Print(label.text); }
        public static void LabelField(string label, GUIStyle style, params GUILayoutOption[] options) { TextGUI.Print(label); }

        public static void HelpBox(string message, MessageType type, bool wide) { TextGUI.Print($"[{type}] {message}"); }

        public static string DelayedTextField(string text, params GUILayoutOption[] options) { return TextGUI.Edit("", text, s => s); }
        public static string TextField(GUIContent label, string text) { return TextGUI.Edit(label.text, text, s => s); }
        public static bool Toggle(GUIContent label, bool value) { return TextGUI.Edit(label.text, value, TextGUI.ParseBool); }
        public static int IntField(GUIContent label, int value) { return TextGUI.Edit(label.text, value, int.Parse); }

        /// <summary>Lists the options by number; type a number to select one.</summary>
        public static int Popup(GUIContent label, int selectedIndex, GUIContent[] displayedOptions)
        {
            var names = string.Join(", ", displayedOptions.Select((o, i) => $"{i}={o.text}"));
            return TextGUI.Edit($"{label.text} ({names})", selectedIndex, s =>
            {
                int index = int.Parse(s);
                if (index < 0 || index >= displayedOptions.Length) throw new FormatException();
                return index;
            });
        }
    }
}

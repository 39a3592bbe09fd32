/*
 * Adds a Lumin section to the editor's external-tools preferences for typing or browsing to the
 * SDK folder. ReadPreferences loads the path from the user build settings into a field,
 * ShowExternalApplications edits only that field, and WritePreferences stores it back.
 */
using UnityEditor;
using UnityEditor.Lumin;
using UnityEditor.Modules;
using UnityEngine;
using UnityEngine.Scripting;

namespace UnityEditor.Lumin
{
  internal class LuminPreferenceWindowExtension : IPreferenceWindowExtension
  {
    public static readonly GUIContent kSdkWarningMsg = EditorGUIUtility.TrTextContent("Lumin SDK not found");
    private string m_LuminSdkPath = string.Empty;

    public void ReadPreferences()
    {
      this.m_LuminSdkPath = UserBuildSettings.SDKPath;
    }

    public void WritePreferences()
    {
      UserBuildSettings.SDKPath = this.m_LuminSdkPath;
    }

    public bool HasExternalApplications()
    {
      return true;
    }

    public void ShowExternalApplications()
    {
      EditorGUILayout.LabelField(EditorGUIUtility.TrTextContent("Lumin"), EditorStyles.boldLabel);
      GUILayout.BeginHorizontal();
      GUILayout.Label("SDK", GUILayout.MinWidth(30f));
      // The delayed field hands back typed text only when editing ends. A typed path is kept even
      // if it is invalid, and only the error box below flags it.
      this.m_LuminSdkPath = EditorGUILayout.DelayedTextField(this.m_LuminSdkPath);
      if (GUILayout.Button("Browse", EditorStyles.miniButton))
      {
        string path = EditorUtility.OpenFolderPanel("Lumin SDK Location", this.m_LuminSdkPath, "");
        if (!string.IsNullOrEmpty(path))
        {
          GUI.FocusControl(null);
          // A browsed folder replaces the path only if it differs and passes SDK.IsPathValid; an
          // invalid choice is silently ignored.
          if (string.Compare(this.m_LuminSdkPath, path) != 0 && SDK.IsPathValid(path))
            this.m_LuminSdkPath = path;
        }
      }
      GUILayout.EndHorizontal();
      // The error box is drawn on every pass while the current path is invalid, including the
      // initial empty path.
      if (SDK.IsPathValid(this.m_LuminSdkPath))
        return;
      EditorGUILayout.HelpBox(kSdkWarningMsg.text, MessageType.Error, true);
    }
  }
}

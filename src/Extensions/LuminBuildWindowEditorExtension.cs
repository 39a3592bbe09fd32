/*
 * Draws the Lumin options in the build window and writes each edit straight into
 * UserBuildSettings. The constructor captures the installed variations once, so variations
 * installed later appear only after a new instance is made. ShowPlatformBuildOptions draws the
 * debuggable toggle, the native debugger port and an SDK path error. It shows the variation popup
 * only when the development checkbox is hidden. Picking a variation also sets
 * EditorUserBuildSettings.development. ShowInternalPlatformBuildOptions adds the unpackaged build
 * toggles.
 */
using System.Collections.Generic;

using UnityEditor.Lumin.Utils;
using UnityEditor.Modules;
using UnityEngine;

using static UnityEditor.EditorGUILayout;
using static UnityEditor.EditorGUIUtility;

namespace UnityEditor.Lumin.Extensions {

  internal class LuminBuildWindowEditorExtension : DefaultBuildWindowExtension {
    public static readonly GUIContent kSdkWarningMsg = TrTextContent("The Lumin SDK has not been configured. Please set the Lumin SDK path in the External Tools section of the Preferences menu.");
    private static readonly GUIContent m_BuildTypeString = TrTextContent("Build Type");
    /// <summary>
    /// Parallel arrays filled together in the constructor: label i belongs to key i. Both are empty
    /// when no variation directory exists.
    /// </summary>
    private readonly LuminBuildVariation[] m_VariationKeys = null;
    private readonly GUIContent[] m_VariationStrings = null;

    public LuminBuildWindowEditorExtension () {
      var installedVariations = new List<LuminBuildVariation>();
      var guiContents = new List<GUIContent>();

      foreach (var variation in BuildHelper.GetInstalledVariations()) {
        installedVariations.Add(variation);
        guiContents.Add(TrTextContent(variation.ToString()));
      }

      m_VariationKeys = installedVariations.ToArray();
      m_VariationStrings = guiContents.ToArray();
    }

    public override void ShowPlatformBuildOptions () {
      // While development is on, the toggle is disabled and the stored value is forced back to
      // true after drawing, so a development build always stays debuggable.
      using (new EditorGUI.DisabledScope(UserBuildSettings.isDevelopmentBuild)) {
        UserBuildSettings.isPackageDebuggable = EditorGUILayout.Toggle(new GUIContent("Debuggable Package", "Allow package to be debugged / profiled"), UserBuildSettings.isPackageDebuggable);
        if (UserBuildSettings.isDevelopmentBuild) {
          // If it's a development build, we always want to be debuggable. 
          UserBuildSettings.isPackageDebuggable = true;
        }
      }

      UserBuildSettings.launchWithDebugger = EditorGUILayout.Toggle(new GUIContent("Attach Native Debugger", "User must run gdb and connect to the port specified below"), UserBuildSettings.launchWithDebugger);
      // The port field stays visible and keeps its value while the debugger is off; it is only
      // disabled.
      using (new EditorGUI.DisabledScope(!UserBuildSettings.launchWithDebugger)) {
        ++EditorGUI.indentLevel;
        UserBuildSettings.debugPort = EditorGUILayout.IntField(new GUIContent("Listen on Port", "Listen port for the debugger"), UserBuildSettings.debugPort);
        --EditorGUI.indentLevel;
      }

      if (!SDK.IsPathValid(UserBuildSettings.SDKPath)) EditorGUILayout.HelpBox(kSdkWarningMsg.text, MessageType.Error, true);
      // The base check returns false only for source builds, so there the variation popup takes
      // the place of the development checkbox.
      if (!ShouldDrawDevelopmentPlayerCheckbox()) {
        ShowBuildVariations();
      }
    }

    private void ShowBuildVariations () {
      if (m_VariationKeys.Length == 0) {
        EditorGUILayout.LabelField("No Lumin Player Variations appear to be installed!", EditorStyles.helpBox);
      } else {
        int selectedIndex = System.Array.IndexOf(m_VariationKeys, UserBuildSettings.buildVariation);
        selectedIndex = EditorGUILayout.Popup(m_BuildTypeString, selectedIndex == -1 ? 0 : selectedIndex, m_VariationStrings);
        UserBuildSettings.buildVariation = m_VariationKeys[selectedIndex];

        // Any variation other than Release turns development on, keeping the global flag in step
        // with the popup.
        EditorUserBuildSettings.development = !(UserBuildSettings.buildVariation == LuminBuildVariation.Release);
      }
    }

    public override void ShowInternalPlatformBuildOptions () {
      GUILayout.FlexibleSpace();

      UserBuildSettings.copyUnpackagedPlayer = EditorGUILayout.Toggle(new GUIContent("Unpackaged Build", "Place build contents next to the application package"), UserBuildSettings.copyUnpackagedPlayer);

      // The Mabu file option can only be changed while unpackaged builds are enabled.
      using (new EditorGUI.DisabledScope(!UserBuildSettings.copyUnpackagedPlayer)) {
        UserBuildSettings.copyMabuPackageFile = EditorGUILayout.Toggle(new GUIContent("Unpackaged Mabu File", "Place Mabu file in unpackaged folder"), UserBuildSettings.copyMabuPackageFile);
      }
    }

    public override bool ShouldDrawDevelopmentPlayerCheckbox () { return !Unsupported.IsSourceBuild(); }
    public override bool ShouldDrawForceOptimizeScriptsCheckbox () { return true; }
    public override bool ShouldDrawScriptDebuggingCheckbox () { return true; }
  }
}

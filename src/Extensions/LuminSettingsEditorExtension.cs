/*
 * Draws the Lumin publishing section of the Player Settings window: package signing, the signing
 * certificate with a Browse button and an error while it is not a valid pair, the icon model and
 * portal folders, and whether the app is a channel app. Each edit is stored straight into
 * PlayerSettings.Lumin.
 */
using UnityEditor.Lumin.Utils;
using UnityEditor.Modules;
using UnityEngine;

using static UnityEditor.EditorGUIUtility;

namespace UnityEditor.Lumin.Extensions {
  internal class LuminSettingsEditorExtension : DefaultPlayerSettingsEditorExtension {
    private static readonly GUIContent kCertificateInvalidMsg = TrTextContent("No valid certificate found: the .cert and .privkey files must both exist.");

    public override bool HasPublishSection () { return true; }

    public override void PublishSectionGUI () {
      PlayerSettings.Lumin.signPackage = EditorGUILayout.Toggle(TrTextContent("Sign Package"), PlayerSettings.Lumin.signPackage);

      GUILayout.BeginHorizontal();
      PlayerSettings.Lumin.certificatePath = EditorGUILayout.TextField(TrTextContent("Certificate"), PlayerSettings.Lumin.certificatePath);
      if (GUILayout.Button("Browse", EditorStyles.miniButton)) {
        string path = EditorUtility.OpenFilePanel("Lumin Certificate", PlayerSettings.Lumin.certificatePath, "cert");
        if (!string.IsNullOrEmpty(path)) PlayerSettings.Lumin.certificatePath = path;
      }
      GUILayout.EndHorizontal();
      if (!BuildHelper.HasValidCertificate()) EditorGUILayout.HelpBox(kCertificateInvalidMsg.text, MessageType.Error, true);

      PlayerSettings.Lumin.iconModelFolderPath = EditorGUILayout.TextField(TrTextContent("Icon Model Folder"), PlayerSettings.Lumin.iconModelFolderPath);
      PlayerSettings.Lumin.iconPortalFolderPath = EditorGUILayout.TextField(TrTextContent("Icon Portal Folder"), PlayerSettings.Lumin.iconPortalFolderPath);
      PlayerSettings.Lumin.isChannelApp = EditorGUILayout.Toggle(TrTextContent("Channel App"), PlayerSettings.Lumin.isChannelApp);
    }
  }
}

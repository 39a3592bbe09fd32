/*
 * Plugin importer extension for Lumin that exposes no per-platform properties, places Lumin
 * plugins in a "Lumin" folder under their file name, and finds plugins that share a file name.
 * CheckFileCollisions groups every Lumin plugin importer by file name in a dictionary. It logs one
 * error for each earlier plugin with the same name and reports whether any was found.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEditor.Lumin.Utils;
using UnityEditor.Modules;
using UnityEngine;

using static UnityEditor.EditorGUIUtility;

namespace UnityEditor.Lumin.Extensions {
  internal class LuminPluginImporterExtension : DefaultPluginImporterExtension {
    public LuminPluginImporterExtension () : base(GetProperties()) { }

    private struct PluginInfo {
      public readonly string assetName;
      public readonly string assetPath;

      public PluginInfo (string buildTargetName, PluginImporter plugin) {
        assetPath = plugin.assetPath;
        assetName = Path.GetFileName(plugin.assetPath);
      }

      /// <summary>
      /// Compares only file names, with case-sensitive string equality, so "a.so" and "A.so" do not
      /// conflict.
      /// </summary>
      public bool ConflictsWith (PluginInfo other) {
        return assetName == other.assetName;
      }
    }

    private static Property[] GetProperties () {
      return new Property[0];
    }

    public override void OnPlatformSettingsGUI (PluginImporterInspector inspector) {
      // Properties are refreshed lazily on the first draw. hasModified is set when any property's
      // GUI reports a change.
      if (!propertiesRefreshed) RefreshProperties(inspector);
      EditorGUI.BeginChangeCheck();
      foreach (Property property in properties) {
        property.OnGUI(inspector);
      }
      if (EditorGUI.EndChangeCheck()) hasModified = true;
    }

    public override string CalculateFinalPluginPath (string platformName, PluginImporter imp) {
      BuildTarget target = BuildPipeline.GetBuildTargetByName(platformName);

      switch (target) {
      case BuildTarget.Lumin:
        // For example, "Assets/Plugins/libfoo.so" maps to "Lumin/libfoo.so" for Lumin, and to
        // "libfoo.so" for every other target.
        return Path.Combine("Lumin", Path.GetFileName(imp.assetPath));
      default:
        return Path.GetFileName(imp.assetPath);
      }
    }

    public override bool CheckFileCollisions (string buildTargetName) {
      bool collisionFound = false;

      Dictionary<string, List<PluginInfo>> plugins = new Dictionary<string, List<PluginInfo>>();

      // Scans the importers for Lumin whatever buildTargetName is passed.
      foreach (PluginImporter plugin in PluginImporter.GetImporters(BuildTarget.Lumin)) {
        List<PluginInfo> existingPlugins;
        var pluginInfo = new PluginInfo(buildTargetName, plugin);

        // Each list holds plugins of one name, so every earlier entry conflicts. Three same-named
        // plugins log 0, 1 and then 2 errors, 3 in all.
        if (plugins.TryGetValue(pluginInfo.assetName, out existingPlugins)) {
          foreach (var existing in existingPlugins) {
            if (!pluginInfo.ConflictsWith(existing)) continue;
            Debug.LogError(String.Format("Found plugins with same names and architectures, {0} and {1}. Delete the duplicate.", pluginInfo.assetPath, existing.assetPath));
            collisionFound = true;
          }
        } else plugins[pluginInfo.assetName] = existingPlugins = new List<PluginInfo>();
        existingPlugins.Add(pluginInfo);
      }
      return collisionFound;
    }
  }
}

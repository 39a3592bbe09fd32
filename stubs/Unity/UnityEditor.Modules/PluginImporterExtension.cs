// Stand-in for the editor's API: the plug-in importer's platform extension, its property list and
// the inspector it draws in.
using UnityEngine;

namespace UnityEditor.Modules
{
    public class PluginImporterInspector
    {
        public readonly PluginImporter[] importers;
        public PluginImporterInspector(params PluginImporter[] importers) { this.importers = importers; }
    }

    /// <summary>
    /// Unity's interface also declares ResetValues, HasModified, Apply, OnEnable and OnDisable.
    /// This stub keeps only three members.
    /// </summary>
    public interface IPluginImporterExtension
    {
        void OnPlatformSettingsGUI(PluginImporterInspector inspector);
        string CalculateFinalPluginPath(string buildTargetName, PluginImporter imp);
        bool CheckFileCollisions(string buildTargetName);
    }

    public class DefaultPluginImporterExtension : IPluginImporterExtension
    {
        /// <summary>One platform setting of a plug-in, drawn as a text field.</summary>
        public class Property
        {
            public readonly GUIContent name;
            public string value;

            public Property(GUIContent name, string value)
            {
                this.name = name;
                this.value = value;
            }

            public virtual void OnGUI(PluginImporterInspector inspector) { value = EditorGUILayout.TextField(name, value); }
        }

        protected Property[] properties;
        protected bool propertiesRefreshed;
        protected bool hasModified;

        public DefaultPluginImporterExtension(Property[] properties) { this.properties = properties; }

        protected virtual void RefreshProperties(PluginImporterInspector inspector) { propertiesRefreshed = true; }

        public virtual void OnPlatformSettingsGUI(PluginImporterInspector inspector) { }
        public virtual string CalculateFinalPluginPath(string buildTargetName, PluginImporter imp) { return imp.assetPath; }
        public virtual bool CheckFileCollisions(string buildTargetName) { return false; }
    }
}

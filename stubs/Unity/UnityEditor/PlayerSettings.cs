// Stand-in for the editor's API: player, preference and build settings, kept in
// ProjectSettings/ProjectSettings.txt, Library/EditorPrefs.txt and
// Library/EditorUserBuildSettings.txt.
namespace UnityEditor
{
    /// <summary>
    /// Each property reads or writes one key of its settings file on every access, with nothing
    /// cached, so values survive between runs. Lumin options use keys prefixed with Lumin.,
    /// application identifiers get the group name appended, and EditorUserBuildSettings joins the
    /// platform and setting names with a dot.
    /// </summary>
    public static class PlayerSettings
    {
        internal static readonly SettingsFile s_File = new SettingsFile("ProjectSettings/ProjectSettings.txt");

        public static string productName
        {
            get { return s_File.Get("productName"); }
            set { s_File.Set("productName", value); }
        }

        /// <summary>The identifier of the active build target group, which here is always Lumin.</summary>
        public static string applicationIdentifier
        {
            get { return GetApplicationIdentifier(BuildTargetGroup.Lumin); }
            set { SetApplicationIdentifier(BuildTargetGroup.Lumin, value); }
        }

        public static string GetApplicationIdentifier(BuildTargetGroup targetGroup)
        {
            return s_File.Get("applicationIdentifier." + targetGroup, "com.Company.ProductName");
        }

        public static void SetApplicationIdentifier(BuildTargetGroup targetGroup, string identifier)
        {
            s_File.Set("applicationIdentifier." + targetGroup, identifier);
        }

        public static class Lumin
        {
            public static bool signPackage
            {
                get { return s_File.GetBool("Lumin.signPackage"); }
                set { s_File.SetBool("Lumin.signPackage", value); }
            }

            public static string certificatePath
            {
                get { return s_File.Get("Lumin.certificatePath"); }
                set { s_File.Set("Lumin.certificatePath", value); }
            }

            public static string iconModelFolderPath
            {
                get { return s_File.Get("Lumin.iconModelFolderPath"); }
                set { s_File.Set("Lumin.iconModelFolderPath", value); }
            }

            public static string iconPortalFolderPath
            {
                get { return s_File.Get("Lumin.iconPortalFolderPath"); }
                set { s_File.Set("Lumin.iconPortalFolderPath", value); }
            }

            public static bool isChannelApp
            {
                get { return s_File.GetBool("Lumin.isChannelApp"); }
                set { s_File.SetBool("Lumin.isChannelApp", value); }
            }
        }
    }

    public static class EditorPrefs
    {
        private static readonly SettingsFile s_File = new SettingsFile("Library/EditorPrefs.txt");

        public static string GetString(string key, string defaultValue = "") { return s_File.Get(key, defaultValue); }
        public static void SetString(string key, string value) { s_File.Set(key, value); }
    }

    public static class EditorUserBuildSettings
    {
        private static readonly SettingsFile s_File = new SettingsFile("Library/EditorUserBuildSettings.txt");

        public static bool development
        {
            get { return s_File.GetBool("development"); }
            set { s_File.SetBool("development", value); }
        }

        public static string GetPlatformSettings(string platformName, string name) { return s_File.Get(platformName + "." + name); }
        public static void SetPlatformSettings(string platformName, string name, string value) { s_File.Set(platformName + "." + name, value); }
    }
}

// Stand-in for the editor's API: UnityEngine's application, logging and exception types.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, LinuxEditor,
    }

    public static class Application
    {
        /// <summary>The project's Assets folder; the project is the current directory.</summary>
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets"); } }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsEditor;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXEditor;
                return RuntimePlatform.LinuxEditor;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public class UnityException : Exception
    {
        public UnityException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class Object { }

    public class Texture : Object { }
}

namespace UnityEngine.Scripting
{
    /// <summary>Marks code the build must keep.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Lumin
{
    /// <summary>Put on a user type to say that it needs at least this Lumin platform API level.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class UsesLuminPlatformLevelAttribute : Attribute
    {
        public readonly uint platformLevel;
        public UsesLuminPlatformLevelAttribute(uint platformLevel) { this.platformLevel = platformLevel; }
    }

    /// <summary>Put on a user type to say that it needs this Lumin privilege in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class UsesLuminPrivilegeAttribute : Attribute
    {
        public readonly string privilege;
        public UsesLuminPrivilegeAttribute(string privilege) { this.privilege = privilege; }
    }
}

// The rules, branches and error paths the jobs rest on.
using System;
using System.IO;
using UnityEditor;
using UnityEditor.Lumin;
using Xunit;

namespace Lumin.Tests
{
    /// <summary>
    /// Each test builds the sample project through SampleProject.Run and checks one of four things:
    /// the exit code, the console output, entries in the packaged .mpk, or the mldb process list.
    /// Run swaps the process-wide console, so tests must not overlap.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test. The constructor therefore restores the
        /// settings, manifest, scene and output folders before every test, so each test may change
        /// them freely.
        /// </summary>
        public RuleTests() { SampleProject.Reset(); }

        [Fact]
        public void PackageName_TheDefaultIdentifierIsRefusedAndUppercaseIsLowered()
        {
            // The default identifier must fail the build with exit code 1.
            PlayerSettings.SetApplicationIdentifier(BuildTargetGroup.Lumin, "com.Company.ProductName");
            var (code, output) = SampleProject.Run("", "build", "Builds");
            Assert.Equal(1, code);
            Assert.Contains("Cannot create a package with the default Bundle Identifer.", output);

            // The leading space and capitals are accepted with a warning. The last check expects
            // the lowercased name to reach the device.
            PlayerSettings.SetApplicationIdentifier(BuildTargetGroup.Lumin, " Com.Example.Upper");
            (code, output) = SampleProject.Run("", "build", "Builds", "--run");
            Assert.Equal(0, code);
            Assert.Contains("Bundle Identifier must be all lowercase.", output);
            Assert.Contains("com.example.upper", SampleProject.Mldb("ps"));
        }

        [Fact]
        public void Sdk_AMissingSdkStopsTheBuild()
        {
            // With the SDK root empty, the build must stop at SDK validation and never reach the
            // package name check.
            EditorPrefs.SetString("LuminSDKRoot", "");

            // Supplies one empty line on standard input in case a prompt appears.
            var (code, output) = SampleProject.Run("\n", "build", "Builds");

            Assert.Equal(1, code);
            Assert.Contains("Invalid SDK Path", output);
            Assert.DoesNotContain("Validating Package Name", output);
        }

        [Fact]
        public void Device_WithoutOneTheBuildContinuesWithoutDeployingOrAborts()
        {
            // Makes mldb report that no device is connected.
            Environment.SetEnvironmentVariable("MLDB_NO_DEVICE", "1");

            // An empty answer continues the build. The package is still written, but no device
            // state file is created.
            var (code, output) = SampleProject.Run("\n", "build", "Builds", "--run");
            Assert.Equal(0, code);
            Assert.True(File.Exists("Builds/Sample.mpk"));
            Assert.Contains("Would you like to continue the build without deploying?", output);
            Assert.False(File.Exists("MldbState/device.json"));

            (code, output) = SampleProject.Run("Abort Build\n", "build", "Builds", "--run");
            Assert.Equal(1, code);
            Assert.Contains("Aborting build and run procedure.", output);
        }

        [Fact]
        public void Mabu_AFailureStopsTheBuildWithItsError()
        {
            // The certificate path does not exist, so mabu fails. The build output must include
            // mabu's own error line as well as the package build message.
            PlayerSettings.Lumin.certificatePath = "Certificates/sample";

            var (code, output) = SampleProject.Run("", "build", "Builds");

            Assert.Equal(1, code);
            Assert.Contains("Package Build: Error running Mabu.", output);
            Assert.Contains("mabu: error: certificate not found: Certificates/sample", output);
        }

        [Fact]
        public void Signing_AnUnsignedBuildAndRunStopsBeforeInstalling()
        {
            // With signing off, build and run still returns 0. It shows the signing dialog and
            // installs nothing, so mldb ps prints an empty string.
            PlayerSettings.Lumin.signPackage = false;

            var (code, output) = SampleProject.Run("\n", "build", "Builds", "--run");

            Assert.Equal(0, code);
            Assert.Contains("[Dialog] Signing Failure", output);
            // The .mabu/build entry inside the package records it as unsigned.
            Assert.Contains("unsigned", SampleProject.ReadEntry("Builds/Sample.mpk", ".mabu/build"));
            Assert.Equal("", SampleProject.Mldb("ps"));
        }

        [Fact]
        public void Manifest_AHigherLevelIsKeptAndChannelAppsGetTheHubType()
        {
            // Raising min_api_level from 1 to 6 checks that a level above the computed one is
            // kept, not overwritten.
            File.WriteAllText("Assets/Plugins/Lumin/manifest.xml", File.ReadAllText("Assets/Plugins/Lumin/manifest.xml").Replace("ml:min_api_level=\"1\"", "ml:min_api_level=\"6\""));
            PlayerSettings.Lumin.isChannelApp = true;

            Assert.Equal(0, SampleProject.Run("", "build", "Builds").code);

            var manifest = SampleProject.ReadEntry("Builds/Sample.mpk", "manifest.xml");
            Assert.Contains("ml:min_api_level=\"6\"", manifest);
            Assert.Contains("ml:type=\"COMPONENT_TYPE_HUB_IMMERSIVE_APP\"", manifest);
        }

        [Fact]
        public void Manifest_TwoFullscreenComponentsFailTheBuild()
        {
            var text = File.ReadAllText("Assets/Plugins/Lumin/manifest.xml");
            // Cuts out the first whole component element, from its opening tag through its closing
            // tag, so it can be duplicated into a second component.
            var component = text.Substring(text.IndexOf("<component"), text.IndexOf("</component>") + "</component>".Length - text.IndexOf("<component"));
            File.WriteAllText("Assets/Plugins/Lumin/manifest.xml", text.Replace(component, component + component));

            var (code, output) = SampleProject.Run("", "build", "Builds");

            Assert.Equal(1, code);
            Assert.Contains("The manifest.xml file contained unexpected or deprecated content.", output);
        }

        [Fact]
        public void Requirements_WithNoAttributedTypeInUseTheDefaultsAndEngineTypePrivilegesStand()
        {
            // A scene with only an empty GameObject leaves no attributed type in use, so the
            // default minimum level of 2 applies.
            File.WriteAllText("Assets/Scenes/Main.unity", "--- !u!1 &1\nGameObject:\n  m_Name: Empty\n");
            // A script that uses the Microphone API must add the AudioCaptureMic privilege.
            File.WriteAllText("Assets/Scripts/Recorder.cs", "public class Recorder { public int Count() { return UnityEngine.Microphone.devices.Length; } }");

            // The finally deletes the script because Reset restores only three files and a few
            // folders, not Assets/Scripts.
            try { Assert.Equal(0, SampleProject.Run("", "build", "Builds").code); }
            finally { File.Delete("Assets/Scripts/Recorder.cs"); }

            var manifest = SampleProject.ReadEntry("Builds/Sample.mpk", "manifest.xml");
            Assert.Contains("ml:min_api_level=\"2\"", manifest);
            Assert.DoesNotContain("CameraCapture", manifest);
            Assert.Contains("ml:name=\"AudioCaptureMic\"", manifest);
        }

        [Fact]
        public void Deploy_AnUnpackagedBuildPlacesThePlayerFilesBesideThePackage()
        {
            // With both options on, the player files and the .package file are copied into a
            // folder named after the identifier, inside the output folder.
            UserBuildSettings.copyUnpackagedPlayer = true;
            UserBuildSettings.copyMabuPackageFile = true;

            Assert.Equal(0, SampleProject.Run("", "build", "Builds").code);

            Assert.True(File.Exists("Builds/com.example.sample_unpackaged/Player.elf"));
            Assert.True(File.Exists("Builds/com.example.sample_unpackaged/libil2cpp.so"));
            Assert.True(File.Exists("Builds/com.example.sample_unpackaged/Data/level0"));
            Assert.True(File.Exists("Builds/com.example.sample_unpackaged/com.example.sample.package"));
        }
    }
}

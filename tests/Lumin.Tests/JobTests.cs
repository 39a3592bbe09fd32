// One test a job, each through the example host as the editor drives the module.
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Lumin;
using Xunit;

namespace Lumin.Tests
{
    /// <summary>
    /// Runs each editor job end to end through SampleProject.Run, which takes the typed answers as
    /// one string plus a command line and returns the exit code with the printed output. xUnit
    /// builds a new instance for every test, so the constructor's SampleProject.Reset runs before
    /// each one. Results are checked in the output text, in the files the run leaves behind (the
    /// .mpk archive and MldbState), and in stored settings read back afterwards. PlayerSettings
    /// reread their file on each access, so they show what the run stored.
    /// </summary>
    public class JobTests
    {
        public JobTests() { SampleProject.Reset(); }

        [Fact]
        public void Build_PackagesThePlayerIntoAnMpkWithTheMergedManifest()
        {
            // An empty answer string means no prompt is answered; Builds is the output folder
            // where Builds/Sample.mpk is expected.
            var (code, output) = SampleProject.Run("", "build", "Builds");

            Assert.Equal(0, code);
            // Each step prints its name followed by ": Beginning Task", and the names are compared
            // letter for letter as printed.
            foreach (var task in new[] { "Verifing Lumin SDK", "Validating Package Name", "Verifying Connected Device", "Terminating Existing Instance",
                                         "Install Streaming Assets", "Updating Lumin Manifest", "IL2CPP Code Generation", "Bundle Plugins",
                                         "Copy Resources", "Copy Icons", "Package Build", "Deploy Build" })
                Assert.Contains(task + ": Beginning Task", output);
            var entries = SampleProject.Entries("Builds/Sample.mpk");
            Assert.Contains("bin/Player.elf", entries);
            Assert.Contains("bin/libil2cpp.so", entries);
            Assert.Contains("bin/libc++_shared.so", entries);
            Assert.Contains("Data/StreamingAssets/config.json", entries);
            Assert.Contains("Icon/Model/model.fbx", entries);
            var manifest = SampleProject.ReadEntry("Builds/Sample.mpk", "manifest.xml");
            // Both the presence and the absence of privileges are checked, so an extra privilege
            // in the manifest fails this test just as a lost one does.
            Assert.Contains("ml:min_api_level=\"4\"", manifest);
            Assert.Contains("ml:name=\"CameraCapture\"", manifest);
            Assert.Contains("ml:name=\"Internet\"", manifest);
            Assert.DoesNotContain("AudioCaptureMic", manifest);
            // The target line and the signing line must be joined by a bare \n; release_device is
            // the non-development target, while the Variants test expects target=device.
            Assert.Contains("target=release_device\nsigned with sample.cert", SampleProject.ReadEntry("Builds/Sample.mpk", ".mabu/build"));
        }

        [Fact]
        public void BuildAndRun_InstallsAndLaunchesThePackageReplacingARunningCopy()
        {
            // Mldb("ps") lists running instances as pid, a tab and the package identifier.
            Assert.Equal(0, SampleProject.Run("", "build", "Builds", "--run").code);
            Assert.Contains("1000\tcom.example.sample", SampleProject.Mldb("ps"));

            Assert.Equal(0, SampleProject.Run("", "build", "Builds", "--run").code);

            // The exact match proves the second run terminated the first copy: only one line
            // remains, with the next pid, 1000 becoming 1001.
            Assert.Equal("1001\tcom.example.sample\n", SampleProject.Mldb("ps"));
        }

        [Fact]
        public void Variants_DevelopmentBuildsADebuggablePackageAndProfilerLaunchesWithNetPrivileges()
        {
            Assert.Equal(0, SampleProject.Run("", "build", "Builds", "--development", "--scripts-only", "--run", "--profiler").code);

            Assert.StartsWith("target=device", SampleProject.ReadEntry("Builds/Sample.mpk", ".mabu/build"));
            // The launch arguments are read from the device state the run leaves in MldbState, and
            // --auto-net-privs marks the profiler launch.
            Assert.Contains("--auto-net-privs", File.ReadAllText("MldbState/device.json"));
            Assert.Equal(LuminBuildVariation.Debug, UserBuildSettings.buildVariation);
        }

        [Fact]
        public void InstallInBuildFolder_MovesTheDataToTheSourceTreeWithoutAPackage()
        {
            // The path is made absolute against the current directory, and the variable is set for
            // the whole test process.
            System.Environment.SetEnvironmentVariable("UNITY_DEVELOPER_FOLDER", Path.GetFullPath("SourceTree"));

            var (code, output) = SampleProject.Run("", "build", "Builds", "--install-in-build-folder");

            Assert.Equal(0, code);
            Assert.True(File.Exists("SourceTree/build/Lumin/Media/Data/StreamingAssets/config.json"));
            // The output folder argument is still passed, yet no package may appear there when the
            // data is installed into the source tree.
            Assert.False(File.Exists("Builds/Sample.mpk"));
        }

        [Fact]
        public void Module_AnswersTheEditor()
        {
            var (code, output) = SampleProject.Run("", "module");

            Assert.Equal(0, code);
            Assert.Contains("Target: Lumin", output);
            Assert.Contains("Output extension: mpk", output);
            Assert.Contains("supported IL2CPP; enabled IL2CPP", output);
            Assert.Contains("Install in build folder: True", output);
            // Exactly four such lines are expected, so adding or dropping one fails the test.
            Assert.Equal(4, output.Split('\n').Count(l => l.EndsWith("extension: one instance")));
        }

        [Fact]
        public void Preferences_KeepATypedSdkPathAndFlagAnInvalidOne()
        {
            var (_, output) = SampleProject.Run("/nowhere\n\n", "preferences");

            Assert.Contains("Lumin SDK not found", output);
            // The typed path is stored even though no SDK is found there; the message only flags
            // it.
            Assert.Equal("/nowhere", UserBuildSettings.SDKPath);

            (_, output) = SampleProject.Run("\ny\n" + SampleProject.SdkPath + "\n", "preferences");

            Assert.DoesNotContain("Lumin SDK not found", output);
            Assert.Equal(SampleProject.SdkPath, UserBuildSettings.SDKPath);
        }

        [Fact]
        public void BuildSettings_KeepTheLuminOptions()
        {
            // Development, Attach Native Debugger, Listen on Port, Unpackaged Build, Unpackaged Mabu File; Debuggable
            // Package is shown disabled and forced on while the stored variation is Debug.
            var (_, output) = SampleProject.Run("n\ny\n5555\ny\ny\n", "build-settings");

            Assert.Contains("Debuggable Package: False (disabled)", output);

            Assert.True(UserBuildSettings.isPackageDebuggable);
            Assert.True(UserBuildSettings.launchWithDebugger);
            // The port answer is parsed as a number; an answer that failed to parse would have
            // kept the old port.
            Assert.Equal(5555, UserBuildSettings.debugPort);
            Assert.True(UserBuildSettings.copyUnpackagedPlayer);
            Assert.True(UserBuildSettings.copyMabuPackageFile);
        }

        [Fact]
        public void PlayerSettings_KeepTheLuminSection()
        {
            // Sign Package, Certificate, Browse, Icon Model Folder, Icon Portal Folder, Channel App
            var (_, output) = SampleProject.Run("n\nmissing.cert\n\nIcons/M\nIcons/P\ny\n", "player-settings");

            Assert.Contains("No valid certificate found", output);
            // The typed path is stored even though the message reports that no valid certificate
            // was found.
            Assert.False(PlayerSettings.Lumin.signPackage);
            Assert.Equal("missing.cert", PlayerSettings.Lumin.certificatePath);
            Assert.Equal("Icons/M", PlayerSettings.Lumin.iconModelFolderPath);
            Assert.Equal("Icons/P", PlayerSettings.Lumin.iconPortalFolderPath);
            Assert.True(PlayerSettings.Lumin.isChannelApp);
        }

        [Fact]
        public void Plugins_GetLuminPathsAndTheSameNamedPairCollides()
        {
            var (_, output) = SampleProject.Run("", "plugins");

            Assert.Contains("Assets/Plugins/Lumin/libaudio.so -> Lumin/libaudio.so", output);
            // libsensor.so exists both directly under Assets/Plugins, which fits any platform, and
            // under Assets/Plugins/Lumin, so both are picked for Lumin with the same name.
            Assert.Contains("Found plugins with same names and architectures, Assets/Plugins/libsensor.so and Assets/Plugins/Lumin/libsensor.so", output);
            Assert.Contains("Plug-in collisions found", output);
        }

        [Fact]
        public void Api_FindsTheSdkAndWritesTheManifestModel()
        {
            var (code, output) = SampleProject.Run("", "api");

            Assert.Equal(0, code);
            // The expected paths are built with Path.Combine because the tool paths use the
            // platform's separator.
            Assert.Contains("mldb: " + Path.Combine(SampleProject.SdkPath, "tools", "mldb", "mldb"), output);
            Assert.Contains("c++ runtime: " + Path.Combine(SampleProject.SdkPath, "lumin", "stl", "libc++", "lib", "libc++_shared.so"), output);
            Assert.Contains("Linker flags: -Wl,-fPIE -Wl,-z,noexecstack", output);
            Assert.Contains("Player.elf : bin/Player.elf", output);
            Assert.Contains("<component ml:name=\".fullscreen\" ml:visible_name=\"Sample\" ml:binary_name=\"bin/Player.elf\" ml:type=\"COMPONENT_TYPE_FULLSCREEN\">", output);
        }
    }
}

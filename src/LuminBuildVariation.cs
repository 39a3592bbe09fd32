/*
 * The Lumin player variations a build can use, and the privileges a Lumin manifest can ask for,
 * each with the name the manifest writes.
 */
using System.ComponentModel;

namespace UnityEditor.Lumin
{
	public enum LuminBuildVariation
	{
		Debug,
		Release,
	}

	public enum LuminPrivilege
	{
		[Description("LowLatencyLightwear")] LowLatencyLightwear,
		[Description("Internet")] Internet,
		[Description("LocalAreaNetwork")] LocalAreaNetwork,
		[Description("PwFoundObjRead")] PwFoundObjRead,
		[Description("AudioCaptureMic")] AudioCaptureMic,
		[Description("CameraCapture")] CameraCapture,
	}
}

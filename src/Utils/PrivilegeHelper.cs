/*
 * Groups privilege values into default, sensitive and reality sets, and reads a privilege's
 * Description attribute through reflection.
 */
using System.ComponentModel;

namespace UnityEditor.Lumin.Utils {
  internal class PrivilegeHelper {
    public static readonly LuminPrivilege[] DefaultPrivileges = { LuminPrivilege.LowLatencyLightwear };
    public static readonly LuminPrivilege[] SensitivePrivileges = { LuminPrivilege.LocalAreaNetwork, LuminPrivilege.PwFoundObjRead };
    public static readonly LuminPrivilege[] RealityPrivileges = { LuminPrivilege.AudioCaptureMic, LuminPrivilege.CameraCapture };

    public static string GetPrivilegeDescription (LuminPrivilege privilege) {
      var type = typeof(LuminPrivilege);
      var memInfo = type.GetMember(privilege.ToString());
      // memInfo[0] is the enum member whose name matches the value.
      var attributes = (DescriptionAttribute[])memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);      
      // Returns "" when the member has no Description attribute.
      return attributes.Length > 0 ? attributes[0].Description : "";
    }
  }
}

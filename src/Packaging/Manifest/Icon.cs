/*
 * Writes the icon element with the fixed folder names Icon/Model and Icon/Portal, the same values
 * ManifestBuilder forces onto custom manifests; Name is not written.
 */
using System.Xml.Linq;

namespace UnityEditor.Lumin.Packaging.Manifest
{
	/// <summary>
	/// For further information about the MagicLeap manifest requirements:
	/// https://developer.magicleap.com/docs/writing-apps/createapk.html#creating-package-and-application-folders
	/// </summary>
	public class Icon : IManifestElement
	{
		public string Name { get; set; }

		public XNode ToManifestXML()
		{
			var node = new XElement("icon",
				ManifestBuilder.CreateAttribute("model_folder", "Icon/Model"),
				ManifestBuilder.CreateAttribute("portal_folder", "Icon/Portal"));
			return node;
		}
	}
}

/*
 * Models the application element of the manifest and writes it as XML with ml: attributes, one
 * uses-privilege child per privilege and one child per component.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEditor.Lumin.Packaging.Manifest
{
	/// <summary>
	/// For further information about the MagicLeap manifest requirements:
	/// https://developer.magicleap.com/docs/writing-apps/createapk.html#creating-package-and-application-folders
	/// </summary>
	public class Application : IManifestElement
	{
		public List<Component> Components { get; set; }

		public HashSet<string> Privileges { get; set; }
		
		public Icon Icon { get; set; }

		public string SDKVersion { get; set; }
		public string VisibleName { get; set; }
		public uint	MinimumPlatformAPILevel { get; set; }

		/// <summary>
		/// The defaults are no components or privileges, no icon, sdk_version 0.1, visible name
		/// MyUnityApp and an API level of 0.
		/// </summary>
		public Application()
		{
			this.Components = new List<Component>();
			this.Privileges = new HashSet<string>();
			this.Icon = null;
			this.SDKVersion = "0.1";
			this.VisibleName = "MyUnityApp";
		}

		/// <summary>
		/// Icon is not written here; icons come only from each Component. Privileges come from a
		/// HashSet, so each one appears only once.
		/// </summary>
		public XNode ToManifestXML()
		{
			XElement manifestElement = new XElement("application",
				ManifestBuilder.CreateAttribute("visible_name", this.VisibleName),
				ManifestBuilder.CreateAttribute("sdk_version", this.SDKVersion),
				ManifestBuilder.CreateAttribute("min_api_level", this.MinimumPlatformAPILevel),
				this.Privileges.Select(p => {  return new XElement("uses-privilege", ManifestBuilder.CreateAttribute("name", p));}),
				this.Components.Select(c => c.ToManifestXML()));
			return manifestElement;
		}
	}
}

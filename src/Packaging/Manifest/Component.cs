/*
 * Models one component element of the manifest, with a name, visible name, binary name, type and a
 * nested icon element.
 */
using System;
using System.Xml.Linq;
using UnityEditor.Lumin.PostProcessor;

namespace UnityEditor.Lumin.Packaging.Manifest
{
	/// <summary>
	/// For further information about the MagicLeap manifest requirements:
	/// https://developer.magicleap.com/docs/writing-apps/createapk.html#creating-package-and-application-folders
	/// </summary>
	public class Component : IManifestElement
	{
		public string BinaryName { get; set; }
		public Icon Icon { get; set; }
		public string Name { get; set; }
		public ComponentType Type { get; set; }
		public string VisibleName { get; set; }

		/// <summary>
		/// Icon must be set, since its ToManifestXML is called without a null check; Type is
		/// written in the enum's string form.
		/// </summary>
		public XNode ToManifestXML()
		{
			var node = new XElement("component",
				ManifestBuilder.CreateAttribute("name", this.Name),
				ManifestBuilder.CreateAttribute("visible_name", this.VisibleName),
				ManifestBuilder.CreateAttribute("binary_name", this.BinaryName),
				ManifestBuilder.CreateAttribute("type", this.Type),
				this.Icon.ToManifestXML());

			return node;
		}
	}
}

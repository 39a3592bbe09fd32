/*
 * Writes the root manifest element: it declares the ml prefix for the same namespace that
 * ManifestBuilder.CreateAttribute uses, adds the package name, version code and version name, and
 * nests the application element.
 */
using System.Xml.Linq;

namespace UnityEditor.Lumin.Packaging.Manifest
{
	/// <summary>
	/// For further information about the MagicLeap manifest requirements:
	/// https://developer.magicleap.com/docs/writing-apps/createapk.html#creating-package-and-application-folders
	/// </summary>
	public class Manifest : IManifestElement
	{
		public Application App { get; set; }
		public string PackageName { get; set; }
		public int VersionCode { get; set; }
		public string VersionName { get; set; }

		/// <summary>
		/// App must be set, since its ToManifestXML is called without a null check.
		/// </summary>
		public XNode ToManifestXML()
		{
			XElement manifestElement = new XElement("manifest",
				new XAttribute(XNamespace.Xmlns + "ml", "magicleap"),
				ManifestBuilder.CreateAttribute("package", this.PackageName),
				ManifestBuilder.CreateAttribute("version_code", this.VersionCode),
				ManifestBuilder.CreateAttribute("version_name", this.VersionName),
				this.App.ToManifestXML());
			return manifestElement;
		}
	}
}

/*
 * A part of the Lumin manifest that writes itself as XML, and the component types a manifest's
 * component can have.
 */
using System.Xml.Linq;

namespace UnityEditor.Lumin.Packaging.Manifest
{
	public interface IManifestElement
	{
		XNode ToManifestXML();
	}

	public enum ComponentType
	{
		COMPONENT_TYPE_FULLSCREEN,
		COMPONENT_TYPE_HUB_IMMERSIVE_APP,
	}
}

/*
 * Produces the staged manifest.xml from the project's custom manifest at
 * Assets/Plugins/Lumin/manifest.xml. WriteManifestToFile copies the custom file once into a
 * temporary path, copies that to the target, clears read-only and merges build values into the
 * target: the package name, product name, API level, the .fullscreen component and required
 * privileges. CleanupTemporaryManifest deletes the temporary copy, so the next build starts again
 * from the custom file. Attributes are created in the ML namespace, which matches the ml prefix
 * declared by Manifest.
 */
using System.Linq;
using System.Xml.Linq;
using UnityEditor.Lumin.Packaging.Manifest;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.Utils;
using UnityEngine;
using Application = UnityEngine.Application;

namespace UnityEditor.Lumin.Packaging
{
    class ManifestBuilder
    {
        /// <summary>
        /// Every ml: attribute read or written here uses this namespace, while the element names
        /// themselves have no namespace.
        /// </summary>
        static readonly XNamespace ML = "magicleap";

        static readonly string CustomManifestPath = PathHelper.Combine(Application.dataPath, "Plugins", "Lumin", "manifest.xml");
        
        static readonly string ManifestFailureError =
            "The manifest.xml file contained unexpected or deprecated content. Please correct the manifest file and try again. \n https://creator.magicleap.com/learn/guides/declare-your-manifest";
        static readonly string MinAPILevelAttributeName = "min_api_level";

		/// <summary>
		/// The path is &lt;project&gt;/Temp/StagingArea/Temp/manifest.xml, with the project folder
		/// taken as the parent of Application.dataPath.
		/// </summary>
		static readonly string ManifestPath = PathHelper.Combine(
			System.IO.Path.GetDirectoryName(Application.dataPath), 
			"Temp",
			"StagingArea", "Temp", "manifest.xml");

		internal static void CleanupTemporaryManifest()
		{
			if (System.IO.File.Exists(ManifestPath))
				System.IO.File.Delete(ManifestPath);
		}


		/// <summary>
		/// Create a xml attribute with the proper namespece for MagicLeap XML packaging files
		/// </summary>
		internal static XAttribute CreateAttribute(string key, object value)
        {
            return new XAttribute(ML + key, value);
        }

        /// <summary>
        /// For each privilege, looks among the direct uses-privilege children for one whose ml:name
        /// equals it, and appends a new element otherwise. The query runs again for each item, so a
        /// privilege listed twice is added only once. A null element or array does nothing.
        /// </summary>
        private static void AddPrivilegesIfMissing(XElement appElement, params string[] privs)
        {
            if (appElement == null || privs == null) return;
            foreach (var priv in privs)
            {
                var existing = appElement.Elements("uses-privilege").Where(n => (string) n.Attribute(ML + "name") == priv);
                if (existing.FirstOrDefault() == null)
                {
                    appElement.Add(new XElement("uses-privilege", CreateAttribute("name", priv)));
                }
            }
        }

        /// <summary>
        /// Any failure inside, including a malformed file or more than one application or icon
        /// element, is rethrown as ManifestBuildFailure carrying ManifestFailureError.
        /// </summary>
        private static void MergeToCustomManifest(PostProcessorContext ctx, string path)
        {
            try
            {
                var doc = XDocument.Load(path);
                //Always add the declaration
                doc.Declaration = new XDeclaration("1.0", "utf-8", null);

                // doc.Element looks only at the root, so the package attribute is set only when
                // the root element is named manifest.
                var manifestElement = doc.Element("manifest");
                if (manifestElement != null)
                {
                    //package should match that defined by the builder
                    manifestElement.SetAttributeValue(ML + "package", ctx.PackageName);
                }

                // Set up the 'application' element
                var appElement = doc.Descendants("application").SingleOrDefault();

                if (appElement != null)
                {
                    // Use the PlayerSettings.productName
                    appElement.SetAttributeValue(ML + "visible_name", PlayerSettings.productName);

                    // min_api_level should match only if empty/not defined use the API level from build
                    var attrib = appElement.Attribute(ML + MinAPILevelAttributeName);
                    // For example, with a build level of 4: a missing value becomes 4, "3" becomes
                    // 4, "6" stays 6, and "abc" becomes 4.
                    if (attrib == null)
                    {
                        appElement.SetAttributeValue((ML + MinAPILevelAttributeName), ctx.PlatformAPILevel);
                    }
                    else
                    {
                        int oldVal;
                        if (int.TryParse(attrib.Value, out oldVal))
                            attrib.Value = System.Math.Max(oldVal, ctx.PlatformAPILevel).ToString();
                        else
                            attrib.Value = ctx.PlatformAPILevel.ToString();
                    }
                }

                // Set up the '.fullscreen' component
                var componentMatches = doc.Descendants("component").Where(node => (string)node.Attribute(ML + "name") == ".fullscreen");
                // Two or more .fullscreen components log an error and throw, and the catch below
                // wraps that exception.
                if (componentMatches.Count() > 1)
                {
                    Debug.LogError("Custom Manifest contained more than one component with name \".fullscreen\". Only one .fullscreen component is allowed.");
                    throw new System.Exception();
                }

                var componentElement = componentMatches.FirstOrDefault();
                if (componentElement != null)
                {
                    componentElement.SetAttributeValue(ML + "name", ".fullscreen");
                    componentElement.SetAttributeValue(ML + "visible_name", PlayerSettings.productName);
                    // This path matches the "bin" package directory that PackageBuildTask gives
                    // Player.elf.
                    componentElement.SetAttributeValue(ML + "binary_name", "bin/Player.elf");
                    // Channel apps get the hub immersive type and all others the fullscreen type;
                    // the enum value is written in its string form.
                    componentElement.SetAttributeValue(ML + "type", (PlayerSettings.Lumin.isChannelApp ? Manifest.ComponentType.COMPONENT_TYPE_HUB_IMMERSIVE_APP : Manifest.ComponentType.COMPONENT_TYPE_FULLSCREEN));

                    // Ensure that icon folder names are correct (we are not currently processing icons)
                    var iconElement = componentElement.Descendants("icon").SingleOrDefault();
                    if (iconElement != null)
                    {
                        iconElement.SetAttributeValue(ML + "model_folder", "Icon/Model");
                        iconElement.SetAttributeValue(ML + "portal_folder", "Icon/Portal");
                    }
                }
                
                // This runs even when no application element was found, in which case nothing is
                // added.
                AddPrivilegesIfMissing(appElement, ctx.RequiredPermissions);

                doc.Save(path);
            }
            catch (System.Exception e)
            {
                throw new ManifestBuildFailure(ManifestFailureError, e);
            }
        }

        /// <summary>
        /// The temporary copy is made only when it is missing, so later calls reuse it until it is
        /// cleaned up. A missing custom manifest makes File.Copy throw outside the try, so that
        /// error is not wrapped.
        /// </summary>
        public static void WriteManifestToFile(PostProcessorContext ctx, string path)
        {
            if (!System.IO.File.Exists(ManifestPath))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ManifestPath));
                System.IO.File.Copy(CustomManifestPath, ManifestPath, overwrite: true);
            }
            // The target is overwritten, and read-only is then cleared so that the merge can save
            // over it.
            System.IO.File.Copy(ManifestPath, path, overwrite: true);
            var attributes = System.IO.File.GetAttributes(path);
            if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
            {
                attributes = attributes & ~System.IO.FileAttributes.ReadOnly;
                System.IO.File.SetAttributes(path, attributes);
            }
            MergeToCustomManifest(ctx, path);
        }
    }
}

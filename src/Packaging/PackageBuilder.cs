/*
 * Collects file mappings and component uses into a Package and writes its text form as UTF-8.
 * PackageBuildTask uses one instance for the file list in assets.comp and another, holding a
 * single USES entry, for the .package file, which may already exist.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEditor.Lumin.Packaging.Mabu;
using UnityEngine;

namespace UnityEditor.Lumin.Packaging
{
	public class PackageBuilder
	{
		private Package _Package = new Package();

		public PackageBuilder AddToPackage(string localFileName, string packageDirectory = null)
		{
			_Package.Datas.Add(new DataFileList.Mapping(localFileName, packageDirectory));
			return this;
		}

		public PackageBuilder UseComponent(string componentName)
		{
			// Quotes names that contain a space: for example, C:/My Project/assets becomes "C:/My
			// Project/assets", while other names pass through unchanged.
			Func<string, string> fixspace = s => (s.IndexOf(" ") == -1) ? s : string.Format("\"{0}\"", s);
			_Package.Uses.Add(fixspace(componentName));
			return this;
		}

		public void WriteToFile(string path, bool addToExisting = false)
		{
			Action<System.IO.Stream, string> writeData = (stream, str) =>
			{
				var data = Encoding.UTF8.GetBytes(str);
				stream.Write(data, 0, data.Length);
			};

			string dir = System.IO.Path.GetDirectoryName(path);
			if (!System.IO.Directory.Exists(dir))
				System.IO.Directory.CreateDirectory(dir);

			string packageText = _Package.ToString();
			// With addToExisting and an existing file, the file is never overwritten. It gains our
			// text when it has no USES line, stays as it is when it already contains our trimmed
			// text, and otherwise throws.
			if (addToExisting && System.IO.File.Exists(path))
			{
				// Read current contents of file
				string currPackage = System.IO.File.ReadAllText(path);

				// If a USES declaration is appended, allow only one
				var usesMatches = Regex.Matches(currPackage, @"(?m)^\s*USES(\.\S+)?\s*=");
				if (usesMatches.Count == 0)
				{
					// No USES declaration yet, append ours
					using (var fp = System.IO.File.AppendText(path))
					{
						fp.Write(_Package.ToString());
					}
				}
				else
				{
					// usesMatches >0 and packageText is different from curr Package then we throw an exception
					if (usesMatches.Count > 0 && !currPackage.Contains(packageText.Trim()))
					{
						throw new Exception("Package file " + path +
						                    " already has a USES declaration! You may not have your own \"USES=\" statement in the .package file. Please remove it and try again.");
					}
				}
			}
			else
			{
				// Overwrite file
				using (var fStream = System.IO.File.Create(path))
				{
					// Without addToExisting, or when the file is absent, the file is created or
					// truncated and filled with the package text.
					writeData(fStream, packageText);
				}
			}
		}
	}

}

/*
 * Lumin compilation extension that leaves the default compilation behaviour unchanged.
 */
using UnityEditor.Modules;

namespace UnityEditor.Lumin
{
	internal class LuminCompilationExtension : DefaultCompilationExtension
	{
		public LuminCompilationExtension()
		{
		}
	}
}

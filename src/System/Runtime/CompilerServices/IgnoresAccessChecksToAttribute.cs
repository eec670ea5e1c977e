/*
 * Declares the attribute the runtime checks by name to skip access checks into a named assembly.
 */
namespace System.Runtime.CompilerServices {
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal sealed class IgnoresAccessChecksToAttribute : Attribute {
		public IgnoresAccessChecksToAttribute(string assemblyName) {
		}
	}
}

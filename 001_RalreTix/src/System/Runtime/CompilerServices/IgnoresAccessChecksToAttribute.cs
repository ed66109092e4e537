using System;

namespace System.Runtime.CompilerServices;

// This class isn't relevant outside of Harmony patches so might as well hide it.

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
	public IgnoresAccessChecksToAttribute(string assemblyName)
	{
	}
}

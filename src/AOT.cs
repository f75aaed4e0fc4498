/*
 * Declares the assembly attribute the .NET runtime reads to let this assembly skip access checks
 * into named assemblies.
 */
namespace System.Runtime.CompilerServices;
#pragma warning disable SA1403
[System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
    internal IgnoresAccessChecksToAttribute(string assemblyName)
    {
    }
}
#pragma warning restore SA1403

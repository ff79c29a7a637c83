// Stand-in for the maker's base library: marker for code reached only by reflection or the container.
namespace Solribex;

[AttributeUsage(AttributeTargets.All, Inherited = false)]
public sealed class UsedImplicitlyAttribute : Attribute
{
}

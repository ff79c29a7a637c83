// Stand-in for the maker's validation library: argument checks.
namespace Solribex.Validation;

public static class Requires
{
    public static void NotNull<T>(T value, string parameterName) where T : class
    {
        if (value is null)
        {
            throw new ArgumentNullException(parameterName);
        }
    }
}

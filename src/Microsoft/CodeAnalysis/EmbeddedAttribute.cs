/*
 * Declares an empty, internal, sealed marker attribute named EmbeddedAttribute.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

/*
 * Declares a public visitor class that has no members.
 */
using Calrerix.Studio.Core.Controls;

namespace Calrerix.Studio.Core.Debugging
{
    public class SerializationPropertyValueVisitor
    {
    }
}

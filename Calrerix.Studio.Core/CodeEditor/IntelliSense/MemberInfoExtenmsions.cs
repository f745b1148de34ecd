/*
 * Classifies reflected members as public, static or constant, branching on whether the member is a
 * field, property, method or event. IsPublic and IsStatic throw ArgumentException for any other
 * kind of member, such as a constructor or nested type, while IsConst just returns false for
 * anything that is not a field.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    internal static class MemberInfoExtenmsions
    {
        public static bool IsPublic(this MemberInfo member)
        {
            if (member is FieldInfo fieldInfo)
                return fieldInfo.IsPublic;
            else if (member is PropertyInfo propInfo)
                return propInfo.GetAccessors(nonPublic: false).Any(a => a.IsPublic);
            else if (member is MethodInfo methodInfo)
                return methodInfo.IsPublic;
            else if (member is EventInfo eventInfo)
                return eventInfo.GetAddMethod().IsPublic || eventInfo.GetRemoveMethod().IsPublic;
            else
                throw new ArgumentException($"Unknown member type! ({member.DeclaringType?.FullName}.{member.Name})", nameof(member));
        }

        public static bool IsStatic(this MemberInfo member)
        {
            if (member is FieldInfo fieldInfo)
                return fieldInfo.IsStatic;
            else if (member is PropertyInfo propInfo)
                return propInfo.GetAccessors(nonPublic: false).First().IsStatic;
            else if (member is MethodInfo methodInfo)
                return methodInfo.IsStatic;
            else if (member is EventInfo eventInfo)
                return eventInfo.GetAddMethod().IsStatic || eventInfo.GetRemoveMethod().IsStatic;
            else
                throw new ArgumentException($"Unknown member type! ({member.DeclaringType?.FullName}.{member.Name})", nameof(member));
        }

        public static bool IsConst(this MemberInfo memberInfo)
        {
            if (memberInfo is FieldInfo fieldInfo)
                return fieldInfo.IsLiteral && !fieldInfo.IsInitOnly;
            else
                return false;
        }
    }
}

/*
 * Extension methods that answer accessibility, static and const questions for reflected fields,
 * properties, methods and events, since MemberInfo has no common flag for these. Any other member
 * kind makes IsPublic and IsStatic throw ArgumentException. That includes constructors, which are
 * ConstructorInfo and not MethodInfo.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    internal static class MemberInfoExtensions
    {
        public static bool IsPublic(this MemberInfo member)
        {
            if (member is FieldInfo)
                return ((FieldInfo)member).IsPublic;
            // GetAccessors(false) returns only public accessors, so a property counts as public
            // when at least one accessor is public.
            if (member is PropertyInfo)
                return ((PropertyInfo)member).GetAccessors(false).Any(a => a.IsPublic);
            if (member is MethodInfo)
                return ((MethodInfo)member).IsPublic;
            // An event counts as public when either its add or its remove accessor is public.
            if (member is EventInfo)
                return ((EventInfo)member).GetAddMethod().IsPublic || ((EventInfo)member).GetRemoveMethod().IsPublic;

            throw new ArgumentException($"Unknown member type! ({member.DeclaringType.FullName}.{member.Name})", "member");
        }

        public static bool IsStatic(this MemberInfo member)
        {
            if (member is FieldInfo)
                return ((FieldInfo)member).IsStatic;
            // A property's staticness is read from its first public accessor.
            if (member is PropertyInfo)
                return ((PropertyInfo)member).GetAccessors(false).First().IsStatic;
            if (member is MethodInfo)
                return ((MethodInfo)member).IsStatic;
            if (member is EventInfo)
                return ((EventInfo)member).GetAddMethod().IsStatic || ((EventInfo)member).GetRemoveMethod().IsStatic;

            throw new ArgumentException($"Unknown member type! ({member.DeclaringType.FullName}.{member.Name})", "member");
        }

        public static bool IsConst(this MemberInfo memberInfo)
        {
            var fieldInfo = memberInfo as FieldInfo;

            // Const fields are compile-time literals and not readonly; a static readonly field is
            // init-only and not literal, so it gives false.
            return fieldInfo != null && (fieldInfo.IsLiteral && !fieldInfo.IsInitOnly);
        }
    }
}

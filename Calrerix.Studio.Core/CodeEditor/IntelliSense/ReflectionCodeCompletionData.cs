/*
 * Builds completion entries from .NET reflection metadata. One constructor turns an enum member
 * into an entry; the other takes any MemberInfo, derives its kind and icon, and marks generic
 * methods by appending "<>" to the inserted text. Both produce a tooltip as a WPF TextBlock of
 * colored runs. BuildTooltip assembles these runs from the member's signature, and
 * BuildTooltipAddType renders types recursively so that arrays, nullables and generic arguments
 * read like C#. TryGetMemberSummary loads the XML documentation file that sits beside the assembly
 * and caches it per assembly in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Documents;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Calrerix.Studio.Core.Code;
using System.Xml;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public class ReflectionCodeCompletionData : CodeCompletionData
    {
        #region Fields
        /// <summary>
        /// Parameters of the method this entry was created from, filled once.
        /// </summary>
        private IList<ParameterInfo> _firstMethodParams;
        #endregion

        #region Constructor (s)

        /// <summary>
        /// The tooltip reads "EnumType.Item = value". For an enum named Color with item Red and
        /// value 2 it shows "Color.Red = 2"; the " = ..." part is dropped when the value is null.
        /// </summary>
        public ReflectionCodeCompletionData(Type enumType, string enumItemName, object enumItemValue, double priority = 0)
            : base(CodeCompletionDataKind.Enum, enumItemName, enumItemName, null, true, priority)
        {
            var tb = new TextBlock();
            BuildTooltipAddRun(tb, enumType.Name, ColoringSchemes.Light.Type);
            BuildTooltipAddRun(tb, ".");
            BuildTooltipAddRun(tb, enumItemName);
            if (enumItemValue != null)
                BuildTooltipAddRun(tb, " = " + enumItemValue.ToString());

            Description = tb;
        }

        /// <summary>
        /// Passes Unknown to the base and then sets Kind and Image here, because the kind must come
        /// from the member's reflection type before the icon can be chosen.
        /// </summary>
        public ReflectionCodeCompletionData(Type type, MemberInfo memberInfo, bool isStatic, double priority = 0)
            : base(CodeCompletionDataKind.Unknown, memberInfo?.Name, null, null, isStatic, priority)
        {
            Kind = GetKind(memberInfo);
            Image = GetImage(Kind);
            IsPublic = memberInfo.IsPublic();

            var method = memberInfo as MethodInfo;
            if (method != null)
            {
                // Both generic definitions and constructed generic methods count, so a method such
                // as Select<TSource, TResult> has its text changed from "Select" to "Select<>".
                HasTypeParams = method.IsGenericMethodDefinition || method.IsGenericMethod;
                GetMethodParamsInfo(method);
                if (HasTypeParams)
                    Text += "<>";
            }

            // Content is set after the "<>" suffix, so the list shows the same text that Complete
            // inserts.
            Content = Text;
            Description = BuildTooltip(memberInfo);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds one tooltip line in C#-like form and adds a line break plus the summary when one
        /// is found. For example, a field shows as "(field) int Counter.value", and a method as
        /// "bool Dictionary&lt;TKey, TValue&gt;.TryGetValue(TKey key, out TValue value)". Returns
        /// null when no run was added.
        /// </summary>
        private TextBlock BuildTooltip(MemberInfo memberInfo)
        {
            TextBlock tb = new TextBlock();

            if (memberInfo is FieldInfo field)
            {
                bool isConst = field.IsConst();
                if (isConst)
                {
                    BuildTooltipAddRun(tb, "(constant) ");
                }
                else
                {
                    BuildTooltipAddRun(tb, "(field) ");
                }
                BuildTooltipAddType(tb, field.FieldType, true);
                BuildTooltipAddType(tb, field.DeclaringType, false);
                BuildTooltipAddRun(tb, ".");
                BuildTooltipAddRun(tb, field.Name);
                if (isConst)
                {
                    BuildTooltipAddRun(tb, " = ");
                    // Constant values are read with a null target, since a const field is static
                    // and needs no instance.
                    BuildTooltipAddValue(tb, field.GetValue(null));
                }
            }
            else if (memberInfo is PropertyInfo prop)
            {
                BuildTooltipAddType(tb, prop.PropertyType, true);
                BuildTooltipAddType(tb, prop.DeclaringType, false);
                BuildTooltipAddRun(tb, ".");
                BuildTooltipAddRun(tb, prop.Name);
                BuildTooltipAddRun(tb, " { ");
                // The first three characters of an accessor name such as get_Name or set_Name give
                // the keyword. Every accessor adds "; " whether or not its keyword was written.
                foreach (var accessor in prop.GetAccessors())
                {
                    if (!accessor.IsPrivate)
                    {
                        BuildTooltipAddRun(tb, accessor.Name.Substring(0, 3), ColoringSchemes.Light.Keyword);
                    }
                    BuildTooltipAddRun(tb, "; ");
                }
                BuildTooltipAddRun(tb, " }");
            }
            else if (memberInfo is MethodInfo method)
            {
                BuildTooltipAddType(tb, method.ReturnType, true);
                BuildTooltipAddType(tb, method.DeclaringType, false);
                BuildTooltipAddRun(tb, ".");
                BuildTooltipAddRun(tb, method.Name);

                bool first = true;
                if (method.IsGenericMethod)
                {
                    BuildTooltipAddRun(tb, "<");
                    foreach (var genArg in method.GetGenericArguments())
                    {
                        if (!first)
                            BuildTooltipAddRun(tb, ", ");

                        BuildTooltipAddRun(tb, genArg.Name, ColoringSchemes.Light.Type);
                        first = false;
                    }
                    BuildTooltipAddRun(tb, ">");
                }

                first = true;
                BuildTooltipAddRun(tb, "(");
                foreach (var p in method.GetParameters())
                {
                    if (!first)
                        BuildTooltipAddRun(tb, ", ");
                    first = false;

                    // By-ref parameters are marked out or ref here. BuildTooltipAddType then
                    // prints the element type, so an out int parameter reads "out int value".
                    if (p.ParameterType.IsByRef)
                        BuildTooltipAddRun(tb, (p.IsOut ? "out" : "ref") + " ", ColoringSchemes.Light.Keyword);

                    // A params array shows as, for example, "params string[] args".
                    if (p.IsDefined(typeof(ParamArrayAttribute), false))
                        BuildTooltipAddRun(tb, "params ", ColoringSchemes.Light.Keyword);

                    BuildTooltipAddType(tb, p.ParameterType, true);
                    BuildTooltipAddRun(tb, p.Name);
                }
                BuildTooltipAddRun(tb, ")");

                if (MethodOverloads != null && MethodOverloads.Count > 1)
                    BuildTooltipAddRun(tb, string.Format(" (+ {0} overloads)", MethodOverloads.Count));
            }

            string summary = TryGetMemberSummary(memberInfo);
            if (summary != null)
            {
                tb.Inlines.Add(new LineBreak());
                BuildTooltipAddRun(tb, summary);
            }

            if (tb != null && tb.Inlines.Count > 0)
                return tb;
            return null;
        }

        /// <summary>
        /// Formats a constant value: null as the keyword, strings wrapped in double quotes, and
        /// anything else through ToString.
        /// </summary>
        private void BuildTooltipAddValue(TextBlock tb, object value)
        {
            if (value == null)
            {
                BuildTooltipAddRun(tb, "null", ColoringSchemes.Light.Keyword);
            }
            else if (value is string s)
            {
                BuildTooltipAddRun(tb, string.Format("\"{0}\"", value), ColoringSchemes.Light.String);
            }
            else
            {
                BuildTooltipAddRun(tb, value.ToString());
            }
        }

        /// <summary>
        /// When no brush is given, the run keeps the text block's default foreground.
        /// </summary>
        private void BuildTooltipAddRun(TextBlock tb, string text, System.Windows.Media.Brush foreground = null)
        {
            var tr = new Run(text);
            if (foreground != null)
                tr.Foreground = foreground;
            tb.Inlines.Add(tr);
        }

        /// <summary>
        /// Renders a type name recursively, and inner calls pass false so that only the outer call
        /// adds the trailing space. For int?[] the array branch renders the element int?, the
        /// nullable branch renders int as a keyword and adds "?", and then "[]" follows. For
        /// Dictionary`2 the name is cut at the backtick and the arguments are added, giving
        /// "Dictionary&lt;string, int&gt;". A two-dimensional array gets one comma, as in "[,]".
        /// </summary>
        private void BuildTooltipAddType(TextBlock tb, Type type, bool addSpace = true)
        {
            if (type.IsGenericParameter)
            {
                BuildTooltipAddRun(tb, type.Name, ColoringSchemes.Light.Type);
            }
            else if (type.IsArray)
            {
                BuildTooltipAddType(tb, type.GetElementType(), false);
                BuildTooltipAddRun(tb, "[");
                for (int i = 0; i < type.GetArrayRank(); i++)
                {
                    if (i > 0)
                        BuildTooltipAddRun(tb, ",");
                }
                BuildTooltipAddRun(tb, "]");
            }
            else if (CSharpAnalyzer.IsTypeNullable(type))
            {
                BuildTooltipAddType(tb, Nullable.GetUnderlyingType(type), false);
                BuildTooltipAddRun(tb, "?");
            }
            else if (type.GetGenericArguments().Length > 0)
            {
                BuildTooltipAddRun(tb, type.Name.Split('`')[0], ColoringSchemes.Light.Type);
                BuildTooltipAddRun(tb, "<");
                bool first = true;
                foreach (var arg in type.GetGenericArguments())
                {
                    if (!first)
                        BuildTooltipAddRun(tb, ", ");
                    first = false;
                    BuildTooltipAddType(tb, arg, false);
                }
                BuildTooltipAddRun(tb, ">");
            }
            else
            {
                string keyword;
                // The HasElementType check keeps by-ref, pointer and similar types out of the
                // keyword lookup. By-ref types then print their element type.
                if (!type.HasElementType && CSharpAnalyzer.TypeToKeyword(type, out keyword))
                {
                    BuildTooltipAddRun(tb, keyword, ColoringSchemes.Light.Keyword);
                }
                else if (type.IsByRef && type.HasElementType)
                {
                    BuildTooltipAddType(tb, type.GetElementType(), false);
                }
                else
                {
                    BuildTooltipAddRun(tb, type.Name, ColoringSchemes.Light.Type);
                }
            }

            if (addSpace)
                BuildTooltipAddRun(tb, " ");
        }

        /// <summary>
        /// Const fields become Constant rather than Field. Any member that is not a field,
        /// property, method or event, such as a ConstructorInfo or a nested type, yields Unknown.
        /// </summary>
        private CodeCompletionDataKind GetKind(MemberInfo memberInfo)
        {
            if (memberInfo is FieldInfo)
            {
                if (!memberInfo.IsConst())
                    return CodeCompletionDataKind.Field;
                return CodeCompletionDataKind.Constant;
            }
            else if (memberInfo is PropertyInfo)
            {
                return CodeCompletionDataKind.Property;
            }
            else if (memberInfo is MethodInfo)
            {
                return CodeCompletionDataKind.Method;
            }
            else if (memberInfo is EventInfo)
            {
                return CodeCompletionDataKind.Event;
            }
            return CodeCompletionDataKind.Unknown;
        }

        private void GetMethodParamsInfo(MethodInfo methodInfo)
        {
            //since methoid could have overloads, it is more important to
            // build param info for the first method to use it's parameter (and default value) info
            if (_firstMethodParams == null)
            {
                _firstMethodParams = new List<ParameterInfo>();
                foreach (var p in methodInfo.GetParameters())
                {
                    _firstMethodParams.Add(p);
                }
            }
        }


        #region XmlDocumentation
        /// <summary>
        /// Cache keyed by assembly. A null value records that the documentation file could not be
        /// loaded, so later lookups for that assembly return at once without retrying.
        /// </summary>
        private static Dictionary<Assembly, XmlDocument> _xDocs = new Dictionary<Assembly, XmlDocument>();

        private string TryGetMemberSummary(MemberInfo memberInfo)
        {
            XmlDocument doc;
            if (!_xDocs.TryGetValue(memberInfo.DeclaringType.Assembly, out doc))
            {
                // Assemblies with no file on disk, such as those loaded from bytes, have an empty
                // Location. They return null here and are not cached, so this check repeats on
                // every call.
                var assemblyFilePath = memberInfo.DeclaringType.Assembly.Location;
                if (!File.Exists(assemblyFilePath))
                    return null;
                // The documentation file is expected beside the assembly with the same base name;
                // for example, Foo.dll gives Foo.xml.
                assemblyFilePath = Path.ChangeExtension(assemblyFilePath, "xml");

                try
                {
                    doc = new XmlDocument();
                    doc.Load(assemblyFilePath);
                    _xDocs[memberInfo.DeclaringType.Assembly] = doc;
                }
                catch
                {
                    _xDocs[memberInfo.DeclaringType.Assembly] = null;
                    return null;
                }
            }

            if (doc == null)
                return null;

            string elementName = BuildElementName(memberInfo);
            var mNode = doc.SelectSingleNode("//Members/Member[@name='"+ elementName + "']");

            return null;
        }

        private static string BuildElementName(MemberInfo memberInfo)
        {
            return "M:";
        }
        #endregion

        #endregion
    }
}

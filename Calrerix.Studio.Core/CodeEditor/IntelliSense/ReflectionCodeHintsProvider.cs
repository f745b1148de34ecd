/*
 * Builds member completion lists for runtime types by reflection and caches each list under a type
 * name, so later requests for the same name return the stored list. Enums yield one entry per
 * named value. Other types yield public fields, properties, methods and events, both instance and
 * static, with method overloads folded into one entry. Lookups by name resolve the type through
 * TypeHelper first. The Roslyn symbol overloads are not supported here and throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public class ReflectionCodeHintsProvider : ICodeHintsProvider
    {
        #region Fields

        /// <summary>
        /// Keyed by GetTypeName's result rather than by Type, so types that map to the same name
        /// share one list. Filled on first request and never cleared.
        /// </summary>
        Dictionary<string, IList<CodeCompletionData>> _hints;

        #endregion

        #region ICodeHintsProvider

        public string Name { get; }

        #endregion

        #region Constructors

        public ReflectionCodeHintsProvider(string name = "ReflectionCodeHintsProvider")
        {
            Name = name;
            _hints = new Dictionary<string, IList<CodeCompletionData>>();
        }

        #endregion

        #region Public

        public IEnumerable<CodeCompletionData> GetMemberHints(Type forType)
        {
            string typename = GetTypeName(forType);

            IList<CodeCompletionData> value;

            // A cache hit returns the stored list itself, so every caller for that name gets the
            // same list instance.
            if (_hints.TryGetValue(typename, out value))
            {
                return value;
            }
            else
            {
                List<CodeCompletionData> data = new List<CodeCompletionData>();

                if (forType.IsEnum)
                {
                    // Names and values come back in matching order, so index i pairs each name
                    // with its value.
                    string[] names = forType.GetEnumNames();
                    Array values = forType.GetEnumValues();
                    for (int i = 0; i < names.Length; i++)
                    { 
                        data.Add(new ReflectionCodeCompletionData(forType, names[i], values.GetValue(i)));
                    }
                }
                else
                {
                    // FlattenHierarchy adds public static members of base classes; public instance
                    // members of bases are returned without it.
                    BindingFlags staticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
                    BindingFlags memberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

                    foreach (var prop in forType.GetFields(memberFlags))
                        data.Add(new ReflectionCodeCompletionData(forType, prop, false));

                    foreach (var prop in forType.GetFields(staticFlags))
                        data.Add(new ReflectionCodeCompletionData(forType, prop, true));

                    foreach (var prop in forType.GetProperties(memberFlags))                    
                        data.Add(new ReflectionCodeCompletionData(forType, prop, false));
                    
                    foreach (var prop in forType.GetProperties(staticFlags))
                        data.Add(new ReflectionCodeCompletionData(forType, prop, true));

                    // Special-name methods, such as property get/set, event add/remove and
                    // operator methods, are skipped so they don't show up as plain methods.
                    foreach (var item in forType.GetMethods(memberFlags).Where(m => !m.IsSpecialName))
                    {
                        var method = new ReflectionCodeCompletionData(forType, item, false);

                        // Overloads with the same kind, text and generic-ness merge into the first
                        // matching instance entry, so three ToString overloads give one entry.
                        // Only instance entries match here, so an instance method and a static
                        // method with the same name stay separate. The Kind test keeps a method
                        // from merging into a field or property of the same name.
                        var first = data.FirstOrDefault(m => m.Kind == method.Kind && m.Text == method.Text && m.HasTypeParams == method.HasTypeParams && m.IsStatic == false);
                        if (first != null)
                        {
                            first.Merge(method);
                        }
                        else
                        {
                            data.Add(method);
                        }
                    }
                    foreach (var item in forType.GetMethods(staticFlags).Where(m => !m.IsSpecialName))
                    {
                        var method = new ReflectionCodeCompletionData(forType, item, true);

                        var first = data.FirstOrDefault(m => m.Kind == method.Kind && m.Text == method.Text && m.HasTypeParams == method.HasTypeParams && m.IsStatic == true);
                        if (first != null)
                        {
                            first.Merge(method);
                        }
                        else
                        {
                            data.Add(method);
                        }
                    }

                    foreach (var prop in forType.GetEvents(memberFlags))
                        data.Add(new ReflectionCodeCompletionData(forType, prop, false));

                    foreach (var prop in forType.GetEvents(staticFlags))
                        data.Add(new ReflectionCodeCompletionData(forType, prop, true));
                }

                // Sorting before caching means every list, cached or new, comes back in
                // alphabetical order by Text.
                var result = data.OrderBy(o => o.Text).ToList();
                _hints[typename] = result;
                return result;
            }
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(string forTypeName)
        {
            Type t = TypeHelper.GetType(forTypeName, null, true);

            // A name that can't be resolved to a type gives null rather than an empty list.
            if (t != null)
            {
                return GetMemberHints(t);
            }
            else
            {
                return null;
            }
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(ITypeSymbol forTypeSymbol)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<CodeCompletionData> GetCtorsHints(ITypeSymbol forTypeSymbol)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Helpers

        private string GetTypeName(Type forType)
        {
            if (forType.Namespace != null && forType.Namespace.StartsWith("Calrerix.Forms.Silverlight."))
            {
                // For namespaces starting with Calrerix.Forms.Silverlight., the 12 characters from
                // index 14 are ".Silverlight". So Calrerix.Forms.Silverlight.Controls.Button is
                // cached as Calrerix.Forms.Controls.Button.
                return forType.FullName.Remove(14, 12);
            }

            return forType.FullName;
        }        

        #endregion
    }
}

using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Collections.Generic;
using Calrerix.Studio.Core.Toolbox;

namespace Calrerix.Studio.Core
{
    public static class TypeHelper
    {
        private static readonly List<Assembly> _assemblies;
        private static readonly Dictionary<Type, Dictionary<string, PropertyDescriptor>> _cachePD;
        private static readonly Dictionary<string, Type> _cachePartialType;

        static TypeHelper()
        {
            _assemblies = new List<Assembly>();
            _cachePD = new Dictionary<Type, Dictionary<string, PropertyDescriptor>>();
            _cachePartialType = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Gets <see cref="System.Type"/> given full framework type name.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="typeContext"><see cref="TypeExtensionContext"/> Context for resolving a type name.</param>
        /// <param name="typeNameIsPartial"><c>true</c> hows that only a part of full type name is given.</param>
        /// <returns><see cref="System.Type"/> object.</returns>
        public static Type GetType(string typeName, TypeExtensionContext typeContext, bool typeNameIsPartial = false)
        {
            Type result;
            if (typeContext != null && typeContext.TryGet(typeName, out result))
                return result;

            if (typeNameIsPartial && _cachePartialType.TryGetValue(typeName, out result))
                return result;

            result = Type.GetType(typeName, throwOnError: false);
            if (result == null)
            {
                var fullTypeName = GetFullNameFromQualified(typeName);
                foreach (var assembly in _assemblies)
                {
                    result = assembly.GetType(fullTypeName);
                    if (result != null) break;
                }
            }

            if (result != null)
            {
                _cachePartialType[typeName] = result;
                return result;
            }

            if (typeNameIsPartial)
            { 
                // особый случай для имени класса, по которому мы можем определить класс
                var fullTypeName = typeName.Replace(" ", "") + ","; 
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (var type in GetLoadableTypes(assembly))
                    {
                        if (type.AssemblyQualifiedName.Replace(" ", "").StartsWith(fullTypeName) || type.Name == typeName)
                        {
                            _cachePartialType[typeName] = type;
                            return type;
                        }
                    }
                }
            }

            return null;
        }

        public static DependencyProperty GetDependencyPropertyByName(this Type type, string dpName)
        {
            Type ownerType = type;
            var d = DependencyPropertyDescriptor.FromName(dpName, ownerType, targetType: type, ignorePropertyType: true);
            if (d == null)
            {
                var parts = dpName.Split('.');
                if (parts.Length == 2)
                {
                    type = GetType(parts[0], null, true);
                    if (type == null)
                        return null;

                    dpName = parts[1];
                }

                var fInfo = type.GetField($"{dpName}Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                return fInfo?.GetValue(null) as DependencyProperty;
            }
            return d?.DependencyProperty;
        }


        #region Full/Qualified Names

        /// <summary>
        /// Gets type full framework name from qualified type name having format: {typeName}, {assemblyName}, {version}[, {CultureInfo}] 
        /// </summary>
        /// <param name="qualifiedTypeName">The qualified name.</param>
        /// <returns>Full type name</returns>
        public static string GetFullNameFromQualified(string qualifiedTypeName)
        {
            if (string.IsNullOrWhiteSpace(qualifiedTypeName))
                return null;

            // может возникать для x:Type и имен стилей {enum: ...}
            var p = qualifiedTypeName.Split(',');
            return p.Length != 0 ? p[0] : qualifiedTypeName;
        }

        /// <summary>
        /// Gets the type full framework name and its assembly from type.
        /// </summary>
        /// <param name="type">Тип</param>
        /// <returns>fullname-and-assembly</returns>
        public static string GetFullAndAssemblyFromQualified(Type type)
        {
            return GetFullAndAssemblyFromQualified(type.AssemblyQualifiedName);
        }

        /// <summary>
        /// Gets the pair of type name and its assemply from qualified type name.
        /// </summary>
        /// <param name="qualifiedTypeName">The qualified type name in the following format: {typeName}, {assemblyName}, {version}[, {CultureInfo}]</param>
        /// <returns></returns>
        public static string GetFullAndAssemblyFromQualified(string qualifiedTypeName)
        {
            if (string.IsNullOrWhiteSpace(qualifiedTypeName))
                return null;

            var p = qualifiedTypeName.Split(',');
            return p.Length >= 2 ? $"{p[0].Trim()}, {p[1].Trim()}" : null;
        }

        /// <summary>
        /// Gets the version from qualified type name.
        /// </summary>
        /// <param name="qualifiedTypeName">The qualified name.</param>
        /// <returns></returns>
        public static Version GetVersionFromQualified(string qualifiedTypeName)
        {
            if (string.IsNullOrWhiteSpace(qualifiedTypeName))
                return null;

            var p = qualifiedTypeName.Split(',');
            if (p.Length > 2)
            {
                var pp = p[2].Split('=');
                if (pp.Length > 1)
                    return Version.Parse(pp[1]);
            }

            return null;
        }

        #endregion


        #region Работа с WPF Property

        /// <summary>
        /// Дескрипторы известных свойств кешируются по типу объекта, без ссылки на сам объект.
        /// </summary>
        public static PropertyDescriptor GetPropertyDescriptor(object o, string propName)
        {
            if (o == null)
                throw new ArgumentNullException(nameof(o));

            Type type = o.GetType();
            if (!_cachePD.ContainsKey(type))
            {
                _cachePD[type] = new Dictionary<string, PropertyDescriptor>();
            }

            var pds = _cachePD[type];
            if (!pds.ContainsKey(propName))
            {
                var pd = TypeDescriptor.GetProperties(o).Find(propName, ignoreCase: false);
                if (pd == null && IsAttachedProperty(propName))
                {
                    pd = GetAttachedPropertyDescriptor(propName);
                }

                if (pd != null)
                    pds[propName] = pd;
                return pd;
            }
            return pds[propName];
        }

        /// <summary>
        /// Получить значение свойства объекта.
        /// Если это прикрепленное свойство, то оно ассоциируется с типом, иначе - фактическим объектом.
        /// </summary>
        public static object GetPropertyValue(object instance, string propName)
        {
            if (instance != null)
            {
                var pd = GetPropertyDescriptor(instance, propName);
                if (pd != null)
                {
                    return pd.GetValue(instance);
                }
            }
            return null;
        }

        /// <summary>
        /// Задать значение свойства объекту.
        /// Если это прикрепленное свойство, то оно ассоциируется с типом, иначе - фактическим объектом.
        /// </summary>
        public static void SetPropertyValue(object instance, string propName, object value)
        {
            if (instance != null)
            {
                var pd = GetPropertyDescriptor(instance, propName);
                pd?.SetValue(instance, value);
            }
        }

        /// <summary>
        /// Проверяет, есть ли у объекта свойство заданного имени. При необходимости
        /// можно передать тип для проверки.
        /// </summary>
        public static bool HasProperty(object instance, string propName, Type propType = null)
        {
            if (instance != null)
            {
                var pd = GetPropertyDescriptor(instance, propName);
                if (pd != null && (propType is null || (pd.PropertyType.IsAssignableFrom(propType))))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет является ли объект числовым типом.
        /// http://msdn.microsoft.com/en-us/library/dd783639.aspx
        /// TypeCode.Empty = 0;
        /// TypeCode.Object = 1;
        /// TypeCode.DBNull = 2;
        /// TypeCode.Boolean = 3;
        /// TypeCode.Char = 4;
        /// TypeCode.SByte = 5;
        /// TypeCode.Byte = 6;
        /// TypeCode.Int16 = 7;
        /// TypeCode.UInt16 = 8;
        /// TypeCode.Int32 = 9;
        /// TypeCode.UInt32 = 10;
        /// TypeCode.Int64 = 11;
        /// TypeCode.UInt64 = 12;
        /// TypeCode.Single = 13;
        /// TypeCode.Double = 14;
        /// TypeCode.Decimal = 15;
        /// TypeCode.DateTime = 16;
        /// TypeCode.String = 18;
        /// </summary>
        public static bool IsNumericType(object o)
        {
            if (o != null)
            {
                TypeCode typeCode = Type.GetTypeCode(o.GetType());
                if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Loads an assembly into the current application domain and сaches its reference. 
        /// </summary>
        public static Assembly LoadAssembly(string assemblyFile)
        {
            var assembly = Assembly.LoadFrom(assemblyFile);
            if (assembly != null)
            {
                if (!_assemblies.Contains(assembly))
                    _assemblies.Add(assembly);
            }
            return assembly;
        }

        /// <summary>
        /// Sets the value of the named property using its instance.
        /// </summary>
        /// <param name="obj">The object to be loaded.</param>
        /// <param name="tbProperty">The XAML property element.</param>
        public static void SetNamedPropertyDefaultValue(object obj, ToolboxProperty tbProperty)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            var type = obj.GetType();

            var prop = type.GetProperty(tbProperty.Name);
            if (prop != null)
            {
                var val = tbProperty.ProcessValue(prop);
                prop.SetValue(obj, val);
            }
            else
            {
                if (obj is DependencyObject d)
                {
                    var dp = GetDependencyPropertyByName(type, tbProperty.Name);
                    if (dp != null)
                    {
                        d.SetValue(dp, dp.PropertyType.IsAssignableFrom(typeof(string))
                            ? tbProperty.ValueText
                            : TypeDescriptor.GetConverter(dp.PropertyType).ConvertFromInvariantString(tbProperty.ValueText));
                    }
                    else
                    {
                        throw new Exception($"[" + type.FullName +
                            "]: Property doesn't exist (" + tbProperty.Name + "=\"" + tbProperty.ValueText + "\")!");
                    }
                }
            }
        }
        #endregion


        #region Methods helpers

        private static PropertyDescriptor GetAttachedPropertyDescriptor(string propName)
        {
            var pName = propName.Split('.');

            var typeInfo = GetType(pName[0], null, true);
            if (typeInfo != null)
            {
                var fInfo = typeInfo.GetFields(BindingFlags.Static | BindingFlags.Public).
                                     Where(f => f.FieldType.IsAssignableFrom(typeof(DependencyProperty)) &&
                                                (f.Name == pName[1] || f.Name == pName[1] + "Property")).
                                     FirstOrDefault();

                if (fInfo != null)
                {
                    var d = fInfo.GetValue(null) as DependencyProperty;
                    if (d != null)
                        return DependencyPropertyDescriptor.FromProperty(d, typeInfo);
                }
            }
            return null;
        }

        private static bool IsAttachedProperty(string propName)
        {
            return propName.Split('.').Length == 2;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        #endregion
    }

    /// <summary>
    /// Auxiliary class for determining available types given its name during XAML resolution.
    /// </summary>
    public class TypeExtensionContext
    {
        private const string SELF_KEY = "x:Self";

        /// <summary>
        /// Tries resolving type name.
        /// </summary>
        /// <param name="fullTypeName">Full type name (may be wrapped with curly brackets)</param>
        /// <param name="type">The retrived type object.</param>
        /// <returns><c>true</c> if succeeded.</returns>
        public bool TryGet(string fullTypeName, out Type type)
        {
            var val = fullTypeName.Trim();
            if (val.StartsWith("{") && val.EndsWith("}"))
                val = val.Substring(1, val.Length - 2);

            return _context.TryGetValue(val.Trim(), out type);
        }

        /// <summary>
        /// Sets the x:Self type.
        /// </summary>
        public Type Self
        {
            set { _context[SELF_KEY] = value; }
        }

        /// <summary>
        /// Sets the pair of "key" and its corresponding type for further resolution.
        /// </summary>
        public void SetCustomType(string key, Type type)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            _context[key] = type;
        }

        private readonly Dictionary<string, Type> _context = new Dictionary<string, Type>();
    }
}

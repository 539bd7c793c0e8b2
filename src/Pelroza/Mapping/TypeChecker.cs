/*
 * Wraps reflection calls that read type information and get or set public properties by name. It
 * also tests whether a type is one of a fixed set of primitive-like types. Overloads that take an
 * object resolve its runtime type through GetType and forward to the Type-based version.
 * PropertyCompare supplies the name-matching predicate that IsExistProperty passes to
 * Array.Exists.
 */
using System;
using System.Reflection;

namespace Pelroza.Mapping
{
    /// <summary>
    /// 类型检查及反射辅助工具
    /// </summary>
    public static class TypeChecker
    {
        public static Type GetType(object obj)
        {
            return obj.GetType();
        }

        public static Type GetPropertyType(Type type, string propertyName)
        {
            // GetProperty returns null when no public property has this name, so a missing name
            // throws NullReferenceException here instead of returning null.
            return type.GetProperty(propertyName).PropertyType;
        }

        public static Type GetPropertyType(object obj, string propertyName)
        {
            return GetPropertyType(GetType(obj), propertyName);
        }

        public static PropertyInfo[] GetProperties(Type type)
        {
            return type.GetProperties();
        }

        public static PropertyInfo[] GetProperties(object obj)
        {
            return GetProperties(GetType(obj));
        }

        public static object GetPropertyValue(object obj, string propertyName)
        {
            return GetType(obj).GetProperty(propertyName).GetValue(obj, null);
        }

        public static void SetPropertyValue(object obj, string propertyName, object value)
        {
            // The property is looked up twice, once for its declared type and once to assign.
            // DataConverter.To converts the value to that declared type before SetValue, so the
            // value need not already have that type.
            Type propertyType = GetPropertyType(obj, propertyName);
            GetType(obj).GetProperty(propertyName).SetValue(obj, DataConverter.To(propertyType, value), null);
        }

        /// <summary>
        /// 检查是否系统基本类型
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns>检测结果</returns>
        public static bool IsSystemBaseType(Type type)
        {
            // This is exact type equality. Nullable forms such as int?, enums, and types like
            // Guid, TimeSpan or ulong all return false.
            if (type == typeof(int) || type == typeof(double) || type == typeof(long) || type == typeof(float)
                || type == typeof(string) || type == typeof(decimal) || type == typeof(bool) || type == typeof(byte)
                || type == typeof(DateTime) || type == typeof(char) || type == typeof(uint) || type == typeof(short))
            {
                return true;
            }
            return false;
        }

        public static bool IsSystemBaseType(object obj)
        {
            return IsSystemBaseType(GetType(obj));
        }

        public static bool IsArray(Type type)
        {
            return type.IsArray;
        }

        public static bool IsArray(object obj)
        {
            return IsArray(GetType(obj));
        }

        public static bool IsExistProperty(Type type, string PropertyName)
        {
            // The name match uses string.Equals, which is ordinal and case-sensitive, so "name"
            // does not find a property called Name.
            return Array.Exists<PropertyInfo>(type.GetProperties(), new PropertyCompare(PropertyName).CompareHandle);
        }

        public static bool IsExistProperty(object obj, string PropertyName)
        {
            return IsExistProperty(GetType(obj), PropertyName);
        }

        public static object CreateInstance(Assembly assembly, Type T)
        {
            // The type is looked up by its full name in the given assembly and built with its
            // public parameterless constructor. Assembly.CreateInstance returns null if that
            // assembly has no type with that name.
            return assembly.CreateInstance(T.FullName);
        }
    }

    /// <summary>
    /// Captures a property name so that a one-argument Predicate&lt;PropertyInfo&gt; can compare
    /// against it, which is the form Array.Exists requires.
    /// </summary>
    internal class PropertyCompare
    {
        private string PropertyName;
        private Predicate<PropertyInfo> compareHandle;

        public Predicate<PropertyInfo> CompareHandle
        {
            get { return compareHandle; }
        }

        internal PropertyCompare(string propertyName)
        {
            PropertyName = propertyName;
            // The delegate is built once here and reused for every element that Array.Exists
            // tests.
            compareHandle = new Predicate<PropertyInfo>(Compare);
        }

        private bool Compare(PropertyInfo property)
        {
            return property.Name.Equals(PropertyName);
        }
    }
}

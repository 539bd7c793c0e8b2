/*
 * Defines one "empty" value per basic type (false, zero, DateTime.MinValue, empty string, and null
 * for any other type) and uses it both to test values and as the fallback when a conversion fails.
 * GetEmpty and IsEmpty read the same constants, so what GetEmpty returns for a type is exactly
 * what IsEmpty treats as empty. To<T> wraps Convert.ChangeType, and the non-generic To dispatches
 * on a runtime Type to it. Criterion uses IsEmpty to skip unset properties in AddExample and
 * To<long> to read the paging count.
 */
using System;

namespace Pelroza.Mapping
{
    /// <summary>
    /// A general data converter class
    /// </summary>
    public static class DataConverter
    {
        #region Empty Const Value
        const bool boolEmpty = false;
        const int intEmpty = 0;
        const double doubleEmpty = 0;
        const decimal decimalEmpty = 0;
        const long longEmpty = 0;
        const float floatEmpty = 0.0f;
        const string stringEmpty = "";
        #endregion

        #region Operation to object
        /// <summary>
        /// Get Empty Value For Different Basic Type
        /// </summary>
        /// <typeparam name="T">Empty Value Type</typeparam>
        /// <returns></returns>
        public static object GetEmpty<T>()
        {
            if (typeof(T) == typeof(bool))
            {
                return boolEmpty;
            }
            if (typeof(T) == typeof(int))
            {
                return intEmpty;
            }
            if (typeof(T) == typeof(DateTime))
            {
                return DateTime.MinValue;
            }
            if (typeof(T) == typeof(double))
            {
                return doubleEmpty;
            }
            if (typeof(T) == typeof(decimal))
            {
                return decimalEmpty;
            }
            if (typeof(T) == typeof(long))
            {
                return longEmpty;
            }
            if (typeof(T) == typeof(float))
            {
                return floatEmpty;
            }
            if (typeof(T) == typeof(string))
            {
                return stringEmpty;
            }
            // Any type not listed, including nullable and enum types, falls through to null.
            return null;
        }
        /// <summary>
        /// Set Empty Value For Different Basic Type
        /// </summary>
        /// <typeparam name="T">Empty Value Type</typeparam>
        /// <param name="obj">Input Object</param>
        public static void SetEmpty<T>(ref T obj)
        {
            // T must be a listed type or a reference type; for any other value type the null from
            // GetEmpty cannot be cast to T.
            obj = (T)GetEmpty<T>();
        }
        /// <summary>
        /// Check whether the specified object is empty
        /// </summary>
        /// <param name="obj">Object to be checked</param>
        /// <returns></returns>
        public static bool IsEmpty(object obj)
        {
            if (obj == null)
            {
                return true;
            }
            // Matching is on the exact runtime type, so a boxed short or byte zero matches no
            // branch and reaches the final check.
            Type type = obj.GetType();
            if (type == typeof(bool))
            {
                // Because empty means the default, false and 0 both count as empty, so an example
                // object can never filter on a false flag or a zero amount.
                return obj.Equals(boolEmpty);
            }
            if (type == typeof(int))
            {
                return obj.Equals(intEmpty);
            }
            if (type == typeof(DateTime))
            {
                return obj.Equals(DateTime.MinValue);
            }
            if (type == typeof(double))
            {
                return obj.Equals(doubleEmpty);
            }
            if (type == typeof(decimal))
            {
                return obj.Equals(decimalEmpty);
            }
            if (type == typeof(long))
            {
                return obj.Equals(longEmpty);
            }
            if (type == typeof(float))
            {
                return obj.Equals(floatEmpty);
            }
            if (type == typeof(string))
            {
                return obj.Equals(stringEmpty);
            }
            // Only a non-null object reaches here, so the result is false unless that type's
            // Equals override treats null as equal.
            return obj.Equals(null);
        }
        /// <summary>
        /// Convert Types
        /// </summary>
        /// <typeparam name="T">Convert to Type</typeparam>
        /// <param name="obj">Convert from object</param>
        /// <returns></returns>
        public static T To<T>(object obj)
        {
            try
            {
                // The source must be convertible to T; To<int>("12") gives 12, while
                // To<int>("abc") throws FormatException and yields 0.
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            catch
            {
                // Every exception is caught, so a failed conversion is indistinguishable from a
                // genuine empty value; a DBNull count result read with To<long> becomes 0.
                return (T)GetEmpty<T>();
            }
        }
        /// <summary>
        /// Convert Types by using Type
        /// </summary>
        /// <param name="T">Convert to type</param>
        /// <param name="value">Convert from object</param>
        /// <returns></returns>
        public static object To(Type T,object value)
        {
            // A null value returns null before any dispatch, so To(typeof(int), null) gives null
            // rather than 0.
            if (value == null)
            {
                return null;
            }
            if (T==typeof(bool))
            {
                return To<bool>(value);
            }
            if (T == typeof(int))
            {
                return To<int>(value);
            }
            if (T == typeof(DateTime))
            {
                return To<DateTime>(value);
            }
            if (T == typeof(double))
            {
                return To<double>(value);
            }
            if (T == typeof(decimal))
            {
                return To<decimal>(value);
            }
            if (T == typeof(long))
            {
                return To<long>(value);
            }
            if (T == typeof(float))
            {
                return To<float>(value);
            }
            if (T == typeof(string))
            {
                return To<string>(value);
            }
            // Unlisted target types get no conversion: the value comes back as is, with only
            // DBNull mapped to null.
            return value is DBNull ? null : value;
        }
        #endregion
    }
}

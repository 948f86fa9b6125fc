using System;

namespace AlnoRa.Compatibility
{
    /// <summary>
    /// Compatibility With Mods
    /// </summary>
    public class ModCompat
    {
        /// <summary>
        /// Invoke Method
        /// </summary>
        protected static T? InvokeMethod<T>(Type type, object? instance, string methodName, object[]? parameter)
        {
            // Finds public methods only. A null instance means a static call. When the method is
            // missing the result is null, which throws when cast to a value type.
            return (T?)type.GetMethod(methodName)?.Invoke(instance, parameter);
        }

        /// <summary>
        /// Get Field
        /// </summary>
        protected static T? GetField<T>(Type type, object? instance, string fieldName)
        {
            // A null type or missing public field gives null.
            return (T?)type?.GetField(fieldName)?.GetValue(instance);
        }
    }
}

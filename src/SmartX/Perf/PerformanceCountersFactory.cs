/*
 * Turns an interface marked with PerformanceCategoryAttribute into a single-instance counter
 * category. Install creates one 64-bit item-count counter per public property of T, named after
 * that property. UnInstall deletes the category. Both read the category name from the attribute.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace SmartX.Perf.Reporting
{
    /// <summary>
    /// Names the counter category of an interface whose properties are its counters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class PerformanceCategoryAttribute : Attribute
    {
        public PerformanceCategoryAttribute(string categoryName)
        {
            CategoryName = categoryName;
        }

        public string CategoryName { get; private set; }
    }

    public static class PerformanceCountersFactory
    {
        public static void Install<T>()
        {
            CounterCreationDataCollection counters = new CounterCreationDataCollection();
            // For an interface, GetProperties returns only the properties it declares itself, so
            // properties of its base interfaces get no counters.
            foreach (PropertyInfo property in typeof(T).GetProperties())
                counters.Add(new CounterCreationData(property.Name, property.Name, PerformanceCounterType.NumberOfItems64));
            string category = GetCategoryName<T>();
            PerformanceCounterCategory.Create(category, category, PerformanceCounterCategoryType.SingleInstance, counters);
        }

        public static void UnInstall<T>()
        {
            PerformanceCounterCategory.Delete(GetCategoryName<T>());
        }

        private static string GetCategoryName<T>()
        {
            // A T without the attribute gives null here, and reading CategoryName then throws
            // NullReferenceException.
            return ((PerformanceCategoryAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PerformanceCategoryAttribute))).CategoryName;
        }
    }
}

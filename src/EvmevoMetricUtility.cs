/*
 * Forwards metric reads and writes by name to the native library, converting the operation and
 * hash algorithm enums to their integer values; the float setters return the native result, and
 * the string getters never return null.
 */
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    public static class EvmevoMetricUtility
    {
        public static bool MetricKeyExists(string name)
        {
            return EvmevoNative.MetricKeyExists(name);
        }

        /// <summary>
        /// Operation defaults to Set; the returned float is whatever the native call reports.
        /// </summary>
        public static float MetricSet(string name, float value, MetricOperationType operation = MetricOperationType.Set)
        {
            return EvmevoNative.MetricSet(name, value, (int)operation);
        }

        public static float SystemMetricSet(string name, float value, MetricOperationType operation = MetricOperationType.Set)
        {
            return EvmevoNative.SystemMetricSet(name, value, (int)operation);
        }

        /// <summary>
        /// String writes default to the Str operation and return nothing to the caller.
        /// </summary>
        public static void MetricSetS(string name, string value, MetricOperationType operation = MetricOperationType.Str)
        {
            EvmevoNative.MetricSetS(name, value, (int)operation);
        }

        public static void SystemMetricSetS(string name, string value, MetricOperationType operation = MetricOperationType.Str)
        {
            EvmevoNative.SystemMetricSetS(name, value, (int)operation);
        }

        /// <summary>
        /// Name and value go to the native side with the algorithm as an int, SHA256 by default.
        /// </summary>
        public static void HashedMetricSetS(string name, string value, MetricHashAlgorithm hashAlgorithm = MetricHashAlgorithm.SHA256)
        {
            EvmevoNative.HashedMetricSetS(name, value, (int)hashAlgorithm);
        }

        public static float MetricUpdate(string name, float value)
        {
            return EvmevoNative.MetricUpdate(name, value);
        }

        public static float MetricGet(string name)
        {
            return EvmevoNative.MetricGet(name);
        }

        public static float SystemMetricGet(string name)
        {
            return EvmevoNative.SystemMetricGet(name);
        }

        public static string MetricGetS(string name)
        {
            string str = EvmevoNative.MetricGetS(name);
            // A null from the native side becomes an empty string, so callers cannot tell the two
            // apart.
            return str == null ? "" : str;
        }

        public static string SystemMetricGetS(string name)
        {
            string str = EvmevoNative.SystemMetricGetS(name);
            return str == null ? "" : str;
        }
    }
}

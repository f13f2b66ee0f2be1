/*
 * Declares two enumerations: two hash algorithm names and six metric operation kinds.
 */
namespace evmevo
{
    public enum MetricHashAlgorithm
    {
        SHA1, SHA256
    }
    
    public enum MetricOperationType
    {
        Set, Add, Sub, Avg, Str, Date
    }
}

/*
 * Exercises EvmevoMetricUtility's store of named metrics: numeric values combined by an operation,
 * string values, a separate system store, and strings kept as a hash. The class does not derive
 * from SdkTest and never initializes the SDK, and each test uses its own keys.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using evmevo;
using Xunit;

namespace Evmevo.Tests
{
    public class MetricTests
    {
        [Fact]
        public void ValuesAreKeptPerOperation()
        {
            Assert.False(EvmevoMetricUtility.MetricKeyExists("score"));
            // Set 10, then Add 5 gives 15, MetricUpdate adds 5 more for 20, and Sub 3 leaves 17;
            // each call returns the value now stored.
            Assert.Equal(10f, EvmevoMetricUtility.MetricSet("score", 10));
            Assert.True(EvmevoMetricUtility.MetricKeyExists("score"));
            Assert.Equal(15f, EvmevoMetricUtility.MetricSet("score", 5, MetricOperationType.Add));
            Assert.Equal(20f, EvmevoMetricUtility.MetricUpdate("score", 5));
            Assert.Equal(17f, EvmevoMetricUtility.MetricSet("score", 3, MetricOperationType.Sub));
            Assert.Equal(17f, EvmevoMetricUtility.MetricGet("score"));

            EvmevoMetricUtility.MetricSet("speed", 2, MetricOperationType.Avg);
            // Averaging 2 and 4 gives 3.
            Assert.Equal(3f, EvmevoMetricUtility.MetricSet("speed", 4, MetricOperationType.Avg));

            EvmevoMetricUtility.MetricSetS("level", "forest");
            Assert.Equal("forest", EvmevoMetricUtility.MetricGetS("level"));
            // An unknown string key reads as an empty string.
            Assert.Equal("", EvmevoMetricUtility.MetricGetS("unknown"));
        }

        [Fact]
        public void SystemMetricsAreKeptApart()
        {
            EvmevoMetricUtility.MetricSet("session", 1);
            // Setting the same key in the system store does not touch the user store, and a string
            // set there is not visible through MetricGetS.
            EvmevoMetricUtility.SystemMetricSet("session", 7);
            EvmevoMetricUtility.SystemMetricSetS("device", "desktop", MetricOperationType.Date);

            Assert.Equal(1f, EvmevoMetricUtility.MetricGet("session"));
            Assert.Equal(7f, EvmevoMetricUtility.SystemMetricGet("session"));
            Assert.Equal("desktop", EvmevoMetricUtility.SystemMetricGetS("device"));
            Assert.Equal("", EvmevoMetricUtility.MetricGetS("device"));
        }

        [Theory]
        [InlineData(MetricHashAlgorithm.SHA1)]
        [InlineData(MetricHashAlgorithm.SHA256)]
        public void HashedMetricKeepsTheChosenDigest(MetricHashAlgorithm algorithm)
        {
            EvmevoMetricUtility.HashedMetricSetS("user", "player@example.com", algorithm);

            HashAlgorithm hash = algorithm == MetricHashAlgorithm.SHA1 ? (HashAlgorithm)SHA1.Create() : SHA256.Create();
            // The expected value is the lowercase hex of the digest of the UTF-8 bytes, two
            // characters per byte.
            string expected = string.Concat(hash.ComputeHash(Encoding.UTF8.GetBytes("player@example.com")).Select(b => b.ToString("x2")));
            Assert.Equal(expected, EvmevoMetricUtility.MetricGetS("user"));
        }
    }
}

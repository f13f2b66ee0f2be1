/*
 * Checks how EvmevoDebug filters messages by level, notifies callbacks of level changes, and
 * routes each message either to the registered loggers or, once none are registered, to the
 * engine's console. Messages sent from the native side are covered under both run loops.
 */
using System.Collections.Generic;
using evmevo;
using Xunit;

namespace Evmevo.Tests
{
    public class LoggingTests : SdkTest
    {
        [Fact]
        public void MessagesAreFilteredByLevelAndRoutedToTheUsersLoggerOrTheEngine()
        {
            var levels = new List<EvmevoLogLevel>();
            EvmevoDebug.OnLogLevelChangedDelegate onChanged = level => levels.Add(level);
            EvmevoDebug.AddOnLogLevelChangedCallback(onChanged);
            // Only this SetLogLevel reaches the callback; after the removal the second call adds
            // nothing, so levels holds a single entry.
            EvmevoDebug.SetLogLevel(EvmevoLogLevel.Warning);
            EvmevoDebug.RemoveOnLogLevelChangedCallback(onChanged);
            EvmevoDebug.SetLogLevel(EvmevoLogLevel.Warning);

            EvmevoDebug.LogVerbose("too chatty");
            EvmevoDebug.LogWarning("heads up");
            Assert.Equal(EvmevoLogLevel.Warning, Assert.Single(levels));
            Assert.Equal(new[] { "Warning: heads up" }, Log);

            // With the collecting logger removed, output goes to the console with an EVMEVO
            // prefix, and both the Debug and the None-level messages are filtered out.
            StopCollectingLog();
            string printed = Printed(() =>
            {
                EvmevoDebug.LogError("broken");
                EvmevoDebug.LogDebug("hidden");
                EvmevoDebug.SpecifiedLog(EvmevoLogLevel.None, "never");
            });
            Assert.Equal("Error: EVMEVO: broken\n", printed);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NativeLogsAreRoutedInBothRunLoops(bool simpleRunLoop)
        {
            // Two Syncs are issued, one while the level is Warning, yet exactly one Debug line is
            // expected, even though the level is back at Debug before the last frames run.
            EvmevoCore.Initialize(Settings(simpleRunLoop));
            EvmevoCore.Sync();
            Frames();
            EvmevoDebug.SetLogLevel(EvmevoLogLevel.Warning);
            EvmevoCore.Sync();
            EvmevoDebug.SetLogLevel(EvmevoLogLevel.Debug);
            Frames();

            Assert.Single(Log, "Debug: Sync");
        }

        [Fact]
        public void UnknownNativeLogSubtypeIsAnError()
        {
            EvmevoCore.Initialize(Settings(simpleRunLoop: true));
            // A native log message with an unknown subtype becomes an error once a frame handles
            // it.
            Post("log", "trace", "x");
            Frames();

            Assert.True(Logged("Error: unhandled log subtype: trace"));
        }
    }
}

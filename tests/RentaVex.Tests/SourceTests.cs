/*
 * Drives the instrument connection directly rather than through view models. The tests cover
 * setpoints written through properties and read back as raw query text, live readings from Fetch,
 * the read cache, mode properties, protection status flags, logging of instrument errors, and
 * polling for fast-sample traces. Each test connects through the shared fixture and closes the
 * connection when done.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZENRORIX.Enums;
using ZENRORIX.Models;

namespace RentaVex.Tests
{
    [Collection("instruments")]
    public class SourceTests
    {
        readonly Instruments instr;
        public SourceTests(Instruments instr) { this.instr = instr; }

        [Fact]
        public void Setpoints_ReachTheInstrumentAndReadBack()
        {
            var m = instr.Connect();
            m.VoltageSet = 12.5;
            m.CurrentSet = 2.25;
            // Raw queries return text with three decimals, while the properties return the same
            // values as doubles.
            Assert.Equal(("12.500", "2.250"), (m.Query("VOLT?"), m.Query("CURR?")));
            Assert.Equal((12.5, 2.25), (m.VoltageSet, m.CurrentSet));
            m.Close();
        }

        [Fact]
        public void OutputOn_GivesReadingsThroughFetch()
        {
            var m = instr.Connect();
            m.VoltageSet = 12;
            m.CurrentSet = 2;
            // With the output off, Fetch still succeeds but reports zeros. The fourth reading is
            // discarded.
            Assert.True(m.Fetch(out var v, out var i, out var p, out _));
            Assert.Equal((0.0, 0.0, 0.0), (v, i, p));
            m.OutputEnabled = true;
            Assert.True(m.OutputEnabled);
            Assert.True(m.Fetch(out v, out i, out p, out _));
            // Once the output is on, the readings follow the setpoints, and power is 12 × 2 = 24.
            Assert.Equal((12.0, 2.0, 24.0), (v, i, p));
            m.Close();
            // After Close, Fetch returns false instead of throwing.
            Assert.False(m.Fetch(out _, out _, out _, out _));
        }

        [Fact]
        public void Cache_AnswersFromTheCacheUntilTurnedOff()
        {
            var m = instr.Connect();
            m.Cache = true;
            m.VoltageSet = 7;
            // Printf sends the raw command past the cache, so while caching is on, VoltageSet
            // still returns the 7 set through the property.
            m.Printf("VOLT 9");
            Assert.Equal(7, m.VoltageSet);
            m.Cache = false;
            // Turning the cache off makes the property query the instrument, which now holds 9.
            Assert.Equal(9, m.VoltageSet);
            m.Close();
        }

        // Each mode reads back as it was set, from the cache too, whether its word went out short or long.
        [Fact]
        public void Cache_ReadsBackTheModesSent()
        {
            var m = instr.Connect(Instruments.IT3130);
            m.Cache = true;
            (m.FunctionMode, m.ListMode, m.SourceFuncMode, m.ParallelRole) =
                (SourceFunctionEnum.CC, SourceFunctionEnum.CC, SourceFuncModeEnum.Battery, ParallelRoleEnum.Slave);
            Assert.Equal((SourceFunctionEnum.CC, SourceFunctionEnum.CC, SourceFuncModeEnum.Battery, ParallelRoleEnum.Slave),
                (m.FunctionMode, m.ListMode, m.SourceFuncMode, m.ParallelRole));
            m.Close();
        }

        [Fact]
        public void ProtectionFlags_AreReadAndCleared()
        {
            var m = instr.Connect();
            // This raw command makes StatusQuestion read 5, and ClearProtect brings it back to 0.
            m.Printf("STAT:QUES:SIM 5");
            Assert.Equal(5, m.StatusQuestion);
            m.ClearProtect();
            Assert.Equal(0, m.StatusQuestion);
            m.Close();
        }

        [Fact]
        public void InstrumentError_IsLoggedWithTheCommand()
        {
            var m = instr.Connect();
            Logger.GetLogs();
            // 99 is out of range, so exactly one Error entry is logged. It holds the sent command,
            // " => ", and the instrument's error reply.
            m.VoltageSet = 99;
            var log = Assert.Single(Logger.GetLogs());
            Assert.Equal((LoggerLevelEnum.Error, "VOLT 99 => -222,\"Data out of range\""), (log.Level, log.Message));
            m.Close();
        }

        [Fact]
        public void FastSample_TraceIsParsedIntoReadings()
        {
            var m = instr.Connect();
            m.VoltageSet = 12;
            m.CurrentSet = 2;
            m.OutputEnabled = true;
            // Before fast sampling is enabled, FetchTraceArray returns false.
            Assert.False(m.FetchTraceArray(out _, out _));
            m.EnableFastSample(true, 0.01);
            List<double> v = null, i = null;
            // Polls up to 100 times, 50 ms apart, which is about 5 seconds. If no trace arrives in
            // that time, the assertions below fail.
            for (int n = 0; n < 100 && !m.FetchTraceArray(out v, out i); n++)
                Thread.Sleep(50);
            Assert.NotEmpty(v);
            // Voltage and current samples come in pairs of equal length, and every sample equals
            // its setpoint, 12 V and 2 A.
            Assert.Equal(v.Count, i.Count);
            Assert.All(v, x => Assert.Equal(12, x));
            Assert.All(i, x => Assert.Equal(2, x));
            m.Close();
        }
    }
}

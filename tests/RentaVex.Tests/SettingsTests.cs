/*
 * Round-trips each settings view model against a connected instrument. One view model writes its
 * values with ApplyCommandEntry, then a fresh view model on the same connection reads them back
 * with RestoreCommandEntry, and the two sets are compared. Model-specific differences between the
 * IT3140 and IT3130 are checked through inline data. The last test saves and recalls a memory
 * slot. Every test closes its connection at the end.
 */
using System.Linq;
using CYRETOR.ViewModels;
using RentaVex.ViewModels;
using Xunit;
using ZENRORIX.Enums;
using ZENRORIX.Models;

namespace RentaVex.Tests
{
    [Collection("instruments")]
    public class SettingsTests
    {
        /// <summary>
        /// xUnit supplies this fixture through the constructor because the class is in the
        /// "instruments" collection, so the tests in that collection do not run in parallel with
        /// each other.
        /// </summary>
        readonly Instruments instr;
        public SettingsTests(Instruments instr) { this.instr = instr; }

        // Only the slews of the mode are sent; the resistance only to an IT3140; the timer through OUTP:TIM:DEL on an IT3130.
        [Theory]
        [InlineData(Instruments.IT3140, SourceFunctionEnum.CC)]
        [InlineData(Instruments.IT3130, SourceFunctionEnum.CV)]
        public void Output_ApplyThenRestore(string model, SourceFunctionEnum mode)
        {
            var m = instr.Connect(model);
            Assert.True(new OutputViewModel
            {
                InstrModel = m, Mode = mode, Power = 150, Resistance = 1.5,
                VoltageSlewPositive = 2, VoltageSlewNegative = 3, CurrentSlewPositive = 4, CurrentSlewNegative = 5,
                OutputOnDelay = 1.5, OutputOffDelay = 2.5, OutputTimerState = true, OutputTimerData = 20, SenseState = true,
                InhibitMode = InhibitModeEnum.Latch, InhibitPolarity = InhibitPolarityEnum.Inverted,
            }.ApplyCommandEntry());
            // A separate view model ensures the asserted values come from the instrument and not
            // from the one that applied them.
            var b = new OutputViewModel { InstrModel = m };
            Assert.True(b.RestoreCommandEntry());
            bool cv = mode == SourceFunctionEnum.CV;
            // For the IT3130 CV case the expected tuple is (CV, 150.0, 0), because the 1.5
            // resistance never reaches that model.
            Assert.Equal((mode, 150.0, model == Instruments.IT3140 ? 1.5 : 0), (b.Mode, b.Power, b.Resistance));
            // Slews outside the mode read back as 0.1 instead of the values given. CC expects
            // (0.1, 0.1, 4.0, 5.0) and CV expects (2.0, 3.0, 0.1, 0.1).
            Assert.Equal(cv ? (2.0, 3.0, 0.1, 0.1) : (0.1, 0.1, 4.0, 5.0),
                (b.VoltageSlewPositive, b.VoltageSlewNegative, b.CurrentSlewPositive, b.CurrentSlewNegative));
            // Delays, timer, sense and inhibit settings round-trip the same way for both models
            // and both modes.
            Assert.Equal((1.5, 2.5, true, 20.0, true, InhibitModeEnum.Latch, InhibitPolarityEnum.Inverted),
                (b.OutputOnDelay, b.OutputOffDelay, b.OutputTimerState, b.OutputTimerData, b.SenseState, b.InhibitMode, b.InhibitPolarity));
            m.Close();
        }

        [Fact]
        public void Protect_ApplyThenRestore()
        {
            var m = instr.Connect();
            // The tuple assignments fill every field of the OVP, OCP, OPP and foldback groups, so
            // each one is covered by the restore below.
            var vm = new ProtectViewModel { InstrModel = m };
            (vm.OVP.OVPEnabled, vm.OVP.OVPLevel, vm.OVP.OVPDelay, vm.OVP.VoltageLimitHigh, vm.OVP.VoltageLimitLow) = (true, 50, 1, 55, 1);
            (vm.OVP.UVPEnabled, vm.OVP.UVPLevel, vm.OVP.UVPDelay, vm.OVP.UVPWarm) = (true, 2, 3, 4);
            (vm.OCP.OCPEnabled, vm.OCP.OCPLevel, vm.OCP.OCPDelay) = (true, 20, 1.5);
            (vm.OCP.UCPEnabled, vm.OCP.UCPLevel, vm.OCP.UCPDelay, vm.OCP.UCPWarm) = (true, 0.5, 2, 3);
            (vm.OPP.OPPEnabled, vm.OPP.OPPLevel, vm.OPP.OPPDelay) = (true, 800, 2);
            (vm.FB.Foldback, vm.FB.FoldbackDelay) = (FoldbackEnum.CC, 5);
            vm.ApplyCommandEntry();
            var b = new ProtectViewModel { InstrModel = m };
            b.RestoreCommandEntry();
            // The integer literals set above, such as 50 and 1, come back as doubles, so the
            // expected values are written as 50.0 and 1.0.
            Assert.Equal((true, 50.0, 1.0, 55.0, 1.0), (b.OVP.OVPEnabled, b.OVP.OVPLevel, b.OVP.OVPDelay, b.OVP.VoltageLimitHigh, b.OVP.VoltageLimitLow));
            Assert.Equal((true, 2.0, 3.0, 4.0), (b.OVP.UVPEnabled, b.OVP.UVPLevel, b.OVP.UVPDelay, b.OVP.UVPWarm));
            Assert.Equal((true, 20.0, 1.5), (b.OCP.OCPEnabled, b.OCP.OCPLevel, b.OCP.OCPDelay));
            Assert.Equal((true, 0.5, 2.0, 3.0), (b.OCP.UCPEnabled, b.OCP.UCPLevel, b.OCP.UCPDelay, b.OCP.UCPWarm));
            Assert.Equal((true, 800.0, 2.0), (b.OPP.OPPEnabled, b.OPP.OPPLevel, b.OPP.OPPDelay));
            Assert.Equal((FoldbackEnum.CC, 5.0), (b.FB.Foldback, b.FB.FoldbackDelay));
            m.Close();
        }

        [Fact]
        public void System_IT3140_ApplyThenRestore()
        {
            var m = instr.Connect();
            Assert.True(new SystemViewModel
            {
                InstrModel = m, Source = TriggerSourceEnum.External, Direction = TriggerExternalDirectionEnum.OUT,
                PowerOnMode = PowerOnModeEnum.Last_off, BeeperState = false, BleederState = false,
            }.ApplyCommandEntry());
            // Starting with beeper and bleeder true means the false values seen after restore must
            // come from the instrument, not from the view model's starting state.
            var b = new SystemViewModel { InstrModel = m, BeeperState = true, BleederState = true };
            b.RestoreCommandEntry();
            Assert.Equal((TriggerSourceEnum.External, TriggerExternalDirectionEnum.OUT, PowerOnModeEnum.Last_off, false, false),
                (b.Source, b.Direction, b.PowerOnMode, b.BeeperState, b.BleederState));
            m.Close();
        }

        [Fact]
        public void System_IT3130_ApplyThenRestore()
        {
            var m = instr.Connect(Instruments.IT3130);
            // GetRange is called before the view models are used, and the maxima it relates to,
            // such as LinkReferMax, are asserted afterwards.
            m.GetRange();
            Assert.True(new SystemViewModel
            {
                InstrModel = m, Source = TriggerSourceEnum.Bus, PowerOnMode = PowerOnModeEnum.Last_off,
                ParallelRole = ParallelRoleEnum.Master, ParallelGroup = ParallelGroupEnum.C, ParallelNumber = 4,
                LinkState = true, LinkMode = LinkModeEnum.VOLTage, LinkRefer = 12.5, Channel = 3,
            }.ApplyCommandEntry());
            var b = new SystemViewModel { InstrModel = m };
            b.RestoreCommandEntry();
            Assert.Equal((TriggerSourceEnum.Bus, PowerOnModeEnum.Last_off), (b.Source, b.PowerOnMode));
            Assert.Equal((ParallelRoleEnum.Master, ParallelGroupEnum.C, 4), (b.ParallelRole, b.ParallelGroup, b.ParallelNumber));
            // LinkReferMax is compared as the formatted string "100.000", not as a number.
            Assert.Equal((true, LinkModeEnum.VOLTage, 12.5, "100.000", 3), (b.LinkState, b.LinkMode, b.LinkRefer, b.LinkReferMax, b.Channel));
            m.Close();
        }

        // An IT3140 has no battery function: nothing is sent (no instrument error) and nothing read.
        [Theory]
        [InlineData(Instruments.IT3130, true)]
        [InlineData(Instruments.IT3140, false)]
        public void Battery_ApplyThenRestore_OnIT3130Only(string model, bool battery)
        {
            var m = instr.Connect(model);
            m.GetRange();
            // Draining the log here limits the error check at the end to what this test causes.
            Logger.GetLogs();
            // ApplyCommandEntry returns true for both models, including the IT3140 where nothing
            // is sent.
            Assert.True(new BatteryViewModel
            {
                InstrModel = m, BatteryChargeVoltage = 14.4, BatteryChargeCurrent = 2, BatteryStopVoltage = 10,
                BatteryStopCurrent = 0.5, BatteryStopTime = 3600, BatteryStopCapacity = 12.5,
                BatteryCircleVoltage = 13.8, BatteryCircle = true,
            }.ApplyCommandEntry());
            var b = new BatteryViewModel { InstrModel = m };
            b.RestoreCommandEntry();
            // On an IT3140 every battery field stays at zero, because nothing is read back.
            Assert.Equal(battery ? (14.4, 2.0, 10.0, 0.5, 3600, 12.5) : (0, 0, 0, 0, 0, 0),
                (b.BatteryChargeVoltage, b.BatteryChargeCurrent, b.BatteryStopVoltage, b.BatteryStopCurrent, b.BatteryStopTime, b.BatteryStopCapacity));
            Assert.Equal(battery ? (13.8, true) : (0, false), (b.BatteryCircleVoltage, b.BatteryCircle));
            if (battery)
                Assert.Equal(("10.000", "86400"), (b.BatteryChargeCurrentMax, b.BatteryStopTimeMax));
            // For the IT3140 case, this confirms that skipping the battery commands left no
            // instrument error in the log.
            Assert.DoesNotContain(Logger.GetLogs(), l => l.Level == LoggerLevelEnum.Error);
            m.Close();
        }

        [Fact]
        public void Memory_SystemSaveThenRecall()
        {
            var m = instr.Connect();
            m.VoltageSet = 12;
            var vm = new SystemViewModel { InstrModel = m };
            // The returned recorder collects, in order, the messages the view model shows, so the
            // save confirmation can be asserted.
            var box = MessageBox.On(vm);
            // Slot 3 stores the 12 V setpoint. It is then overwritten with 20, and Recall(3) must
            // bring back 12.
            vm.Save(3);
            m.VoltageSet = 20;
            vm.Recall(3);
            Assert.Equal(12, m.VoltageSet);
            Assert.Equal("Save complete!", box.Shown.First());
            m.Close();
        }
    }
}

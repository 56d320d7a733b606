using System;
using Xunit;
using ZENRORIX.Enums;
using ZENRORIX.Models;

namespace RentaVex.Tests
{
    [Collection("instruments")]
    public class ConnectTests
    {
        readonly Instruments instr;
        public ConnectTests(Instruments instr) { this.instr = instr; }

        [Fact]
        public void Connect_ReadsIdentityAndPicksFamily()
        {
            var m = instr.Connect(Instruments.IT3130);
            Assert.Equal(("Stand-in", "IT-M3132", SupportFamily.IT3130), (m.Vendor, m.Model, m.Family));
            Assert.Equal(("60.000", "10.000"), (m.MaxVolt, m.MaxCurr));
            m.Close();
        }

        // null: a port nothing listens on
        [Theory]
        [InlineData(Instruments.IT3140, null)]
        [InlineData("IT-M9999", "Unsupported Model IT-M9999")]
        [InlineData(null, "Exception:")]
        public void CanInitialize_RefusesUnknownModelAndClosedPort(string model, string warning)
        {
            // With no model, the port comes from FreePort, which releases it again, so the
            // expected warning is the one starting with "Exception:".
            var rsrc = model == null ? $"TCPIP0::127.0.0.1::{Instruments.FreePort()}::SOCKET" : instr.Rsrc(model);
            var m = new InstrModel(rsrc);
            Logger.GetLogs();
            Assert.Equal(warning == null, m.CanInitialize());
            Assert.False(m.Initialized);
            if (warning != null)
                Assert.Contains(Logger.GetLogs(), l => l.Level == LoggerLevelEnum.Warnning && l.Message.Contains(warning) && l.Message.EndsWith("@" + rsrc));
        }

        [Theory]
        [InlineData("IT-M3142", true, SupportFamily.IT3140)]
        [InlineData("IT-M3132E", true, SupportFamily.IT3140)]
        [InlineData("IT-M3132", true, SupportFamily.IT3130)]
        [InlineData("IT-M3100", true, SupportFamily.IT3130)]
        [InlineData("IT-M9999", false, SupportFamily.IT3140)]
        [InlineData("", false, SupportFamily.IT3140)]
        public void GetFamily_FollowsTheModelName(string model, bool known, SupportFamily family)
        {
            // The resource name is never opened, because getfamily works on the model string
            // alone; for an unknown or empty name it returns false and f comes out as IT3140.
            Assert.Equal(known, new InstrModel("unused").getfamily(model, out var f));
            Assert.Equal(family, f);
        }

        [Theory]
        [InlineData(InterfaceTypeEnum.Lan, "TCPIP0::192.0.2.7::inst0::INSTR")]
        [InlineData(InterfaceTypeEnum.Com, "ASRL3::INSTR")]
        [InlineData(InterfaceTypeEnum.Usb, "USB0::0x2EC7::0x3130::SN1::INSTR")]
        [InlineData(InterfaceTypeEnum.Gpib, "GPIB0::5::INSTR")]
        [InlineData(InterfaceTypeEnum.Any, "TCPIP0::192.0.2.7::inst0::INSTR;ASRL3::INSTR;USB0::0x2EC7::0x3130::SN1::INSTR;GPIB0::5::INSTR")]
        public void FindRsrcs_ReturnsTheAskedInterfaceOnly(InterfaceTypeEnum type, string expected)
        {
            var saved = Environment.GetEnvironmentVariable("VISA_RESOURCES");
            // The stub's Find lists resources from this variable, so the test sets four of them
            // and puts the old value back in finally for the tests that follow.
            Environment.SetEnvironmentVariable("VISA_RESOURCES", "TCPIP0::192.0.2.7::inst0::INSTR;ASRL3::INSTR;USB0::0x2EC7::0x3130::SN1::INSTR;GPIB0::5::INSTR");
            try { Assert.Equal(expected.Split(';'), InstrModel.FindRsrcs(type)); }
            finally { Environment.SetEnvironmentVariable("VISA_RESOURCES", saved); }
        }
    }
}

/*
 * Checks the I2CFpgaDesign plug-in: its embedded bitstream, one-time bring-up of the I2C engine in
 * InitDut, and the continuity and empty-socket tests.
 */
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.Fpga;
using Xunit;

namespace Tests
{
    public class FpgaDesignTests
    {
        [Fact]
        public void BitstreamIsTheEmbeddedResource()
        {
            using var bitstream = new AlgoI2CPhy.I2CFpgaDesign().FpgaBitStream;
            Assert.True(bitstream.Length > 0);
        }

        [Fact]
        public void InitDutBringsUpTheI2CEngineOnceWithTheHostsControl()
        {
            var host = new TestHost();

            // The design offers no control block of its own; the values in registers 1 and 9 were
            // written when the TestHost constructor called InitDut.
            Assert.Null(host.ConstructHardwareControl(new RegisterBank()));
            Assert.Equal(500u, host.Reg(1));
            Assert.Equal(8000000u, host.Reg(9));

            var otherRegisters = new RegisterBank();
            host.InitDut(otherRegisters, new HardwareControl(), new Dut { Id = 2 }, new DutData());
            // After a second InitDut on another bank, the clock setting still lands in the first
            // bank and the other stays 0, while the DUT id follows the new call.
            host.Api.ClockSpeed = AlgoI2CPhy.I2CClock.Khz400;
            Assert.Equal(125u, host.Reg(1));
            Assert.Equal(0u, otherRegisters.GetRegister(1).Read());
            Assert.Equal(2, host.DutId);
        }

        private static TestHost WithEx5Open(TestHost host)
        {
            ((PinResource)host.Pin("EX5")).Connected = false;
            return host;
        }

        [Fact]
        public void ContinuityPassesOnlyWhenEveryChosenPinIsConnected()
        {
            // An empty filter passes with all pins connected but fails once EX5 is open, so every
            // control pin is checked.
            Assert.True(new TestHost().DoContinuityTest());
            Assert.False(WithEx5Open(new TestHost()).DoContinuityTest());
            Assert.False(WithEx5Open(new TestHost("EX3", "EX5")).DoContinuityTest());
            Assert.True(WithEx5Open(new TestHost("EX3", "EX5&SKIP")).DoContinuityTest());

            // Only the SKIP suffix drops a pin from the test; another suffix still checks EX5.
            Assert.False(WithEx5Open(new TestHost("EX3", "EX5&A2")).DoContinuityTest());

            // A filtered name the control lacks throws ViperException with code NoDriver.
            var error = Assert.Throws<ViperExceptions.ViperException>(() => new TestHost("EX3", "EX99").DoContinuityTest());
            Assert.Equal(ErrorCodes.NoDriver, (ErrorCodes)error.Code);
        }

        [Fact]
        public void EmptySocketFailsOnAnOpenInterposerPin()
        {
            var host = new TestHost();
            var pin = new PinResource("EX17");
            host.InterposerPinResources.Add(pin);
            Assert.True(host.DoEmptySocketTest());

            pin.Connected = false;
            Assert.False(host.DoEmptySocketTest());
        }
    }
}

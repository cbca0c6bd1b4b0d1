using AlgoI2CPhy;
using Xunit;

namespace Tests
{
    public class I2CApiTests
    {
        private readonly TestHost _host = new TestHost();

        private bool[] AddressPins() => new[] { _host.Api.ReadPin("EX9"), _host.Api.ReadPin("EX10"), _host.Api.ReadPin("EX11") };

        [Fact]
        public void AddressBitsDriveA0ToA2OnEx9ToEx11()
        {
            _host.Api.SetAddressLines(0x1);
            Assert.Equal(new[] { true, false, false }, AddressPins());

            _host.Api.SetAddressLines(0x6);
            Assert.Equal(new[] { false, true, true }, AddressPins());
        }

        [Fact]
        public void CrcSeedGoesToItsRegisterAndTheModeToControlBits13To15()
        {
            _host.Registers.GetRegister(22).Write(7);
            _host.Registers.GetRegister(11).Write(0xCAFE);

            var control = _host.Api.SetCrcLoadValue(0x1234ABCD, DutCrcMode.CrcOnRead);

            Assert.Equal(0x1234ABCDu, _host.Reg(18));
            Assert.Equal(7u, _host.Reg(22));
            Assert.Equal(2u, (control >> 13) & 7);
            Assert.Equal(0xCAFEu, _host.Api.GetCrcResultRegisterValue());
        }
    }
}

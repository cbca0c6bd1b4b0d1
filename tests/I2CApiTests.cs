using AlgoI2CPhy;
using Xunit;

namespace Tests
{
    public class I2CApiTests
    {
        private readonly TestHost _host = new TestHost();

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

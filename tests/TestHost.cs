using AlgoI2CPhy;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.Fpga;

namespace Tests
{
    /// <summary>
    /// The stand-in host, with the design and its I2C API brought up by InitDut as the host does.
    /// </summary>
    public class TestHost : I2CFpgaDesign
    {
        public readonly RegisterBank Registers = new RegisterBank();
        public readonly HardwareControl ControlBlock = new HardwareControl();
        public readonly DutData Data = new DutData();

        public TestHost(params string[] pinResourceFilter)
        {
            PinResourceFilter = pinResourceFilter;
            InitDut(Registers, ControlBlock, new Dut { Id = 1 }, Data);
        }

        public VhdlI2CApi Api => (VhdlI2CApi)I2CApi;

        public uint Reg(int index) => Registers.GetRegister(index).Read();

        public IPinResource Pin(string name) => ControlBlock.PinResources.Find(x => x.PinName == name);
    }
}

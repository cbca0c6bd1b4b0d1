using System;
using System.Linq;
using System.Reflection;

using AlgoFoundation;
using AlgoI2CPhy;
using AlbeRo.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.Fpga;

namespace HostExample
{
    /// <summary>
    /// A device algorithm: it chooses its continuity pins and drives a two-byte-address device
    /// through I2CApi. The device and supplies are passed in only to show what they received.
    /// </summary>
    public class DeviceAlgorithm : I2CFpgaDesign
    {
        public DeviceAlgorithm()
        {
            PinResourceFilter = new[] { "EX3", "EX4", "EX5&SKIP" };
        }

        private static void Print(string operation, I2CApiResponse response)
        {
            Console.WriteLine("{0}: Fail={1} {2}", operation, response.Fail, response.ResponseString);
        }

        public void Run(IHardware device, HardwareControl supplies, byte[] pages)
        {
            I2CApi.ClockSpeed = I2CClock.Khz400;
            I2CApi.DeviceSelectAddress = 0xA0;
            I2CApi.AddressCount = 2;

            var written = I2CApi.WriteFifoData(0x10, new byte[] { 0x11, 0x22, 0x33, 0x44 }, 4);
            Console.WriteLine("FIFO write: Fail={0}, write FIFO received 0x{1:X8}", written.Fail, device.GetRegister(19).Read());
            // the device's answer, as it would put it into the read FIFO
            device.GetRegister(20).Write(0x44332211);
            var read = I2CApi.ReadFifoData(0x10, 4);
            Console.WriteLine("FIFO read: Fail={0}, bytes {1}", read.Fail, BitConverter.ToString(read.ResponseData));

            I2CApi.BeginWriteData(2, 16, 32, 0, 0);
            Print("Write", I2CApi.EndData(1000, "Write"));
            I2CApi.BeginVerifyData(2, 16, 32, 0, 0, 0);
            Print("Verify", I2CApi.EndData(1000, "Verify"));
            Print("Read", I2CApi.ReadData(0, 2, 16, pages, 1000, 0));
            I2CApi.WriteBufferToLogFile("Pages read:", pages);

            I2CApi.VccPowerUp(3.3f);
            I2CApi.VioPowerUp(1.8f);
            Console.WriteLine("Power up: Vcc {0} V, Vio {1} V", supplies.Vcc, supplies.Vio);
            I2CApi.VccPowerDown();
            I2CApi.VioPowerDown();
            Console.WriteLine("Power down: Vcc {0} V, Vio {1} V", supplies.Vcc, supplies.Vio);
        }
    }

    /// <summary>
    /// Plays the programmer host on the stand-in host from stubs/, then runs the algorithm.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var device = new RegisterBank();
            var control = new HardwareControl();
            var dutData = new DutData { Buffer = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray() };
            var design = new DeviceAlgorithm();

            Console.WriteLine("Bitstream: {0} bytes", design.FpgaBitStream.Length);
            // the design gives no control block, so the host hands its own to InitDut
            design.InitDut(device, design.ConstructHardwareControl(new RegisterBank()) ?? control, new Dut { Id = 1 }, dutData);
            design.InterposerPinResources.Add(new PinResource("EX17"));
            Console.WriteLine("Empty socket test: {0}", design.DoEmptySocketTest() ? "pass" : "fail");
            Console.WriteLine("Continuity test: {0}", design.DoContinuityTest() ? "pass" : "fail");

            var performance = new AlgoPerformance();
            foreach (var property in typeof(AlgoPerformance).GetProperties().Where(p => p.IsDefined(typeof(ConfigurableAttribute))))
            {
                Console.WriteLine("{0} = {1}", property.Name, property.GetValue(performance));
            }

            design.Run(device, control, new byte[32]);
        }
    }
}

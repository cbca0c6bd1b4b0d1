// Stand-in for the programmer host's FPGA side: the contracts a design plug-in implements, and a
// DUT register bank of 32-bit registers in place of the FPGA hardware.
using System.Collections.Generic;
using System.IO;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.Fpga
{
    public interface IRegister
    {
        void Write(uint value);
        uint Read();
        void WriteBitMask(uint value, int bitPosition, int width);
        uint ReadBitMask(int bitPosition, int width);
    }

    public interface IHardware
    {
        IRegister GetRegister(int index);
    }

    public interface IDutFpga
    {
        Stream FpgaBitStream { get; }
        IHardwareControl ConstructHardwareControl(IHardware controlHardware);
        void InitDut(IHardware dutHardware, IHardwareControl control, IDut dut, IDutData dutData);
        bool DoContinuityTest();
    }

    public interface IDutDeviceInSocketTests
    {
        List<IPinResource> InterposerPinResources { get; }
        string[] PinResourceFilter { get; }
        bool DoEmptySocketTest();
    }

    public class Register : IRegister
    {
        private uint _value;

        public virtual void Write(uint value)
        {
            _value = value;
        }

        public virtual uint Read()
        {
            return _value;
        }

        public void WriteBitMask(uint value, int bitPosition, int width)
        {
            var mask = Mask(width) << bitPosition;
            _value = (_value & ~mask) | ((value << bitPosition) & mask);
        }

        public uint ReadBitMask(int bitPosition, int width)
        {
            return (_value >> bitPosition) & Mask(width);
        }

        private static uint Mask(int width)
        {
            return (1u << width) - 1;
        }
    }

    /// <summary>
    /// A FIFO port: Write appends a word, Read takes the oldest (0 when empty).
    /// </summary>
    public class FifoRegister : Register
    {
        private readonly Queue<uint> _words = new Queue<uint>();

        public override void Write(uint value)
        {
            _words.Enqueue(value);
        }

        public override uint Read()
        {
            return _words.Count > 0 ? _words.Dequeue() : 0;
        }
    }

    public class RegisterBank : IHardware
    {
        private readonly Dictionary<int, Register> _registers = new Dictionary<int, Register>();

        /// <summary>
        /// Registers 19 and 20 are the write and read FIFO ports.
        /// </summary>
        public IRegister GetRegister(int index)
        {
            if (!_registers.TryGetValue(index, out var register))
            {
                register = index == 19 || index == 20 ? new FifoRegister() : new Register();
                _registers[index] = register;
            }
            return register;
        }
    }
}

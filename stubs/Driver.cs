// Stand-in for the programmer host's driver framework: the DUT, its data path, the control block
// with its pin electronics and supplies, and the host's error codes and exception.
using System;
using System.Collections.Generic;

namespace DataIO.Viper.DriverInterface.Driver
{
    public enum ErrorCodes
    {
        NoDriver
    }

    public static class ViperExceptions
    {
        public class ViperException : Exception
        {
            public ViperException(Enum code, string message) : base(message)
            {
                Code = code;
            }

            public Enum Code { get; }
        }
    }

    public interface IDut
    {
        int Id { get; }
    }

    public interface IDutData
    {
        void ReadFromDut(int dutId, byte[] data, int length);
    }

    public interface IPinResource
    {
        string PinName { get; }
        void SetPin(IDut dut, IHardwareControl control, bool value);
        bool ReadPin(IDut dut, IHardwareControl control);
        bool ContinuityTest(IDut dut, IHardwareControl control);
    }

    public interface IHardwareControl
    {
        List<IPinResource> PinResources { get; }
        void VccPowerUp(IDut dut, float voltage);
        void VioPowerUp(IDut dut, float voltage);
        void VccPowerDown(IDut dut);
        void VioPowerDown(IDut dut);
    }

    public interface IFeatureDiscovery
    {
    }

    public class Dut : IDut
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// The device's memory as the host reads it: ReadFromDut copies from Buffer, which the caller fills.
    /// </summary>
    public class DutData : IDutData
    {
        public byte[] Buffer { get; set; } = new byte[0];

        public void ReadFromDut(int dutId, byte[] data, int length)
        {
            Array.Copy(Buffer, data, length);
        }
    }

    /// <summary>
    /// A pin keeps the level it was last set to; its continuity is its connected state.
    /// </summary>
    public class PinResource : IPinResource
    {
        private bool _level;

        public PinResource(string pinName)
        {
            PinName = pinName;
        }

        public string PinName { get; }
        public bool Connected { get; set; } = true;

        public void SetPin(IDut dut, IHardwareControl control, bool value)
        {
            _level = value;
        }

        public bool ReadPin(IDut dut, IHardwareControl control)
        {
            return _level;
        }

        public bool ContinuityTest(IDut dut, IHardwareControl control)
        {
            return Connected;
        }
    }

    /// <summary>
    /// The control block: the socket's pins and the Vcc and Vio voltages last applied (0 after power down).
    /// </summary>
    public class HardwareControl : IHardwareControl, IFeatureDiscovery
    {
        public List<IPinResource> PinResources { get; } = new List<IPinResource>
        {
            new PinResource("EX3"), new PinResource("EX4"), new PinResource("EX5"), new PinResource("EX9"),
            new PinResource("EX10"), new PinResource("EX11"), new PinResource("EX17")
        };

        public float Vcc { get; private set; }
        public float Vio { get; private set; }

        public void VccPowerUp(IDut dut, float voltage)
        {
            Vcc = voltage;
        }

        public void VioPowerUp(IDut dut, float voltage)
        {
            Vio = voltage;
        }

        public void VccPowerDown(IDut dut)
        {
            Vcc = 0;
        }

        public void VioPowerDown(IDut dut)
        {
            Vio = 0;
        }
    }
}

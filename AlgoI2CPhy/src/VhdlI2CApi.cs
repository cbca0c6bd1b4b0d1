/*
 * Drives an FPGA-hosted I2C controller for one DUT through register indices 0 to 23 of the DUT
 * hardware. It also uses pin resources and supply control from the hardware-control object.
 * Setting a property writes the matching register and keeps a cached copy, which the getter
 * returns without touching hardware. Bulk page transfers have two halves. A Begin method programs
 * address, page count, page size, delays and control bits, then sets the start bit. EndReadData or
 * EndData then polls core status bit 2 until it clears and checks bit 3 for an error. Short
 * transfers stage their bytes through the 32-bit write and read FIFO registers instead.
 */
using System;

using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.Fpga;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace AlgoI2CPhy
{
    public enum I2CVoltage
    {
        V33,
        V18
    }

    public enum I2CResponseStatus
    {
        Success,
        Timeout,
        BadCmdEcho,
        CrcError,
    }

    /// <summary>
    /// The numeric member values are not the patterns written to hardware. SetCrcLoadValue maps
    /// each member to its own 3-bit value for control bits 13 to 15. For example, CrcOnRead (1)
    /// writes 2 and CrcOnReadBufferMode (3) writes 6.
    /// </summary>
    public enum DutCrcMode
    {
        DisableSocketCrcEngine = 0,
        CrcOnRead = 1,
        CrcOnWrite = 2,
        CrcOnReadBufferMode = 3,
        CrcOnWriteBufferMode = 4
    }

    public enum I2CResponseType
    {
        NoResponse,
        Response1,
        Response1B,
        Response2,
        Response3,
        Response6,
        Response7
    }

    /// <summary>
    /// Each member is turned into a divider count by the ClockSpeed setter, not by its ordinal
    /// value.
    /// </summary>
    public enum I2CClock
    {
        Off,
        Khz10,
        Khz12_5,
        Khz25,
        Khz50,
        Khz100,
        Khz200,
        Khz400,
        Mhz1
    }

    /// <summary>
    /// Getters for the settable properties return cached fields, so they only reflect hardware
    /// state written through this object.
    /// </summary>
    public class VhdlI2CApi : IAlgoI2CApi
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private readonly IRegister _i2CCtrlReg0;
        private readonly IRegister _i2CClkFreqReg1;
        private readonly IRegister _i2CDevAddressReg2;
        private readonly IRegister _i2CMemAddressReg3;
        private readonly IRegister _i2CPageCountReg4;
        private readonly IRegister _i2CPageSizeReg5;
        private readonly IRegister _i2CAddressCountReg6;
        private readonly IRegister _i2CPageDelayReg7;
        private readonly IRegister _i2CErrorReg8;
        private readonly IRegister _i2CTimeOutReg9;
        private readonly IRegister _i2CAddressIncSizeReg10;
        private readonly IRegister _i2CcrcResultReg11;
        private readonly IRegister _i2CVerifyExpectedReg12;
        private readonly IRegister _i2CVerifyActualReg13;
        private readonly IRegister _i2CVerifyAddressReg14;
        private readonly IRegister _i2CCoreStatusReg15;
        private readonly IRegister _i2CManualDirReg16;
        private readonly IRegister _i2CManualDataReg17;
        private readonly IRegister _i2CcrcLoadValueReg18;
        private readonly IRegister _i2CWriteDataFifoReg19;
        private readonly IRegister _i2CReadDataFifoReg20;
        private readonly IRegister _i2CFifoStatusReg21;
        private readonly IRegister _i2CRetryTimerReg22;
        private readonly IRegister _i2CStartDelayReg23;
        /// <summary>
        /// Holds the last clock accepted by ClockSpeed; it is updated only after the divider
        /// register write.
        /// </summary>
        private I2CClock _clock;
        private readonly IDutData _dutData;
        private readonly IHardwareControl _control;
        private readonly IDut _dut;
        /// <summary>
        /// Kept in 8-bit form, while register 2 receives it shifted right by one.
        /// SetWordAddressInSlaveAddress rewrites bits 1 to 3 of it.
        /// </summary>
        private byte _deviceSelectAddress;
        private byte _addressCount;
        private uint _addressIncrementSize;
        private uint _deviceWordAddress;
        /// <summary>
        /// Number of device-select bits (0 to 3) that carry high word-address bits; only bits 0 and
        /// 1 reach the control register.
        /// </summary>
        private byte _wordAddrSlaveBits;
        /// <summary>
        /// Byte address at which the current slice starts. EndData adds it to the verify word index
        /// to report a failing byte range.
        /// </summary>
        private long _currentDevAddress;

        public int DmaTimeoutMs { get; set; }

        /// <summary>
        /// The registers are fetched before anything else because the ClockSpeed setter below
        /// writes register 1. The controller reset runs last, after the defaults are in place.
        /// </summary>
        public VhdlI2CApi(IHardware dutHardware, IHardwareControl control, IDut dut, IDutData data)
        {
            _i2CCtrlReg0 = dutHardware.GetRegister(0);
            _i2CClkFreqReg1 = dutHardware.GetRegister(1);
            _i2CDevAddressReg2 = dutHardware.GetRegister(2);
            _i2CMemAddressReg3 = dutHardware.GetRegister(3);
            _i2CPageCountReg4 = dutHardware.GetRegister(4);
            _i2CPageSizeReg5 = dutHardware.GetRegister(5);
            _i2CAddressCountReg6 = dutHardware.GetRegister(6);
            _i2CPageDelayReg7 = dutHardware.GetRegister(7);
            _i2CErrorReg8 = dutHardware.GetRegister(8);
            _i2CTimeOutReg9 = dutHardware.GetRegister(9);
            _i2CAddressIncSizeReg10 = dutHardware.GetRegister(10);
            _i2CcrcResultReg11 = dutHardware.GetRegister(11);
            _i2CVerifyExpectedReg12 = dutHardware.GetRegister(12);
            _i2CVerifyActualReg13 = dutHardware.GetRegister(13);
            _i2CVerifyAddressReg14 = dutHardware.GetRegister(14);
            _i2CCoreStatusReg15 = dutHardware.GetRegister(15);
            _i2CManualDirReg16 = dutHardware.GetRegister(16);
            _i2CManualDataReg17 = dutHardware.GetRegister(17);
            _i2CcrcLoadValueReg18 = dutHardware.GetRegister(18);
            _i2CWriteDataFifoReg19 = dutHardware.GetRegister(19);
            _i2CReadDataFifoReg20 = dutHardware.GetRegister(20);
            _i2CFifoStatusReg21 = dutHardware.GetRegister(21);
            _i2CRetryTimerReg22 = dutHardware.GetRegister(22);
            _i2CStartDelayReg23 = dutHardware.GetRegister(23);

            _dutData = data;
            _dut = dut;
            _control = control;
            ClockSpeed = I2CClock.Khz100;
            DmaTimeoutMs = 1000;
            ResetCommandInterface();
        }

        /// <summary>
        /// Writes a divider count to register 1; a larger count gives a slower clock. Every named
        /// frequency times its count gives 50,000,000: 100 kHz gives 500 and 400 kHz gives 125. An
        /// undefined enum value throws before the cache changes.
        /// </summary>
        public I2CClock ClockSpeed
        {
            get { return _clock; }
            set
            {
                switch (value)
                {
                    case I2CClock.Off:
                        _i2CClkFreqReg1.Write(25000);
                        break;
                    case I2CClock.Khz10:
                        _i2CClkFreqReg1.Write(5000);
                        break;
                    case I2CClock.Khz12_5:
                        _i2CClkFreqReg1.Write(4000);
                        break;
                    case I2CClock.Khz25:
                        _i2CClkFreqReg1.Write(2000);
                        break;
                    case I2CClock.Khz50:
                        _i2CClkFreqReg1.Write(1000);
                        break;
                    case I2CClock.Mhz1:
                        _i2CClkFreqReg1.Write(50);
                        break;
                    case I2CClock.Khz100:
                        _i2CClkFreqReg1.Write(500);
                        break;
                    case I2CClock.Khz200:
                        _i2CClkFreqReg1.Write(250);
                        break;
                    case I2CClock.Khz400:
                        _i2CClkFreqReg1.Write(125);
                        break;
                    default:
                        throw new ArgumentException("Unsupported Clock Speed");
                }
                _clock = value;
            }
        }


        /// <summary>
        /// Register 2 gets the 7-bit form: 0xA0 is written as 0x50, so bit 0 of the value never
        /// reaches hardware.
        /// </summary>
        public byte DeviceSelectAddress
        {
            get { return _deviceSelectAddress; }
            set
            {
                _i2CDevAddressReg2.Write((uint)(value >> 1));
                _deviceSelectAddress = value;
            }
        }


        /// <summary>
        /// Number of word-address bytes. SetWordAddressInSlaveAddress also uses it as the byte
        /// shift that finds the word-address bits beyond those bytes.
        /// </summary>
        public byte AddressCount
        {
            get { return _addressCount; }
            set
            {
                _i2CAddressCountReg6.Write(value);
                _addressCount = value;
            }
        }


        /// <summary>
        /// Bit 0 of the value goes to control bit 19 and bit 1 goes to bit 20. Set this,
        /// AddressCount and DeviceSelectAddress before DeviceWordAddress, because that setter reads
        /// all three.
        /// </summary>
        public byte WordAddressBitsInSlaveAddress
        {
            get { return _wordAddrSlaveBits; }
            set
            {
                _wordAddrSlaveBits = value;
                _i2CCtrlReg0.WriteBitMask((uint)((_wordAddrSlaveBits & 1) == 1 ? 1 : 0), 19, 1);
                _i2CCtrlReg0.WriteBitMask((uint)((_wordAddrSlaveBits & 2) == 2 ? 1 : 0), 20, 1);
            }
        }


        /// <summary>
        /// The full address goes to register 3 first. Any bits above AddressCount bytes are then
        /// folded into the device-select address.
        /// </summary>
        public uint DeviceWordAddress
        {
            get { return _deviceWordAddress; }
            set
            {
                _deviceWordAddress = value;
                _i2CMemAddressReg3.Write(value);
                //set word address bits in slave address bits
                SetWordAddressInSlaveAddress(_deviceWordAddress);
            }
        }


        /// <summary>
        /// Reads register 8 live on every access; nothing is cached.
        /// </summary>
        public uint DeviceErrorRegister
        {
            get { return _i2CErrorReg8.Read(); }
        }


        /// <summary>
        /// Register 10 receives the step added to the word address per page; the Begin methods set
        /// it to the page length.
        /// </summary>
        public uint AddressIncrementSize
        {
            get { return _addressIncrementSize; }
            set
            {
                _i2CAddressIncSizeReg10.Write(value);
                _addressIncrementSize = value;
            }
        }

        /// <summary>
        /// Pulses control bit 2 and then bit 7, each 1 then 0, so each ends cleared. It then loads
        /// the timeout register and zeroes the error register. Clock, address and page registers
        /// are left as they were.
        /// </summary>
        public void ResetCommandInterface()
        {
            // reset the controller
            _i2CCtrlReg0.WriteBitMask(1u, 2, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 2, 1);
            // clear the error register
            _i2CCtrlReg0.WriteBitMask(1u, 7, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 7, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 7, 1); // wait for a 100 nsec
            _i2CTimeOutReg9.Write(8000000);
            _i2CErrorReg8.Write(0);
        }

        /// <summary>
        /// Only bits 0 to 2 of the argument are used; higher bits are ignored.
        /// </summary>
        public void SetAddressLines(byte slaveAddress)
        {
            bool value;
            IPinResource pin;
            // Address bits 0, 1 and 2 drive EX9 (A0), EX10 (A1) and EX11 (A2) in that order. A pin
            // missing from the resources is skipped silently.
            value = (slaveAddress & 0x1) == 0x1;
            pin = _control.PinResources.Find(x => x.PinName == "EX9");
            pin?.SetPin(_dut, _control, value);

            value = (slaveAddress & 0x2) == 0x2;
            pin = _control.PinResources.Find(x => x.PinName == "EX10");
            pin?.SetPin(_dut, _control, value);

            value = (slaveAddress & 0x4) == 0x4;
            pin = _control.PinResources.Find(x => x.PinName == "EX11");
            pin?.SetPin(_dut, _control, value);
        }


        /// <summary>
        /// Returns false both when the pin reads low and when no pin of that name exists; the two
        /// cases differ only in the console message.
        /// </summary>
        public bool ReadPin(string pinName)
        {
            bool value = false;
            IPinResource pin = _control.PinResources.Find(x => x.PinName == pinName);
            if (pin != null)
            {
                value = pin.ReadPin(_dut, _control);
            }
            else
            {
                Console.WriteLine("DUT{0} - Pin does not exist - Can not be read.", _dut.Id, value);
            }
            return value;
        }


        /// <summary>
        /// A missing pin produces only a console message, with no exception, so callers cannot
        /// detect the failure from the return.
        /// </summary>
        public void SetPin(string pinName, bool pinValue)
        {
            IPinResource pin = _control.PinResources.Find(x => x.PinName == pinName);
            if (pin != null)
            {
                pin.SetPin(_dut, _control, pinValue);
            }
            else
            {
                Console.WriteLine("DUT{0} - Pin does not exist - Value:{1} can not be set.", _dut.Id, pinValue);
            }
        }


        /// <summary>
        /// Drives pin EX17; a missing pin is only reported on the console.
        /// </summary>
        public void SetWriteControl(bool writeControl)
        {
            IPinResource pin = _control.PinResources.Find(x => x.PinName == "EX17");
            if (pin != null)
            {
                pin.SetPin(_dut, _control, writeControl);
            }
            else
            {
                Console.WriteLine("DUT{0} - Write Control Pin is not defined - Value:{1} can not be set.", _dut.Id, writeControl);
            }
        }


        /// <summary>
        /// Drives pin EX5 with the given level unchanged; a missing pin is only reported on the
        /// console.
        /// </summary>
        public void SetReset(bool resetValue)
        {
            IPinResource pin = _control.PinResources.Find(x => x.PinName == "EX5");
            if (pin != null)
            {
                pin.SetPin(_dut, _control, resetValue);
            }
            else
            {
                Console.WriteLine("DUT{0} - Reset Pin is not defined - Value:{1} can not be set.", _dut.Id, resetValue);
            }
        }


        //execute the  entire sequence of verify
        //sliceSize in byte
        //sliceOffset in slice
        public I2CApiResponse BeginVerifyData(long numberOfPages, long pageLength,
            long sliceSizeByte, long sliceOffset,
            uint readPageDelay, uint startDelay)
        {
            //reset the command interface first
            ResetCommandInterface();

            //The response reflects  if the write is successful
            //it doesn't echo the content of the response
            var response = new I2CApiResponse();
            // The response starts as a pass; hardware outcome is known only after EndData polls
            // the core status.
            response.Fail = false;
            // The slice offset counts pages. For example, sliceOffset 3 with pageLength 256 starts
            // at word address 768 and steps 256 per page.
            AddressIncrementSize = (uint)pageLength;
            DeviceWordAddress = (uint)(sliceOffset * pageLength);
            _i2CPageCountReg4.Write((uint)numberOfPages);
            _i2CPageSizeReg5.Write((uint)pageLength);
            _i2CPageDelayReg7.Write(readPageDelay);
            _i2CStartDelayReg23.Write(startDelay);
            // Kept for EndData, which adds the verify index to it to report a failing address.
            _currentDevAddress = pageLength * sliceOffset;

            //always disable input verification in retry ctrl register
            _i2CCtrlReg0.WriteBitMask(0, 17, 1);
            // use per page delay for sequentials read start
            _i2CCtrlReg0.WriteBitMask((uint)(readPageDelay != 0 ? 1 : 0), 5, 1);
            // enable start delay if it was programmed
            _i2CCtrlReg0.WriteBitMask((uint)(startDelay != 0 ? 1 : 0), 18, 1);

            // read mode when verify during read is enabled
            _i2CCtrlReg0.WriteBitMask(1, 6, 1);
            // issue command for sequential read
            _i2CCtrlReg0.WriteBitMask(0x0, 1, 1);
            // Bit 1 is cleared before bit 0 is set, so the read direction is in place when the
            // transfer starts. The method returns at once while hardware keeps running.
            _i2CCtrlReg0.WriteBitMask(0x1, 0, 1);

            return response;
        }

        /// <summary>
        /// Runs synchronously. It starts the read, then pulls numberOfPages × pageLength bytes
        /// through the DUT data path into data, then waits on the status bits. The byte count is
        /// cast to int, so data must hold at least that many bytes.
        /// </summary>
        public I2CApiResponse ReadData(long address, long numberOfPages, long pageLength, byte[] data, long timeout,
            uint readPageDelay)
        {
            BeginReadData(address, numberOfPages, pageLength, readPageDelay);

            _dutData.ReadFromDut(_dut.Id, data, (int)(numberOfPages * pageLength));
            return EndReadData(timeout);
        }

        /// <summary>
        /// Unlike the other Begin methods, this one clears only the error bits and does not reset
        /// the controller. AddressIncrementSize and the start delay keep whatever values they had.
        /// It always returns false.
        /// </summary>
        public bool BeginReadData(long address, long numberOfPages, long pageLength, uint readPageDelay)
        {
            ResetErrorBits();

            DeviceWordAddress = (uint)address;
            _i2CPageCountReg4.Write((uint)numberOfPages);
            _i2CPageSizeReg5.Write((uint)pageLength);
            _i2CPageDelayReg7.Write(readPageDelay);
            // always disable input verification in retry ctrl register
            _i2CCtrlReg0.WriteBitMask(0, 17, 1);
            // use per page delay for sequentials read start
            _i2CCtrlReg0.WriteBitMask((uint)(readPageDelay != 0 ? 1 : 0), 5, 1);
            // no write-verify during read
            _i2CCtrlReg0.WriteBitMask(0, 6, 1);
            // issue command for sequential read
            _i2CCtrlReg0.WriteBitMask(0x0, 1, 1);
            _i2CCtrlReg0.WriteBitMask(0x1, 0, 1);
            return false;
        }

        /// <summary>
        /// The read-path counterpart of EndData. A timeout reports no error code, and the loop
        /// always yields with Thread.Sleep(0) between polls.
        /// </summary>
        public  I2CApiResponse EndReadData(long errorTimeoutMs)
        {
            var response = new I2CApiResponse {Fail = false};
            //wait for dma to finish
            Stopwatch sw= new Stopwatch();
            sw.Restart();
            // Status bit 2 stays set while the transfer is busy; bit 3, checked after it clears,
            // flags an error.
            while (_i2CCoreStatusReg15.ReadBitMask(2, 1) != 0) // extra wait
            {
                if (sw.ElapsedMilliseconds > errorTimeoutMs)
                {
                    response.Fail = true;
                    response.ResponseString = "DMA read during read timed out";
                    return response;
                }
                Thread.Sleep(0);
            }
            //tester in busy state, read timeout
            if (_i2CCoreStatusReg15.ReadBitMask(3, 1) != 0) // Error
            {
                response.Fail = true;
                var errorCode = _i2CErrorReg8.Read();
                response.ResponseString = string.Format("Read Error: Error codes:0x{0:X8} = {1}", errorCode,
                    ExpandErrorCode(errorCode));
                return response;
            }
            return response;
        }


        /// <summary>
        /// Returns the live value of register 11 with no reset or mode change.
        /// </summary>
        public uint GetCrcResultRegisterValue()
        {
            return _i2CcrcResultReg11.Read();
        }

        /// <summary>
        /// The seed goes to register 18 before control bit 12 is pulsed, so the reset sees the new
        /// value. The return is the whole control register read back after the mode write. A mode
        /// not listed leaves bits 13 to 15 unchanged.
        /// </summary>
        public uint SetCrcLoadValue(uint value, DutCrcMode mode)
        {
            _i2CcrcLoadValueReg18.Write(value);
            // reset
            _i2CCtrlReg0.WriteBitMask(1, 12, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 12, 1);
            // enable dutcrc
            switch (mode)
            {
                case DutCrcMode.DisableSocketCrcEngine:
                    _i2CCtrlReg0.WriteBitMask(0x0, 13, 3);
                    break;
                case DutCrcMode.CrcOnRead:
                    _i2CCtrlReg0.WriteBitMask(0x2, 13, 3);
                    break;
                case DutCrcMode.CrcOnWrite:
                    _i2CCtrlReg0.WriteBitMask(0x1, 13, 3);
                    break;
                case DutCrcMode.CrcOnReadBufferMode:
                    _i2CCtrlReg0.WriteBitMask(0x6, 13, 3);
                    break;
                case DutCrcMode.CrcOnWriteBufferMode:
                    _i2CCtrlReg0.WriteBitMask(0x5, 13, 3);
                    break;

            }
            return _i2CCtrlReg0.Read();
        }


        /// <summary>
        /// Programs the same registers as BeginVerifyData. The difference is that bit 6 is cleared
        /// and bit 1 is set to select a write.
        /// </summary>
        public I2CApiResponse BeginWriteData(long numberOfPages, long pageLength,
            long sliceSizeByte, long sliceOffset, uint progPageDelay, uint startDelay)
        {
            //reset the command interface first
            ResetCommandInterface();

            //The response reflects  if the write is successful
            //it doesn't echo the content of the response
            var response = new I2CApiResponse();
            response.Fail = false;

            AddressIncrementSize = (uint)pageLength;
            DeviceWordAddress = (uint)(sliceOffset * pageLength);
            _i2CPageCountReg4.Write((uint)numberOfPages);
            _i2CPageSizeReg5.Write((uint)pageLength);
            _i2CPageDelayReg7.Write(progPageDelay);
            _i2CStartDelayReg23.Write(startDelay);
            _currentDevAddress = pageLength * sliceOffset;

            //always disable input verification in retry ctrl register
            _i2CCtrlReg0.WriteBitMask(0, 17, 1);

            // programming Write only operation
            _i2CCtrlReg0.WriteBitMask(0, 6, 1);
            // use per page delay for sequentials write start
            _i2CCtrlReg0.WriteBitMask((uint)(progPageDelay != 0 ? 1 : 0), 5, 1);
            // enable start delay if it was programmed
            _i2CCtrlReg0.WriteBitMask((uint)(startDelay != 0 ? 1 : 0), 18, 1);

            // issue command for sequential write
            _i2CCtrlReg0.WriteBitMask(0x1, 1, 1);
            _i2CCtrlReg0.WriteBitMask(0x1, 0, 1);
            return response;
        }

        /// <summary>
        /// Polls core status bit 2 until it clears or timeoutMs passes. If delay is false the loop
        /// spins without yielding. An error-register bit 0 is reported with the verify registers;
        /// any other error is decoded by ExpandErrorCode. ResponseValue is never set here.
        /// </summary>
        public I2CApiResponse EndData(long timeoutMs, string operation, bool delay)
        {
            var response = new I2CApiResponse {Fail = false};
            var sw = new Stopwatch();
            sw.Restart();
            while (_i2CCoreStatusReg15.ReadBitMask(2, 1) != 0)
            {
                if (sw.ElapsedMilliseconds > timeoutMs)
                {
                    var errorCode = _i2CErrorReg8.Read();
                    response.Fail = true;
                    response.ResponseString = $"I2C API Busy timeout - {operation} operation takes longer than expected - ErrorCode = 0x{errorCode:X8}";
                    return response;
                }
                if (delay)
                    Thread.Sleep(0);
            }
            //tester in busy state, read timeout
            if (_i2CCoreStatusReg15.ReadBitMask(3, 1) != 0) // Error
            {
                response.Fail = true;
                var errorCode = _i2CErrorReg8.Read();
                if ((errorCode & 1) != 0) // checksum error
                {
                    // The verify address register counts 32-bit words. For example,
                    // _currentDevAddress 0x300 and index 5 give 0x314, reported as 0x317 to 0x314.
                    var errorAddress = _currentDevAddress + _i2CVerifyAddressReg14.Read() * 4;
                    response.ResponseString =
                        $"{operation} Error: Expected 0x{_i2CVerifyExpectedReg12.Read():X8}, Actual 0x{_i2CVerifyActualReg13.Read():X8} at Byte address range: 0x{errorAddress + 3:X8} to 0x{errorAddress:X8} ErrorCode = 0x{errorCode:X8} ";
                }
                else
                {
                    response.ResponseString =
                        $"{operation} Error: Error codes:0x{errorCode:X8} = {ExpandErrorCode(errorCode)}";
                }
            }
            return response;
        }

        /// <summary>
        /// The FIFO is filled before any register is programmed and before the start bit. A length
        /// of 0 writes a page count of 0 and pushes no words.
        /// </summary>
        public I2CApiResponseFifo WriteFifoData(uint registerAddress, byte[] buf, uint length,
            uint pageDelay, uint startDelay)
        {
            ResetCommandInterface();
            WriteDataIntoFifo(buf, length);
            DeviceWordAddress = registerAddress;
            _i2CPageCountReg4.Write((uint)(length != 0 ? 1 : 0));
            _i2CPageSizeReg5.Write(length );
            // Bits 22 to 23 scale the page delay. Up to 60000 the delay goes raw with scale 0, up
            // to 600000 it is divided by 10 with scale 1, and up to 2600000 it is divided by 40
            // with scale 2. For example, 250000 sets scale 1 and writes 25000.
            if (pageDelay == 0)
            {
                _i2CCtrlReg0.WriteBitMask(0x0, 5, 1);
                _i2CCtrlReg0.WriteBitMask(0, 22, 2);
            }
            else
            {
                _i2CCtrlReg0.WriteBitMask(0x1, 5, 1);
                if (pageDelay <= 60000)
                    _i2CCtrlReg0.WriteBitMask(0, 22, 2);
                else if (pageDelay <= 600000)
                {
                    _i2CCtrlReg0.WriteBitMask(1, 22, 2);
                    pageDelay = pageDelay / 10;
                }
                else if (pageDelay <= 2600000)
                {
                    _i2CCtrlReg0.WriteBitMask(2, 22, 2);
                    pageDelay = pageDelay / 40;
                }
            }
            _i2CPageDelayReg7.Write(pageDelay);
            if (startDelay == 0)
                _i2CCtrlReg0.WriteBitMask(0x0, 18, 1);
            else
                _i2CCtrlReg0.WriteBitMask(0x1, 18, 1);

            _i2CStartDelayReg23.Write(startDelay);

            // Bit 17 is set here, while the page-based Begin methods clear it.
            _i2CCtrlReg0.WriteBitMask(0x1, 17, 1);
            // programming Write only operation
            _i2CCtrlReg0.WriteBitMask(0x0, 6, 1);

            //issue command
            _i2CCtrlReg0.WriteBitMask(0x1, 1, 1);
            _i2CCtrlReg0.WriteBitMask(0x1, 0, 1);

            // Uses a fixed 1000 ms timeout without yielding, whatever DmaTimeoutMs holds.
            var status = EndData(1000, "Write FIFO", false);
            return new I2CApiResponseFifo { Fail = status.Fail, ResponseString = status.ResponseString, ResponseValue = status.ResponseValue };
        }

        /// <summary>
        /// Reads up to length bytes from the device starting at registerAddress, through the read
        /// FIFO. A length of 0xFFFF is special: a page of 0x20 is requested with control bit 21
        /// set, and the actual byte count is taken from the first returned byte.
        /// </summary>
        public I2CApiResponseFifo ReadFifoData(uint registerAddress, uint length, 
            uint pageDelay, uint startDelay, uint timeOut = 1000)
        {
            // This preallocated buffer is replaced by the one ReadDataFromFifo builds when the
            // transfer succeeds.
            var response = new I2CApiResponseFifo {Fail = false, ResponseData = new byte[length]};
            ResetCommandInterface();
            DeviceWordAddress = registerAddress;
            _i2CPageCountReg4.Write(0x1);
            if (length == 0xffff)
            {
                _i2CCtrlReg0.WriteBitMask(0x1, 21, 1);
                _i2CPageSizeReg5.Write(0x20);
            }
            else
            {
                _i2CPageSizeReg5.Write(length);
            }
            if (pageDelay == 0)
                _i2CCtrlReg0.WriteBitMask(0x0, 5, 1);
            else
                _i2CCtrlReg0.WriteBitMask(0x1, 5, 1);

            _i2CPageDelayReg7.Write(pageDelay);
            if (startDelay == 0)
                _i2CCtrlReg0.WriteBitMask(0x0, 18, 1);
            else
                _i2CCtrlReg0.WriteBitMask(0x1, 18, 1);

            _i2CStartDelayReg23.Write(startDelay);

            // read verification is never required
            _i2CCtrlReg0.WriteBitMask(0x1, 17, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 6, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 1, 1);
            // issue command for sequential read
            _i2CCtrlReg0.WriteBitMask(0x1, 0, 1);

            var status = EndData(timeOut, "Read FIFO", false);
            if (!status.Fail)
            {
                response =  ReadDataFromFifo(length);
            }
            else
            {
                response.Fail = status.Fail;
                response.ResponseValue = status.ResponseValue;
                response.ResponseString = status.ResponseString;
            }
            // Bits 5, 18 and 21 are cleared on both the success and the failure path, so a later
            // command does not inherit the delay or variable-length modes.
            _i2CCtrlReg0.WriteBitMask(0x0, 5, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 18, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 21, 1);
            return response;
        }


        /// <summary>
        /// Forwards to the hardware control for this DUT; this class does no voltage checking.
        /// </summary>
        public void VccPowerUp(float vccVoltage)
        {
            _control.VccPowerUp(_dut, vccVoltage);
        }

        public void VioPowerUp(float vioVoltage)
        {
            _control.VioPowerUp(_dut, vioVoltage);
        }

        public void VccPowerDown()
        {
            _control.VccPowerDown(_dut);
        }

        public void VioPowerDown()
        {
            _control.VioPowerDown(_dut);
        }


        /// <summary>
        /// Writes the start text, then the buffer as hex bytes, 64 per log line. A final shorter
        /// line holds the remainder. A null buffer logs only the start text.
        /// </summary>
        public void WriteBufferToLogFile(string startText, byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            Logger.Info(startText);
            int nums = 0;
            if (buffer != null)
            {
                foreach (byte val in buffer)
                {
                    sb.Append(string.Format("{0:X2} ", val));
                    nums++;
                    if (nums == 64)
                    {
                        Logger.Info(sb.ToString());
                        sb.Clear();
                        nums = 0;
                    }
                }
            }
            if (nums != 0)
            {
                Logger.Info(sb.ToString());
            }
        }

        /// <summary>
        /// Drives EX4 low, toggles EX3 low and high twice, then raises EX4. The two pin reads at
        /// the end are discarded.
        /// </summary>
        public void I2CStartStop()
        {
            //this is just a simple test - not doing complete start and stop
            SetPin("EX4", false);
            SetPin("EX3", false);
            SetPin("EX3", true);
            SetPin("EX3", false);
            SetPin("EX3", true);
            SetPin("EX4", true);
            ReadPin("EX4");
            ReadPin("EX3");
        }

        /// <summary>
        /// Appends one phrase for each of error bits 0 to 9; higher bits add nothing and 0 gives an
        /// empty string. For example, 0x30 gives "Slave Address rejected - Slave NACK'd a write -
        /// ".
        /// </summary>
        private string ExpandErrorCode(uint error)
        {
            StringBuilder sb = new StringBuilder();
            if ((error&0x1) != 0)
            {
                sb.Append("Verification Error - ");
            }
            if ((error & 0x2) != 0)
            {
                sb.Append("Read from Undefined Register - ");
            }
            if ((error & 0x4) != 0)
            {
                sb.Append("Write to Undefined Register - ");
            }
            if ((error & 0x8) != 0)
            {
                sb.Append("Write to Read-Only Register - ");
            }
            if ((error & 0x10) != 0)
            {
                sb.Append("Slave Address rejected - ");
            }
            if ((error & 0x20) != 0)
            {
                sb.Append("Slave NACK'd a write - ");
            }
            if ((error & 0x40) != 0)
            {
                sb.Append("Transaction Timed out - ");
            }
            if ((error & 0x80) != 0)
            {
                sb.Append("Read FIFO overflow - ");
            }
            if ((error & 0x100) != 0)
            {
                sb.Append("Illegal values for Write cmd - ");
            }
            if ((error & 0x200) != 0)
            {
                sb.Append("Excess data for DMA was provided - ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// The error-clearing half of ResetCommandInterface, without the controller reset pulse or
        /// the timeout reload.
        /// </summary>
        private void ResetErrorBits()
        {
            // clear the error register
            _i2CCtrlReg0.WriteBitMask(1u, 7, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 7, 1);
            _i2CCtrlReg0.WriteBitMask(0x0, 7, 1);
            _i2CErrorReg8.Write(0);
        }

        /// <summary>
        /// Takes the bits just above the AddressCount address bytes, shifts them into bits 1 and up
        /// of the device-select address, and clears those bits plus bit 0 first. For example,
        /// AddressCount 1, one bit, address 0x1A5 and select 0xA0 give (0x1A5&gt;&gt;8)&amp;1=1,
        /// then 2, so 0xA2, and register 2 gets 0x51. Each compound assignment goes through the
        /// DeviceSelectAddress setter, so register 2 is written twice.
        /// </summary>
        private void SetWordAddressInSlaveAddress(UInt32 addr)
        {
            uint val = 0;
            switch (WordAddressBitsInSlaveAddress)
            {
                case 0:
                    break;
                case 1:
                    val = (((addr >> (AddressCount * 8)) & 1) << 1);
                    DeviceSelectAddress &= 0xfc;
                    DeviceSelectAddress += (byte)val;
                    break;
                case 2:
                    val = (((addr >> (AddressCount * 8)) & 3) << 1);
                    DeviceSelectAddress &= 0xf8;
                    DeviceSelectAddress += (byte)val;
                    break;
                case 3:
                    val = (((addr >> (AddressCount * 8)) & 7) << 1);
                    DeviceSelectAddress &= 0xf0;
                    DeviceSelectAddress += (byte)val;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Packs bytes little-endian, four per word. For example, 6 bytes become
        /// b0|b1&lt;&lt;8|b2&lt;&lt;16|b3&lt;&lt;24 and then b4|b5&lt;&lt;8, with the unused high
        /// bytes of the last word left zero. buf must hold at least length bytes.
        /// </summary>
        private void WriteDataIntoFifo(byte[] buf, uint length)
        {
            // write the data into fifo
            uint fifoCount = 0;
            while (fifoCount < length)
            {
                uint word = 0;
                for (uint i = 0; i < 4; i++)
                {
                    if (fifoCount < length)
                    {
                        word |= (uint)(buf[fifoCount++] << ((int)i * 8));
                    }
                }
                _i2CWriteDataFifoReg19.Write(word);
            }
        }

        /// <summary>
        /// FIFO status bit 0 clear means a word is ready; set is treated as empty. On empty it sets
        /// Fail, keeps the bytes already copied, and forces count to length to leave the loop. A
        /// length of 0 skips the loop and leaves ResponseData null.
        /// </summary>
        private I2CApiResponseFifo ReadDataFromFifo(uint length)
        {
            var response = new I2CApiResponseFifo { Fail = false};

            uint count = 0;
            while (count < length)
            {
                // read the data from fifo
                if ((_i2CFifoStatusReg21.Read() & 1) == 0x0)
                {
                    // A write to register 20 precedes every read of a word from it.
                    _i2CReadDataFifoReg20.Write(0x1234);
                    var word = _i2CReadDataFifoReg20.Read();
                    if (count == 0)
                    {
                        // In the 0xFFFF mode the low byte of the first word plus one becomes the
                        // length, from 1 to 256. For example, 0x1F gives 32 bytes, and that count
                        // byte is kept as ResponseData[0].
                        if (length == 0xFFFF)
                        { // if the length value in the command was 0xFFFF, the read can be up to 256 bytes.
                            length = word & 0xFF;
                            length += 1;
                        }
                        response.ResponseData = new byte[length];
                    }
                    for (uint i = 0; i < 4; i++)
                    {
                        if (count < length)
                        {
                            response.ResponseData[count] = (byte)(word & 0xff);
                            count++;
                            word >>= 8;
                        }
                    }
                }
                else
                {
                    response.Fail = true;
                    response.ResponseString = string.Format("Read Data From Fifo - Fifo-Empty at index {0:X8}.", count);
                    count = length;
                }
            }
            return response;
        }

        /// <summary>
        /// Prints most controller registers to the console, including register 15 twice. Registers
        /// 11, 18, 19, 20, 22 and 23 are not printed. It only reads, and leaves the cached fields
        /// untouched.
        /// </summary>
        private void DumpI2cRegister()
        {
            Console.WriteLine(" 0: 0x{0:X8} - Ctrl Reg", _i2CCtrlReg0.Read());
            Console.WriteLine(" 1: 0x{0:X8} - Clock Reg", _i2CClkFreqReg1.Read());
            Console.WriteLine(" 2: 0x{0:X8} - Dev Address", _i2CDevAddressReg2.Read());
            Console.WriteLine(" 3: 0x{0:X8} - address:", _i2CMemAddressReg3.Read());
            Console.WriteLine(" 4: 0x{0:X8} - Page Count", _i2CPageCountReg4.Read());
            Console.WriteLine(" 5: 0x{0:X8} - Page size", _i2CPageSizeReg5.Read());
            Console.WriteLine(" 6: 0x{0:X8} - Address Count", _i2CAddressCountReg6.Read());
            Console.WriteLine(" 7: 0x{0:X8} - Page Delay", _i2CPageDelayReg7.Read());
            Console.WriteLine(" 8: 0x{0:X8} - ErrorReg", _i2CErrorReg8.Read());
            Console.WriteLine(" 9: 0x{0:X8} - TimeOut", _i2CTimeOutReg9.Read());
            Console.WriteLine("10: 0x{0:X8} - Address Inc Size", _i2CAddressIncSizeReg10.Read());
            Console.WriteLine("12: 0x{0:X8} - VerifyExpected", _i2CVerifyExpectedReg12.Read());
            Console.WriteLine("13: 0x{0:X8} - VerifyActual", _i2CVerifyActualReg13.Read());
            Console.WriteLine("14: 0x{0:X8} - VerifyAddress", _i2CVerifyAddressReg14.Read());
            Console.WriteLine("15: 0x{0:X8} - CoreStatus", _i2CCoreStatusReg15.Read());
            Console.WriteLine("15: 0x{0:X8} - CoreStatus", _i2CCoreStatusReg15.Read());
            Console.WriteLine("16: 0x{0:X8} - ManualDir", _i2CManualDirReg16.Read());
            Console.WriteLine("17: 0x{0:X8} - ManualData", _i2CManualDataReg17.Read());
            Console.WriteLine("21: 0x{0:X8} - FifoStatus", _i2CFifoStatusReg21.Read());
        }
    }
}

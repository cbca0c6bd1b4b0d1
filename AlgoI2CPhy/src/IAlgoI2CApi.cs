/*
 * Declares the contract for driving an I2C device: pin, reset and CRC control, bus address and
 * clock settings, paged write, verify and read transfers, FIFO register transfers, and Vcc and Vio
 * supply control. Paged transfers are split into a begin call and a separate end call that takes a
 * timeout.
 */
using System;

namespace AlgoI2CPhy
{
    public interface IAlgoI2CApi
    {
        #region "API control functions"

        void ResetCommandInterface();

        void SetAddressLines(byte slaveAddress);

        bool ReadPin(string pinName);

        void SetPin(string pinName, Boolean pinValue);

        void SetWriteControl(Boolean writeControl);

        void SetReset(Boolean resetValue);

        uint SetCrcLoadValue(uint value, DutCrcMode mode);

        uint GetCrcResultRegisterValue();

        #endregion

        #region "API programming  functions"

        byte DeviceSelectAddress { get; set; }
        byte AddressCount { get; set; }
        uint DeviceErrorRegister { get; }
        uint AddressIncrementSize { set; get; }
        byte WordAddressBitsInSlaveAddress { get; set; }

        I2CClock ClockSpeed { set; get; }

        /// <summary>
        /// The startDelay default of 0 applies only here, since BeginVerifyData requires it
        /// explicitly.
        /// </summary>
        I2CApiResponse BeginWriteData(long numberOfPages, long pageLength, long sliceSizeByte, long sliceoffset, uint progPageDelay, uint startDelay = 0);
        I2CApiResponse BeginVerifyData(long numberOfPages, long pageLength, long sliceSizeByte, long sliceoffset, uint readPageDelay, uint startDelay);

        I2CApiResponse EndData(long timeout, string operation, bool delay = true);

        bool BeginReadData(long address, long numberOfPages, long pageLength, uint readPageDelay);

        I2CApiResponse EndReadData(long timeout);

        /// <summary>
        /// Takes the same address and page arguments as BeginReadData, plus a caller-supplied
        /// buffer and a timeout in milliseconds.
        /// </summary>
        I2CApiResponse ReadData(long address, long numberOfPages, long pageLength, byte[] data, long timeoutMs, uint readPageDelay);

        I2CApiResponseFifo WriteFifoData(uint registerAddress, byte[] buf, uint length, uint pageDelay = 0, uint startDelay = 0);

        /// <summary>
        /// Unlike WriteFifoData, this takes no buffer, and timeOut defaults to 1000.
        /// </summary>
        I2CApiResponseFifo ReadFifoData(uint registerAddress, uint length, uint pageDelay = 0, uint startDelay = 0, uint timeOut = 1000);

        #endregion
        void VccPowerUp(float vccVoltage);

        void VioPowerUp(float vioVoltage);

        void VccPowerDown();

        void VioPowerDown();

        void WriteBufferToLogFile(string startText, byte[] buffer);

        void I2CStartStop();
    }
}

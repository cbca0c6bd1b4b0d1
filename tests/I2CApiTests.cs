/*
 * Drives VhdlI2CApi through a TestHost and checks the registers, pins and supplies it touches.
 * DeviceReports plays the device by writing status and error registers before EndData or ReadData
 * reads them, and the FIFO tests load registers 19 and 20, which the register bank serves as
 * queues.
 */
using AlgoI2CPhy;
using Xunit;

namespace Tests
{
    public class I2CApiTests
    {
        private readonly TestHost _host = new TestHost();

        /// <summary>
        /// Register 15 takes the core status and register 8 the error code; the tests set status
        /// bit 3 for an error and bit 2 for a busy engine.
        /// </summary>
        private void DeviceReports(uint coreStatus, uint errorCode)
        {
            _host.Registers.GetRegister(15).Write(coreStatus);
            _host.Registers.GetRegister(8).Write(errorCode);
        }

        [Fact]
        public void PinsAreDrivenAndReadThroughTheControlsPins()
        {
            _host.Api.SetPin("EX10", true);
            // PinResource ignores its dut and control arguments, so null is enough to read the
            // level back directly.
            Assert.True(_host.Pin("EX10").ReadPin(null, null));
            Assert.True(_host.Api.ReadPin("EX10"));

            _host.Api.SetWriteControl(true);
            _host.Api.SetReset(true);
            Assert.True(_host.Pin("EX17").ReadPin(null, null));
            Assert.True(_host.Pin("EX5").ReadPin(null, null));

            _host.Api.I2CStartStop();
            // After the start-stop sequence EX3 and EX4 are both left high.
            Assert.True(_host.Pin("EX3").ReadPin(null, null));
            Assert.True(_host.Pin("EX4").ReadPin(null, null));
        }

        private bool[] AddressPins() => new[] { _host.Api.ReadPin("EX9"), _host.Api.ReadPin("EX10"), _host.Api.ReadPin("EX11") };

        [Fact]
        public void AddressBitsDriveA0ToA2OnEx9ToEx11()
        {
            _host.Api.SetAddressLines(0x1);
            Assert.Equal(new[] { true, false, false }, AddressPins());

            // 0x6 is binary 110, so A0 on EX9 is low and A1 and A2 on EX10 and EX11 are high.
            _host.Api.SetAddressLines(0x6);
            Assert.Equal(new[] { false, true, true }, AddressPins());
        }

        [Fact]
        public void BusSetUpWritesClockDividerSelectAndWordAddress()
        {
            _host.Api.ClockSpeed = I2CClock.Khz400;
            Assert.Equal(125u, _host.Reg(1));
            // An undefined clock value throws ArgumentException and leaves the previous setting in
            // place.
            Assert.Throws<System.ArgumentException>(() => _host.Api.ClockSpeed = (I2CClock)99);
            Assert.Equal(I2CClock.Khz400, _host.Api.ClockSpeed);

            _host.Api.DeviceSelectAddress = 0xA0;
            // Register 2 gets the select address shifted right by one: 0xA0 becomes 0x50.
            Assert.Equal(0x50u, _host.Reg(2));

            _host.Api.AddressCount = 1;
            _host.Api.WordAddressBitsInSlaveAddress = 1;
            _host.Api.DeviceWordAddress = 0x1A5;
            Assert.Equal(0x1A5u, _host.Reg(3));
            // With one address byte and one word-address bit in the select address, bit 8 of
            // 0x1A5, which is 1, appears as bit 1: 0xA0 becomes 0xA2.
            Assert.Equal(0xA2, _host.Api.DeviceSelectAddress);
        }

        [Fact]
        public void PagedWriteStartsTheEngineAndEndDataReportsErrorsAndBusyTimeout()
        {
            _host.Api.BeginWriteData(2, 16, 32, 4, 5, 0);
            Assert.Equal(new uint[] { 64, 2, 16 }, new[] { _host.Reg(3), _host.Reg(4), _host.Reg(5) });
            // A write start sets bits 0 and 1 of register 0 with bit 6 clear; the verify test
            // expects bit 6 in place of bit 1.
            Assert.Equal(0b0000011u, _host.Reg(0) & 0b1000011);
            Assert.False(_host.Api.EndData(100, "Write", true).Fail);

            // Status bit 3 with error code 0x30 yields one failure whose text names both a
            // rejected slave address and a NACK'd write.
            DeviceReports(1 << 3, 0x30);
            var error = _host.Api.EndData(100, "Write", true);
            Assert.True(error.Fail);
            Assert.Contains("Slave Address rejected", error.ResponseString);
            Assert.Contains("Slave NACK'd a write", error.ResponseString);

            // Bit 2 alone keeps the engine busy, so EndData gives up after its timeout and reports
            // a busy failure naming the operation.
            DeviceReports(1 << 2, 0);
            var busy = _host.Api.EndData(10, "Write", true);
            Assert.True(busy.Fail);
            Assert.StartsWith("I2C API Busy timeout - Write operation", busy.ResponseString);
        }

        [Fact]
        public void PagedVerifyReportsTheMismatchAndItsByteRange()
        {
            _host.Api.BeginWriteData(2, 16, 32, 0x20, 0, 0);
            _host.Api.BeginVerifyData(2, 16, 32, 0x20, 0, 0);
            Assert.Equal(0b1000001u, _host.Reg(0) & 0b1000011);

            DeviceReports(1 << 3, 1);
            _host.Registers.GetRegister(12).Write(0x11223344);
            _host.Registers.GetRegister(13).Write(0x11223345);
            _host.Registers.GetRegister(14).Write(3);
            // The message quotes register 12 as the expected word and register 13 as the actual
            // one, then a byte address range.
            var mismatch = _host.Api.EndData(100, "Verify", true);
            Assert.True(mismatch.Fail);
            Assert.Contains("Expected 0x11223344, Actual 0x11223345 at Byte address range: 0x0000020F to 0x0000020C", mismatch.ResponseString);
        }

        [Fact]
        public void PagedReadFillsTheCallersArrayFromTheDut()
        {
            _host.Data.Buffer = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var data = new byte[8];
            Assert.False(_host.Api.ReadData(0, 2, 4, data, 100, 0).Fail);
            // ReadData fills the caller's array with the bytes held in the DUT data buffer.
            Assert.Equal(_host.Data.Buffer, data);

            DeviceReports(1 << 3, 0);
            var error = _host.Api.ReadData(0, 2, 4, data, 100, 0);
            Assert.True(error.Fail);
            Assert.StartsWith("Read Error", error.ResponseString);
        }

        [Fact]
        public void FifoWritePacksBytesLittleEndianAndScalesLongPageDelays()
        {
            Assert.False(_host.Api.WriteFifoData(0x10, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 }, 5, 0, 0).Fail);
            var fifo = _host.Registers.GetRegister(19);
            // Five bytes pack little-endian into two words, the second holding only the fifth
            // byte; registers 4 and 5 then read 1 and 5.
            Assert.Equal(new uint[] { 0x44332211, 0x55 }, new[] { fifo.Read(), fifo.Read() });
            Assert.Equal(new uint[] { 1, 5 }, new[] { _host.Reg(4), _host.Reg(5) });

            _host.Api.WriteFifoData(0x10, new byte[] { 0x11 }, 1, 120000, 0);
            Assert.Equal(1u, _host.Registers.GetRegister(0).ReadBitMask(22, 2));
            // A page delay of 120000 sets bits 22-23 of register 0 to 1 and puts 12000, a tenth of
            // it, in register 7.
            Assert.Equal(12000u, _host.Reg(7));
        }

        [Fact]
        public void FifoReadUnpacksWordsTakesLengthFromFirstByteAndFailsWhenEmpty()
        {
            var fifo = _host.Registers.GetRegister(20);
            fifo.Write(0x44332211);
            fifo.Write(0x55);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 }, _host.Api.ReadFifoData(0x10, 5, 0, 0).ResponseData);

            var lengthFromDevice = new TestHost();
            lengthFromDevice.Registers.GetRegister(20).Write(0x00BBAA02);
            // A requested length of 0xFFFF makes the first byte the count: 0x02 asks for two more
            // bytes, so 3 bytes come back.
            Assert.Equal(new byte[] { 0x02, 0xAA, 0xBB }, lengthFromDevice.Api.ReadFifoData(0x10, 0xFFFF, 0, 0).ResponseData);

            // A nonzero register 21 makes the read fail with a FIFO-empty message.
            _host.Registers.GetRegister(21).Write(1);
            var empty = _host.Api.ReadFifoData(0x10, 5, 0, 0);
            Assert.True(empty.Fail);
            Assert.Contains("Fifo-Empty", empty.ResponseString);
        }

        [Fact]
        public void CrcSeedGoesToItsRegisterAndTheModeToControlBits13To15()
        {
            _host.Registers.GetRegister(22).Write(7);
            _host.Registers.GetRegister(11).Write(0xCAFE);

            var control = _host.Api.SetCrcLoadValue(0x1234ABCD, DutCrcMode.CrcOnRead);

            Assert.Equal(0x1234ABCDu, _host.Reg(18));
            Assert.Equal(7u, _host.Reg(22));
            // The returned control word carries the CrcOnRead mode as 2 in bits 13-15, while
            // register 22 keeps the 7 written before the call.
            Assert.Equal(2u, (control >> 13) & 7);
            Assert.Equal(0xCAFEu, _host.Api.GetCrcResultRegisterValue());
        }

        [Fact]
        public void PowerReachesTheControlsSupplies()
        {
            _host.Api.VccPowerUp(3.3f);
            _host.Api.VioPowerUp(1.8f);
            // The supplies reached are those of the control block handed to InitDut.
            Assert.Equal(new[] { 3.3f, 1.8f }, new[] { _host.ControlBlock.Vcc, _host.ControlBlock.Vio });

            _host.Api.VccPowerDown();
            _host.Api.VioPowerDown();
            Assert.Equal(new[] { 0f, 0f }, new[] { _host.ControlBlock.Vcc, _host.ControlBlock.Vio });
        }
    }
}

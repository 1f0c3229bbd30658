/*
 * Checks how MultDevicesStatusStorage turns status bytes into pass, fault and offline counts, how
 * the counts depend on the chip type, how the report row and the remark are built, and what
 * ClearOldStatus resets. Counted makes a storage at port 2 and 9 V and feeds it the statuses in
 * the order given.
 */
using Xunit;

namespace FT8XXXOnOffTester.Tests
{
    public class MultDevicesStatusStorageTests
    {
        private static MultDevicesStatusStorage Counted(int chipType, params byte[] statuses)
        {
            MultDevicesStatusStorage storage = new MultDevicesStatusStorage { PortId = 2, CurrentVoltage = 9 };
            foreach (byte status in statuses)
            {
                storage.UpdateFaultCounter(status, chipType);
            }
            return storage;
        }

        [Fact]
        public void CountedCyclesGiveTheReportRow()
        {
            MultDevicesStatusStorage storage = Counted((int)ChipID.CHIPID_HUAXIAN, 0, 0, 0x01, 0x02, 0x10, 0x20, 0);

            // Trace: the three zeros give 3 passes; 0x01 stall, 0x02 phase loss, 0x10
            // over-temperature and 0x20 over-current give 4 fails and one count each; nothing was
            // offline. The columns follow the workbook header: port, voltage, pass, fail, stall,
            // phase loss, under-, over-voltage, over-temperature, over-current, offline.
            Assert.Equal("2, 9,    3,    4,    1,    1,    0,    0,    1,    1,    0", storage.ConvertToString());
        }

        [Fact]
        public void VoltageFaultsAreCountedByChipType()
        {
            MultDevicesStatusStorage.DevicesFaultCounter huaxian = Counted((int)ChipID.CHIPID_HUAXIAN, 0x04, 0x04, 0x08).getAllInfo;
            MultDevicesStatusStorage.DevicesFaultCounter taidi = Counted((int)ChipID.CHIPID_TAIDI, 0x04, 0x04, 0x08).getAllInfo;
            MultDevicesStatusStorage.DevicesFaultCounter other = Counted(2, 0x04, 0x08).getAllInfo;

            // For HUAXIAN, 0x04 counts as under-voltage and 0x08 as over-voltage; for TAIDI the
            // two bits swap meaning.
            Assert.Equal((2, 1, 3), (huaxian.UVLO, huaxian.OVLO, huaxian.TotalFaultCount));
            Assert.Equal((1, 2, 3), (taidi.UVLO, taidi.OVLO, taidi.TotalFaultCount));
            // Chip type 2 counts neither bit, not even in the fault total.
            Assert.Equal((0, 0, 0), (other.UVLO, other.OVLO, other.TotalFaultCount));
        }

        [Fact]
        public void CombinedFaultBitsAreIgnoredAndOfflineIsCounted()
        {
            MultDevicesStatusStorage.DevicesFaultCounter info = Counted((int)ChipID.CHIPID_HUAXIAN, 0x03, 255).getAllInfo;

            // 0x03 sets two fault bits and is counted as nothing, neither a fault nor a pass; 255
            // counts as offline and is the only fault in the total.
            Assert.Equal((0, 0, 0, 1, 1), (info.StallCounter, info.PhaseLossCounter, info.PassTimes, info.offline, info.TotalFaultCount));
        }

        [Fact]
        public void RemarkNamesEachFaultOnceFromItsTwelfthOccurrence()
        {
            MultDevicesStatusStorage storage = Counted((int)ChipID.CHIPID_HUAXIAN);
            for (int i = 0; i < 11; i++)
            {
                storage.UpdateFaultCounter(0x01, 0);
                storage.UpdateFaultCounter(0x20, 0);
            }
            // After 11 stalls and 11 over-currents the remark is still empty.
            Assert.Equal(string.Empty, storage.getAllInfo.remarkType);

            storage.UpdateFaultCounter(0x20, 0);
            // The twelfth over-current adds its name followed by a space.
            Assert.Equal("OverCurrent ", storage.getAllInfo.remarkType);

            storage.UpdateFaultCounter(0x01, 0);
            storage.UpdateFaultCounter(0x01, 0);
            // The twelfth stall appends its name after the one already there; the thirteenth adds
            // nothing more, so names follow the order in which faults reached twelve.
            Assert.Equal("OverCurrent Stall ", storage.getAllInfo.remarkType);
        }

        [Fact]
        public void ClearOldStatusResetsCountsAndKeepsTheBoard()
        {
            MultDevicesStatusStorage storage = Counted((int)ChipID.CHIPID_HUAXIAN, 0, 0x01, 255);
            storage.Name = "SN1";
            storage.SavingFilePath = "a.xlsx";
            storage.RowOffset = 3;

            storage.ClearOldStatus();

            // Port 2 and 9 V survive the reset; only the counts go back to zero.
            Assert.Equal("2, 9,    0,    0,    0,    0,    0,    0,    0,    0,    0", storage.ConvertToString());
            Assert.Equal(("SN1", "a.xlsx", 3), (storage.Name, storage.SavingFilePath, storage.RowOffset));
        }
    }
}

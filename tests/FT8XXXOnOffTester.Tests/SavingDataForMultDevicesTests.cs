/*
 * Checks that a partial save followed by a final save stack both voltage blocks under one
 * information row and one header row of the same workbook.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DataLib;
using Xunit;

namespace FT8XXXOnOffTester.Tests
{
    public class SavingDataForMultDevicesTests
    {
        [Fact]
        public void PartialThenFinalSaveStackBlocksUnderTheBoardInformation()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            MultDevicesStatusStorage board = new MultDevicesStatusStorage
            {
                Name = "SN-7", PortId = 3, PlugInDate = "2026/12/14 08:00:00", SavingFilePath = file, CurrentVoltage = 5,
            };
            SavingDataForMultDevices saver = new SavingDataForMultDevices();
            board.UpdateFaultCounter(0, 0);
            board.UpdateFaultCounter(0x01, 0);

            // As MainWindow does at the end of a voltage step, then at the end of the test.
            saver.SavingDataPart(board);
            board.ClearOldStatus();
            // RowOffset counts rows from 0, so 3 puts this block on workbook row 4; the first
            // block, saved while RowOffset was 0, went to row 3.
            board.RowOffset = 3;
            board.CurrentVoltage = 7;
            board.UpdateFaultCounter(0, 0);
            board.FinishTime = "2026/12/14 09:00:00";
            board.TestStatus = "Test Finished";
            // An empty tempPath sends the final save to SavingFilePath, so the workbook written
            // above is opened and saved again.
            saver.SevingData(board, "");

            using (XLWorkbook workbook = new XLWorkbook(file))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                Assert.Equal("SN-7", sheet.Cell(1, 1).GetString());
                Assert.Equal(3, sheet.Cell(1, 2).GetValue<int>());
                Assert.Equal("2026/12/14 08:00:00", sheet.Cell(1, 3).GetString());
                // Column 5 holds the value set through FinishTime.
                Assert.Equal("2026/12/14 09:00:00", sheet.Cell(1, 5).GetString());
                Assert.Equal("Test Finished", sheet.Cell(1, 6).GetString());
                Assert.Equal("PortID", sheet.Cell(2, 1).GetString());
                Assert.Equal("Remark", sheet.Cell(2, 12).GetString());
                // Row 3 is the first block: port 3, 5 V, one pass, one fail, one stall.
                Assert.Equal(new double[] { 3, 5, 1, 1, 1 }, new[] { 1, 2, 3, 4, 5 }.Select(c => sheet.Cell(3, c).GetDouble()));
                // Row 4 comes after ClearOldStatus: 7 V and a single pass, so the earlier counts
                // did not carry over.
                Assert.Equal(new double[] { 3, 7, 1, 0, 0 }, new[] { 1, 2, 3, 4, 5 }.Select(c => sheet.Cell(4, c).GetDouble()));
                // Both saves wrote only to rows 1 to 4.
                Assert.Equal(4, sheet.LastRowUsed().RowNumber());
            }
        }
    }
}

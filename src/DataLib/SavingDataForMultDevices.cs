using System;
using System.IO;
using ClosedXML.Excel;
using FT8XXXOnOffTester;

namespace DataLib
{
    /// <summary>
    /// Writes one board's results into its .xlsx workbook. Row 0 holds the board information, row
    /// 1 the column names, and each voltage block one row from row 2 on.
    /// </summary>
    public class SavingDataForMultDevices
    {
        /// <summary>
        /// Column names of the block rows: the status log's header, then the remark.
        /// </summary>
        private static readonly string[] columnNames = { "PortID", "TestVoltage", "PassTimes", "FailTimes", "Stall Times", "PhaseLoss Times", "UnderVoltage Times", "OverVoltage Times", "OverTemperature Times", "OverCurrent Times", "OfflineTimes", "Remark" };

        /// <summary>
        /// Writes the block of the voltage just finished to the board's SavingFilePath.
        /// </summary>
        public void SavingDataPart(MultDevicesStatusStorage storage)
        {
            SavingToWorkbook(storage, storage.SavingFilePath);
        }

        /// <summary>
        /// Writes the last block and the finish information, to tempPath when it is not empty,
        /// else to the board's SavingFilePath.
        /// </summary>
        public void SevingData(MultDevicesStatusStorage storage, string tempPath)
        {
            SavingToWorkbook(storage, string.IsNullOrEmpty(tempPath) ? storage.SavingFilePath : tempPath);
        }

        /// <summary>
        /// Opens the workbook, or creates it, and writes the information rows and the block at
        /// RowOffset (row 2 while RowOffset is 0). Errors go to ErrInfo.log.
        /// </summary>
        private void SavingToWorkbook(MultDevicesStatusStorage storage, string path)
        {
            try
            {
                MultDevicesStatusStorage.DevicesFaultCounter info = storage.getAllInfo;
                bool isExisting = File.Exists(path);
                using (XLWorkbook workbook = isExisting ? new XLWorkbook(path) : new XLWorkbook())
                {
                    IXLWorksheet sheet = workbook.Worksheets.Count > 0 ? workbook.Worksheet(1) : workbook.Worksheets.Add("OnOffTest");
                    sheet.Cell(1, 1).Value = info.BoardSeq;
                    sheet.Cell(1, 2).Value = info.portID;
                    sheet.Cell(1, 3).Value = info.PlugInDate;
                    sheet.Cell(1, 4).Value = info.PlugOutDate;
                    sheet.Cell(1, 5).Value = info.FinishTestTime;
                    sheet.Cell(1, 6).Value = info.testStatus;
                    for (int i = 0; i < columnNames.Length; i++)
                    {
                        sheet.Cell(2, i + 1).Value = columnNames[i];
                    }
                    // Rows are counted from 0 here and from 1 in the workbook.
                    int row = (storage.RowOffset == 0 ? 2 : storage.RowOffset) + 1;
                    string[] cells = storage.ConvertToString().Split(',');
                    for (int i = 0; i < cells.Length; i++)
                    {
                        sheet.Cell(row, i + 1).Value = int.Parse(cells[i].Trim());
                    }
                    sheet.Cell(row, cells.Length + 1).Value = info.remarkType;
                    if (isExisting)
                    {
                        workbook.Save();
                    }
                    else
                    {
                        workbook.SaveAs(path);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex.ToString());
            }
        }
    }
}

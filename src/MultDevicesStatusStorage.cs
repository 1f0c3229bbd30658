/*
 * Keeps the test tallies for one device in a single DevicesFaultCounter struct and formats them as
 * a comma-separated report line. UpdateFaultCounter takes one status byte per cycle, bumps
 * PassTimes or a fault counter plus TotalFaultCount, then calls UpdateRemarkType, which appends a
 * label once a fault counter reaches the threshold. ClearOldStatus zeroes the tallies and labels
 * between runs but keeps the identity and file-position fields, and ConvertToString prints the
 * current values. The properties are thin accessors over struct fields, and some are write-only.
 */
using System;
using System.Linq;

namespace FT8XXXOnOffTester
{
    public class MultDevicesStatusStorage
    {
        /// <summary>
        /// Sequential layout keeps the fields in declaration order, and CharSet.Unicode governs how
        /// the strings marshal when the struct crosses interop.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct DevicesFaultCounter
        {    
            public int StallCounter;
            public int PhaseLossCounter;
            public int UVLO;
            public int OVLO;
            public int TSD;
            public int OCP;      
            public string PlugInDate;
            public string PlugOutDate;
            public string FinishTestTime;
            public string BoardSeq;
            public int portID;
            public string remarkType; // to record first occured fault type

            public string testStatus;
            public string savingFilePath;
            public byte mFaultCnt;
            public int PassTimes;  // record how many normal motor profile happened
            public int TotalFaultCount; // record total faulty motor profile

            public int currentVoltage; // record current voltage 
            public int rowOffSet; // row number to write 

            public int offline;

            public int readBytesNum;
        }
        /// <summary>
        /// The struct is held by value inside the class, and every method mutates this single copy
        /// in place.
        /// </summary>
        private MultDevicesStatusStorage.DevicesFaultCounter _DevicesCounter;

        /// <summary>
        /// This is the number of occurrences of one fault kind at which UpdateRemarkType adds its
        /// label. The comparison is &gt;=, so the 12th occurrence triggers it.
        /// </summary>
        private int threshhold = 12;

        public MultDevicesStatusStorage()
        {
            _DevicesCounter = new DevicesFaultCounter();
            _DevicesCounter.StallCounter = 0;
            _DevicesCounter.PhaseLossCounter = 0;
            _DevicesCounter.UVLO = 0;
            _DevicesCounter.OVLO = 0;
            _DevicesCounter.TSD = 0;
            _DevicesCounter.OCP = 0;
            _DevicesCounter.PlugInDate = String.Empty;
            _DevicesCounter.PlugOutDate = String.Empty;
            _DevicesCounter.FinishTestTime = String.Empty;
            _DevicesCounter.savingFilePath = String.Empty;
            // portID starts at -1, not 0, and ConvertToString prints it as-is until PortId is set.
            // BoardSeq and testStatus are not assigned here and stay null.
            _DevicesCounter.portID = -1;
            _DevicesCounter.mFaultCnt = 0;
            _DevicesCounter.PassTimes = 0;
            _DevicesCounter.TotalFaultCount = 0;
            _DevicesCounter.currentVoltage = 0;
            _DevicesCounter.rowOffSet = 0;
            _DevicesCounter.remarkType = String.Empty;
            _DevicesCounter.offline = 0;
            _DevicesCounter.readBytesNum = 0;
        }



        public void UpdateFaultCounter(byte MotoStatus, int chipType)
        {
            byte status = MotoStatus;
            // The status is matched by exact value. 0 counts as a pass, each listed fault value
            // and 255 add to one counter and TotalFaultCount, and any other byte, including
            // combined fault bits, changes no counter in this switch.
            switch (status)
            {
                case 0: // normal operation
                    _DevicesCounter.PassTimes++;
                    break;
                case (byte)CDevListItemData.FAULT_STATE.FS_DUZHAN:
                    _DevicesCounter.StallCounter++;
                    _DevicesCounter.TotalFaultCount++;
                    break;
                case (byte)CDevListItemData.FAULT_STATE.FS_LOSSPHASE:
                    _DevicesCounter.PhaseLossCounter++;
                    _DevicesCounter.TotalFaultCount++;
                    break;
              
                case (byte)CDevListItemData.FAULT_STATE.FS_OVERTMEP:
                    _DevicesCounter.TSD++;
                    _DevicesCounter.TotalFaultCount++;
                    break;
                case (byte)CDevListItemData.FAULT_STATE.FS_OVERCURRENT:
                    _DevicesCounter.OCP++;
                    _DevicesCounter.TotalFaultCount++;
                    break;
                case 255: // offline
                    _DevicesCounter.offline++;
                    _DevicesCounter.TotalFaultCount++;
                    break;
            }

            // The voltage codes are counted only in this chip-dependent switch. For any chipType
            // other than the two listed, FS_UNDERVOL and FS_OVERVOL add to no counter, not even
            // TotalFaultCount.
            switch (chipType)
            {
                case (int)ChipID.CHIPID_HUAXIAN:
                    switch (status)
                    {
                        case (byte)CDevListItemData.FAULT_STATE.FS_UNDERVOL:
                            _DevicesCounter.UVLO++;
                            _DevicesCounter.TotalFaultCount++;
                            break;
                        case (byte)CDevListItemData.FAULT_STATE.FS_OVERVOL:
                            _DevicesCounter.OVLO++;
                            _DevicesCounter.TotalFaultCount++;
                            break;
                    }
                    break;
                case (int)ChipID.CHIPID_TAIDI:
                    switch (status)
                    {
                        // This branch maps the codes opposite to the one above: FS_UNDERVOL
                        // increments OVLO and FS_OVERVOL increments UVLO.
                        case (byte)CDevListItemData.FAULT_STATE.FS_UNDERVOL:
                            _DevicesCounter.OVLO++;
                            _DevicesCounter.TotalFaultCount++;
                            break;
                        case (byte)CDevListItemData.FAULT_STATE.FS_OVERVOL:
                            _DevicesCounter.UVLO++;
                            _DevicesCounter.TotalFaultCount++;
                            break;
                    }
                    break;
            }
            // This runs after every status, including passes and unrecognised bytes, so a call
            // that changed no counter can still add a pending label.
            UpdateRemarkType();
                
        }


        /// <summary>
        /// Because the struct is a value type, this returns a copy; changing fields on the result
        /// leaves the stored counters untouched.
        /// </summary>
        public MultDevicesStatusStorage.DevicesFaultCounter getAllInfo
        {
            get
            {
                return _DevicesCounter;
            }
        }



        // Set and get
        public string Name
        {
            get
            {
                return _DevicesCounter.BoardSeq;
            }
            set
            {
                _DevicesCounter.BoardSeq = value;
            }
        }

        /// <summary>
        /// The setter keeps only the low byte, so setting 300 reads back as 44 when unchecked.
        /// UpdateFaultCounter never changes this value, and ClearOldStatus resets it to 0.
        /// </summary>
        public int MyFaultCount
        {
            get
            {
                return _DevicesCounter.mFaultCnt;
            }
            set
            {               
                _DevicesCounter.mFaultCnt = (byte)value;               
            }
        }

        /// <summary>
        /// Like FinishTime and TestStatus, this property is write-only; the stored value is
        /// reachable only through getAllInfo.
        /// </summary>
        public string PlugInDate
        {
            set
            {

                _DevicesCounter.PlugInDate = value;
            }
        }


        public string PlugOutDate
        {
            get
            {
                return _DevicesCounter.PlugOutDate;
            }
            set
            {
                _DevicesCounter.PlugOutDate = value;
            }
        }

        public int PortId
        {
            get
            {
                return _DevicesCounter.portID;
            }
            set
            {
                _DevicesCounter.portID = value;
            }
        }

        public String FinishTime
        {
            set
            {

                _DevicesCounter.FinishTestTime = value;
            }
        }
        public String TestStatus
        {
            set
            {

                _DevicesCounter.testStatus = value;
            }
        }

        public String SavingFilePath
        {
            get
            {
                return _DevicesCounter.savingFilePath;
            }
            set
            {

                _DevicesCounter.savingFilePath = value;
            }
        }


        public int CurrentVoltage
        {
            get
            {
                return _DevicesCounter.currentVoltage;
            }
            set
            {

                _DevicesCounter.currentVoltage = value;
            }
        }
        public int RowOffset
        {
            get
            {
                return _DevicesCounter.rowOffSet;
            }
            set
            {

                _DevicesCounter.rowOffSet = value;
            }
        }

        public int ReadBytesNum
        {
            get
            {
                return _DevicesCounter.readBytesNum;
            }
            set
            {

                _DevicesCounter.readBytesNum = value;
            }
        }

        /// <summary>
        /// Only the first qualifying branch runs, so each call adds at most one label. For example,
        /// if StallCounter and UVLO both reach 12 on the same call, only "Stall " is appended. The
        /// next call skips the Stall branch because that label is already present, and appends
        /// "UnderVoltage ". Each label ends with a space and is added once; offline has no label.
        /// </summary>
        private void UpdateRemarkType()
        {
            if ((_DevicesCounter.StallCounter >= threshhold) && (!_DevicesCounter.remarkType.Contains("Stall")))
            {
                _DevicesCounter.remarkType += "Stall ";
            }
            else if ((_DevicesCounter.UVLO >= threshhold) && (!_DevicesCounter.remarkType.Contains("UnderVoltage")))
            {
                _DevicesCounter.remarkType += "UnderVoltage ";
            }
            else if ((_DevicesCounter.OVLO >= threshhold) && (!_DevicesCounter.remarkType.Contains("OverVoltage")))
            {
                _DevicesCounter.remarkType += "OverVoltage ";
            }
            else if ((_DevicesCounter.PhaseLossCounter >= threshhold) && (!_DevicesCounter.remarkType.Contains("PhaseLoss")))
            {
                _DevicesCounter.remarkType += "PhaseLoss ";
            }
            else if ((_DevicesCounter.TSD >= threshhold) && (!_DevicesCounter.remarkType.Contains("OverTemperature")))
            {
                _DevicesCounter.remarkType += "OverTemperature ";
            }
            else if ((_DevicesCounter.OCP >= threshhold) && (!_DevicesCounter.remarkType.Contains("OverCurrent")))
            {
                _DevicesCounter.remarkType += "OverCurrent ";
            }
        }

        /// <summary>
        /// This resets the tallies, mFaultCnt and remarkType. It leaves portID, BoardSeq, the
        /// dates, testStatus, savingFilePath, currentVoltage, rowOffSet and readBytesNum as they
        /// were.
        /// </summary>
        public void ClearOldStatus()
        {
            _DevicesCounter.StallCounter = 0;
            _DevicesCounter.PhaseLossCounter = 0;
            _DevicesCounter.UVLO = 0;
            _DevicesCounter.OVLO = 0;
            _DevicesCounter.TSD = 0;
            _DevicesCounter.OCP = 0;
            _DevicesCounter.mFaultCnt = 0;
            _DevicesCounter.PassTimes = 0;
            _DevicesCounter.TotalFaultCount = 0;
            _DevicesCounter.offline = 0;
            _DevicesCounter.remarkType = String.Empty;
        }


        public String ConvertToString()
        {
            String _memberString= String.Empty;           
            // The fields are ordered port, voltage, PassTimes, TotalFaultCount, stall, phase loss,
            // UVLO, OVLO, TSD, OCP, offline. Voltage is right-aligned to 2 characters and each
            // count to 5. PadLeft never truncates, so wider numbers just lengthen the line. For
            // example, port 3, voltage 9 and 120 passes start the line as "3, 9,  120,".
            _memberString = _DevicesCounter.portID.ToString() + "," + _DevicesCounter.currentVoltage.ToString().PadLeft(2, ' ') + "," + _DevicesCounter.PassTimes.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.TotalFaultCount.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.StallCounter.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.PhaseLossCounter.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.UVLO.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.OVLO.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.TSD.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.OCP.ToString().PadLeft(5, ' ') + "," + _DevicesCounter.offline.ToString().PadLeft(5, ' ');

            return _memberString;
        }


    }
}

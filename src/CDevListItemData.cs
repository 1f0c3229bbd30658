/*
 * Holds the enumerations shared across the tester, plus a worker state and a serial string for one
 * device list entry. MultDevicesStatusStorage.UpdateFaultCounter casts the FAULT_STATE values to
 * byte and compares each one against the whole status byte.
 */
namespace FT8XXXOnOffTester
{
    public class CDevListItemData
    {
        public enum WORKER_STATE
        {
            WS_IDLE = 0,
            WS_READY = 1,
            WS_DOINGTASK = 2,
            WS_ENDEDTASK = 3,
            WS_DOWAIT = 4,
            WS_WAITRESETTYPE = 5,
        };

        public CDevListItemData()
        { }

        public WORKER_STATE DevWorkState
        {
            get
            {
                return m_WorkerState;
            }
            set
            {
                m_WorkerState = value;
            }
        }
        /// <summary>
        /// Every new instance starts in WS_IDLE. DevWorkState reads and writes this field without
        /// checks, so any WORKER_STATE value can be set in any order.
        /// </summary>
        private WORKER_STATE m_WorkerState = WORKER_STATE.WS_IDLE;

        public string m_strDevSN;

        public enum E_MEMACC
        {
            eMemAcc_AREA_DATA = 1,
            eMemAcc_AREA_IDATA = 2,
            eMemAcc_AREA_XDATA = 0x13,
            eMemAcc_AREA_SFR = 4,
            eMemAcc_AREA_CODE = 5,
        }

        public enum E_MEMOPT
        {
            eMemOpt_Unkonwn = 0x0,
            eMemOpt_PIN_MON = 0x1,
            eMemOpt_TESTER = 0x2,
            eMemOpt_BCFG = 0x13,
            eMemOpt_CCFG = 0x4,
            eMemOpt_BMTP = 0x5,
            eMemOpt_CMTP = 0x6,
            eMemOpt_OnlyPrePrg = 0x27,
            eMemOpt_OnlyChipErase = 0x28,
            eMemOpt_OnlyWrite = 0x85,
            eMemOpt_Addr = 0x30,
            eMemOpt_Data = 0x31,
            eMemOpt_Reset = 0x32,
        }

        public enum MOTOR_STATE
        {
            MS_IDLE = 0X00,
            MS_INITIAL = 0X01,
            MS_ISD = 0X02,
            MS_START = 0X03,
            MS_RUN = 0X04,
            MS_BRAKE = 0X05,
            MS_ALIGN = 0X06,
            MS_FAULT = 0X07,
            MS_SLEEP = 0X08,
            MS_IPD = 0X09
        }

        /// <summary>
        /// Each member sits on its own bit (1, 2, 4, 8, 0x10, 0x20), but the counting code matches
        /// exact values. A status byte with two bits set, such as 0x03, is therefore counted under
        /// none of them.
        /// </summary>
        public enum FAULT_STATE
        {
            FS_DUZHAN = 0X01,
            FS_LOSSPHASE = 0X02,
            FS_UNDERVOL = 0X04,
            FS_OVERVOL = 0X08,
            FS_OVERTMEP = 0X10,
            FS_OVERCURRENT = 0X20
        }
    }
}

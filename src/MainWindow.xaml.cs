using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO.Ports;
using System.Text;
using System.ComponentModel;
using System.Timers;
using System.Collections.Generic;
using FT8XXXOnOffTester.perio;
using FT8XXXOnOffTester.Properties;
using System.Linq;
using Forms = System.Windows.Forms;
using DataLib;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;
namespace FT8XXXOnOffTester
{
    public partial class MainWindow
    {
        /// <summary>
        /// Windows device-change message number; WndProc compares every incoming message with it
        /// and only then reconciles the device list.
        /// </summary>
        private const int WM_DEVICE_CHANGE = 0x0219;
        /// <summary>
        /// Hub and port index of the device currently being removed. EnumDevice sets both from
        /// arrPortMapInfo before calling PulloutUSBDevice, which passes them to the native plug-out
        /// call together with the serial.
        /// </summary>
        private ushort m_wHubIndex = 0;
        private ushort m_wPortIndex = 0;

        /// <summary>
        /// thread one
        /// </summary>
        private Thread ThreadOne;
        /// <summary>
        /// thread two
        /// </summary>
        private Thread ThreadTwo;
        /// <summary>
        /// thread three
        /// </summary>
        private Thread ThreadThree;
        /// <summary>
        /// thread 4
        /// </summary>
        private Thread ThreadFour;

        /// <summary>
        /// Settings object loaded from the .pfd file in WindowLoaded and written back by
        /// SavingStatusForConfig when the window closes. The constructor creates it only when
        /// RunasUser does not return 1, so on the closing path it stays null.
        /// </summary>
        private FileScriptParser _commonConfigSetting=null;

        private FileScriptParser commonConfigSetting
        {
            get => _commonConfigSetting;
            set => _commonConfigSetting = value;
        }

        /// <summary>
        /// define current running environments.
        /// </summary>
        Int32 i32Flag = 0;

        /// <summary>
        /// Status code decided for each port at the end of every ON/OFF step. 0 counts as a pass,
        /// 0xff marks an unregistered port or one with no motion, and any other value is a latched
        /// fault byte. CountDevicesExemTimes consumes each code and resets it to 0.
        /// </summary>
        private byte StatusOneCopy,
            StatusTwoCopy,
            StatusThreeCopy,
            StatusFourCopy;

        /// <summary>
        /// path for saving debug tool data
        /// </summary>
        private System.Text.StringBuilder savingPath;
        /// <summary>
        /// class for saving one object
        /// </summary>
        private MultDevicesStatusStorage MultOne;
        /// <summary>
        /// class for saving two object
        /// </summary>
        private MultDevicesStatusStorage MultTwo;
        /// <summary>
        /// class for saving three object
        /// </summary>
        private MultDevicesStatusStorage MultThree;
        /// <summary>
        /// class for saving four object
        /// </summary>
        private MultDevicesStatusStorage MultFour;
        /// <summary>
        /// is port one selective
        /// </summary>
        bool IsPortOne = false;
        /// <summary>
        /// is port two selective
        /// </summary>
        bool IsPortTwo = false;
        /// <summary>
        /// is port three selective
        /// </summary>
        bool IsPortThree = false;
        /// <summary>
        /// IsPortOne to IsPortFour are set through SettingPortEnv when a device is mapped to that
        /// port and cleared on removal; every test, save and lamp-painting loop in this window runs
        /// only for ports whose flag is set.
        /// </summary>
        bool IsPortFour = false;
        /// <summary>
        /// 设备状态回调函数
        /// </summary>
        private DllDebuggerAPI.PFN_GPL32DownloaderCallback pfnStatusCallback;
        /// <summary>
        /// for device hardware status checking
        /// </summary>
        private System.Timers.Timer aTimer;

        /// <summary>
        /// saving selective devices.
        /// </summary>
        private List<string> arrDeviceSN = new List<string>();
        /// <summary>
        /// Serials found to be removed but not yet cleaned up. The fewer-devices branch of
        /// EnumDevice fills this list, and the flag 2 and flag 4 passes empty it.
        /// </summary>
        private List<string> arrPulloutDeviceSN = new List<string>();
        /// <summary>
        /// 管理当前所有查找到的Masssorage设备
        /// </summary>
        public List<CDevListItemData> m_DevList = new List<CDevListItemData>();
        /// <summary>
        /// 保存的每个Massstorage设备的端口索引值
        /// </summary>
        private List<DevicesInfo.S_DevMapInfo> arrPortMapInfo = new List<DevicesInfo.S_DevMapInfo>();
        /// <summary>
        /// define the batch count.
        /// </summary>
        private int batch = 1;

        /// <summary>
        /// 输出到日志面板控制类
        /// </summary>
        private LogOutputController logOutputController;

        /// <summary>
        /// 测试时长计数器ON
        /// </summary>
        DispatcherTimer OnTimer;
        /// <summary>
        /// 测试时长计数器OFF
        /// </summary>
        DispatcherTimer OffTimer;

        /// <summary>
        /// pre-register communicate with chip
        /// </summary>
        private DllDebuggerAPI.S_PreReg sPreCcfgReg;
        /// <summary>
        /// General register block sized to 32 entries in the constructor; for chip 0,
        /// InThreadRunningTest sets its count to 32 plus mRegLength plus 2.
        /// </summary>
        private DllDebuggerAPI.S_PreReg sPreReg;

        /// <summary>
        /// 定义开始测试时长
        /// </summary>
        int intStartTime;
        /// <summary>
        /// 定义停止时长
        /// </summary>
        int intStopTime;

        /// <summary>
        /// the test total times.
        /// </summary>
        int baseSteps;
        
        /// <summary>
        /// the three test counts
        /// </summary>
        int totalLoopSteps;

        /// <summary>
        /// define current exam count.
        /// </summary>
        private int currentLoopSteps;

        /// <summary>
        /// 定义开始，结束占空比
        /// </summary>
        byte startDuption;
        /// <summary>
        /// Duty percentages from 0 to 100, parsed from the start and stop boxes. TimerOnTick writes
        /// stopDuption and TimerOffTick writes startDuption, so each value drives the phase that
        /// follows the tick that wrote it.
        /// </summary>
        byte stopDuption;
        /// <summary>
        /// 定义电压跳变后的静止时间
        /// </summary>
        double jumpingDelayTime=0;
        /// <summary>
        /// 定义脉冲test的持续时间
        /// </summary>
        double keepingVoltageTime=0;
        /// <summary>
        /// 定义脉冲test的电压
        /// </summary>
        double jumpVoltageForTest;

        /// <summary>
        /// Per-port motion flags. They are reset to true at the start of every step and lowered by
        /// vertifyRunningStatus, or by the first OFF-phase sample when that port's speed reads
        /// exactly zero.
        /// </summary>
        bool isOneRunning;
        bool isTwoRunning;
        bool isThreeRunning;
        bool isFourRunning;

        /// <summary>
        /// Makes the OFF phase sample speeds only on its first pass; it is set true again at the
        /// start and at the end of every step.
        /// </summary>
        bool firstStatusShot = false;

        /// <summary>
        /// Latches set by vertifyStoppingStatus when a port's speed is zero after the OFF phase; in
        /// VCC mode DispatcherThread forces all four true.
        /// </summary>
        bool isOneStop = false;
        bool isTwoStop = false;
        bool isThreeStop = false;
        bool isFourStop = false;
        /// <summary>
        /// exec total countdown thread
        /// </summary>
        Thread timeThread;
        /// <summary>
        /// Helper thread whose only job is to post the saving screen onto the application
        /// dispatcher; it is aborted and joined once saving completes.
        /// </summary>
        Thread savingTH;
        /// <summary>
        /// Helper thread started in WindowLoaded; it posts the modal login dialog to the
        /// application dispatcher.
        /// </summary>
        public Thread LoginThread;
        /// <summary>
        /// the object for open Port
        /// </summary>
        USBController usbController;
        /// <summary>
        /// define for creating savingn screen
        /// </summary>
        SavingLoadScreen sls;
        /// <summary>
        /// conditional save devices status
        /// </summary>
        SavingDataForMultDevices excelOne, excelTwo, excelThree, excelFour;
        /// <summary>
        /// 定义电压源的设置电压.
        /// </summary>
        int currentVoltage;
        /// <summary>
        /// Set only in VCC mode: Start and the OFF tick set isPowerOn, and the ON tick sets
        /// isPowerOff. ExecuteMultDebugOpt switches the supply output from these flags, and
        /// veritifyMultPortName runs its register check only while isPowerOn is set.
        /// </summary>
        bool isPowerOn = false;
        bool isPowerOff = false;
        /// <summary>
        /// Copied from ctrlModel when Start is clicked and fixed for the rest of that run.
        /// </summary>
        bool isVccMod = false;
        /// <summary>
        /// True while a step-voltage run is active. DispatcherThread then changes the voltage every
        /// baseSteps steps and appends snapshots to the status log instead of rewriting it.
        /// </summary>
        bool isDisableModel = false;
        /// <summary>
        /// chip offset.
        /// </summary>
        int chipID = 0;
        /// <summary>
        /// describe the current chip type.
        /// </summary>
        string chipTypeString;

        /// <summary>
        /// 用Map表强制修改测试端口的名称
        /// </summary>
        List<MultDevicesStatusStorage> multDevicesInfoList;

        /// <summary>
        /// 完成该端口线程
        /// </summary>
        Dictionary<int, bool> devicesRunCompleted;
        /// <summary>
        /// 处于多Cell的状态获取
        /// </summary>
        bool isAllowToRead = false;

        /// <summary>
        /// 定義PowerCtrller的起始值
        /// </summary>
        int constantVoltage = 9;
        /// <summary>
        /// Step-voltage range and increment, set by the LostFocus handlers. The minimum starts at
        /// -1 so TestVoltageMaxLostFocus can tell it was never entered, and Start runs a stepped
        /// test only when all three values are nonzero.
        /// </summary>
        int _testVlotageMin = -1, _testVlotageMax = 0, incrementVoltage = 0;
        /// <summary>
        /// initialize port signed variable
        /// </summary>
        int portOneType;
        /// <summary>
        /// initialize port signed variable.
        /// </summary>
        int portTwoType;
        /// <summary>
        /// initialize port signed variable.
        /// </summary>
        int portThreeType;
        /// <summary>
        /// Chip type per port. Each stays -1 until that port's box changes, and after that it
        /// equals SelectedIndex plus chipOffset. EnumDevice uses it to pick the initialization and
        /// SettingPortEnv uses it to pick the read length.
        /// </summary>
        int portFourType;

        /// <summary>
        /// 设置跳转之使能位
        /// </summary>
        bool isEnableBrustTest = false;

        /// <summary>
        /// 0 until InitChipENV loads the second chip family, then 1, so the two per-port box
        /// entries map to types 1 and 2 rather than 0 and 1.
        /// </summary>
        int chipOffset = 0;
        /// <summary>
        /// store pot chip selection earch.
        /// </summary>
        string chipOneString, chipTwoString, chipThreeString, chipFourString;

        /// <summary>
        /// 综合状态表的路径
        /// </summary>
        StringBuilder filePath;

        /// <summary>
        /// 测试结束中断标志位
        /// </summary>
        bool m_bFinishedTest = false;
        /// <summary>
        /// Set by StopTester. DispatcherThread checks it together with m_bFinishedTest in every
        /// wait loop and breaks out when either is set; Start clears both.
        /// </summary>
        bool m_bCanceled = false;
        /// <summary>
        /// Phase handshake with the timers. m_bStartFlag stays true during the ON phase;
        /// TimerOnTick clears it and sets m_bStopFlag, TimerOffTick does the reverse, and
        /// DispatcherThread polls both flags to know when to leave each phase.
        /// </summary>
        bool m_bStartFlag = true;
        bool m_bStopFlag = false;

        /// <summary>
        /// Latest fault byte read by each port's reader thread from buffer byte 1; DispatcherThread
        /// clears all four after each step.
        /// </summary>
        byte m_Mult_One_Status = 0;
        byte m_Mult_Two_Status = 0;
        byte m_Mult_Three_Status = 0;
        byte m_Mult_Four_Status = 0;

        /// <summary>
        /// 设定当前端口是否适配
        /// </summary>
        bool isOneRegister = false;
        /// <summary>
        /// Set true for all four ports by InitChipRegisted before each register push; in this
        /// document only ChangeChipStatus clears one. DispatcherThread reports 0xff for a port that
        /// is not registered.
        /// </summary>
        bool isTwoRegister = false;
        bool isThreeRegister = false;
        bool isFourRegister = false;
        
        /// <summary>
        /// 定义多版开发测试中的
        /// </summary>
        byte[] mEfuseArr = new byte[10];
        /// <summary>
        /// save register add array
        /// </summary>
        byte[] mEfuseAdd = new byte[10];
        /// <summary>
        /// define regist's length,Because of the byte number is not equal between chip A and Chip B.
        /// </summary>
        int mRegLength = 4;

        /// <summary>
        /// save port's speed
        /// </summary>
        ushort m_Mult_One_Speed = 0;
        /// <summary>
        /// Latest speed per port, assembled little-endian from status buffer bytes 4 and 5; a zero
        /// speed counts as not running and as stopped.
        /// </summary>
        ushort m_Mult_Two_Speed = 0;
        ushort m_Mult_Three_Speed = 0;
        ushort m_Mult_Four_Speed = 0;

        /// <summary>
        /// Fault byte latched during the ON phase by vertifyRunningStatus; only nonzero readings
        /// overwrite it.
        /// </summary>
        byte m_Mult_One_Per = 0;
        byte m_Mult_Two_Per = 0;
        byte m_Mult_Three_Per = 0;
        byte m_Mult_Four_Per = 0;

        /// <summary>
        /// Fault byte latched during the OFF phase by vertifyLowDutyStatus, which runs only when
        /// the stop duty is nonzero.
        /// </summary>
        byte m_Mult_One_Las = 0;
        byte m_Mult_Two_Las = 0;
        byte m_Mult_Three_Las = 0;
        byte m_Mult_Four_Las = 0;
        /// <summary>
        /// 设定数据结果显示风格
        /// </summary>
        bool colorReverse = true;

        /// <summary>
        /// Motor state byte per port from buffer byte 0; a value equal to MS_START counts as not
        /// running.
        /// </summary>
        byte MotorStatusOne = 0;
        byte MotorStatusTwo = 0;
        byte MotorStatusThree = 0;
        byte MotorStatusFour = 0;

        /// <summary>
        /// One-shot gates reset by Start. The first register push for a port clears its gate and
        /// starts that port's reader, so later pushes in the same run reuse the reader that is
        /// already running.
        /// </summary>
        bool isThreadOne = true;
        bool isThreadTwo = true;
        bool isThreadThree = true;
        bool isThreadFour = true;
        /// <summary>
        /// 用于独立锁定端口id下的线程
        /// </summary>
        bool isOnePause = true;
        /// <summary>
        /// A reader thread sets its port's flag to true while reading is disallowed; runningCheck
        /// counts these flags to learn that every reader has stepped aside.
        /// </summary>
        bool isTwoPause = true;
        bool isThreePause = true;
        bool isFourPause = true;

        /// <summary>
        /// define the thread locked by one thread.
        /// </summary>
        bool isLocked = false;

        /// <summary>
        /// 第一次读取寄存器的标识
        /// </summary>
        bool IsFirstStart = false;

        /// <summary>
        /// 是否开始执行Port测试的循环
        /// </summary>
        bool IsMultDebugRunning = false;
        /// <summary>
        /// 定义点击保存log操作
        /// </summary>
        int nextSavingIndex = 2;

        /// <summary>
        /// 定义电压测试开始
        /// </summary>
        bool voltage5Test = false;
        /// <summary>
        /// 定义强制退出
        /// </summary>
        bool isForceExit = false;
        /// <summary>
        /// when click stop button,the signed variable is true.
        /// </summary>
        bool isClickStop = false;

        /// <summary>
        /// hide the saving window. when it's true, showing the saving window .
        /// </summary>
        bool isShowSavingScreen;
        /// <summary>
        /// 定义保存的status.log路径.
        /// </summary>
        string statusLogName = string.Empty;
        /// <summary>
        /// describe this test is whether a model for SWGDM.
        /// </summary>
        bool isSWGDM = false;
        /// <summary>
        /// define chipType After wait Registing finished.isVccMode
        /// </summary>
        byte registStatus = 0;
        #region ControlCreate Init Method
        #endregion

        #region window Init methodes
        /// <summary>
        /// Hooks the source-initialized event for WndProc and then builds the rest of the window
        /// state only when RunasUser does not return 1. A return of 1 means this window is closing,
        /// possibly after starting an elevated copy.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The hook has to wait for SourceInitialized because the window handle exists only
            // from then on; winSourceInitialized attaches WndProc to that handle.
            SourceInitialized += new EventHandler(winSourceInitialized);
            if (RunasUser() != 1)
            {
                // 300 ms timer feeding OnTimedEvent. AutoReset keeps it firing, so during a run
                // the lamps of connected ports alternate colour on each tick, giving a 600 ms
                // blink period.
                aTimer = new System.Timers.Timer(300);
                aTimer.Elapsed += OnTimedEvent;
                aTimer.AutoReset = true;
                aTimer.Enabled = true;
                logOutputController = new LogOutputController();
                outputLogContent.Content = logOutputController;
                // Fills the serial port box, then the chip list, then creates the timers and the
                // dispatcher thread object. That thread object is created here but started only by
                // the first Start click.
                findPortList();
                InitChipType();
                InitDispatcherTimer();
                // Config register block fixed at 4 entries and general block at 32;
                // InThreadRunningTest rewrites both counts before each push.
                sPreCcfgReg = new DllDebuggerAPI.S_PreReg();
                sPreCcfgReg.adwRegAdd = new uint[DllDebuggerAPI.MAX_REG_NUM];
                sPreCcfgReg.adwRegVal = new uint[DllDebuggerAPI.MAX_REG_NUM];
                sPreCcfgReg.byRegisterNum = 4;
                sPreReg = new DllDebuggerAPI.S_PreReg();
                sPreReg.byRegisterNum = 32;
                sPreReg.adwRegAdd = new uint[DllDebuggerAPI.MAX_REG_NUM];
                sPreReg.adwRegVal = new uint[DllDebuggerAPI.MAX_REG_NUM];

                /*Log folder path*/
                filePath = new StringBuilder();
                filePath.Capacity = 100;
                // The Log folder next to the executable; ErrInfo.log and ErrorList.log are
                // appended under this path.
                filePath.Append($"{AppDomain.CurrentDomain.BaseDirectory}Log");

                /*Reset Spec Element*/
                for (int i = 0; i < 10; i++) mEfuseArr[i] = 0x00;

                // The config object exists only on this path; SavingStatusForConfig returns early
                // when it is null.
                commonConfigSetting = new FileScriptParser();
            }
        }



        /// <summary>
        /// 初次判断是否具有系统管理员权限
        /// </summary>
        /// <returns></returns>
        private int RunasUser()
        {
            // Returns 0 when already elevated and 1 when this window is closing. RestartCount
            // limits relaunches. With count 1, a non-elevated start decrements it to 0 and
            // relaunches. If that new process is still not elevated, it sees 0, shows the warning,
            // resets the count to 1 and closes, so each attempt relaunches at most once.
            int JudgeResult = 0;
            Thread.Sleep(80);
            //已经是管理员身份运行
            if (DllDebuggerAPI.IsUserAdminPrivilege())
            {
                // Resetting to 1 gives a later non-elevated start one relaunch again.
                FT8XXXOnOffTester.Properties.Settings.Default.RestartCount = 1;
                FT8XXXOnOffTester.Properties.Settings.Default.Save();
            }
            else
            {
                if (FT8XXXOnOffTester.Properties.Settings.Default.RestartCount <= 0)
                {
                    FT8XXXOnOffTester.Properties.Settings.Default.RestartCount = 1;
                    FT8XXXOnOffTester.Properties.Settings.Default.Save();
                    System.Windows.MessageBox.Show("Administrator permission required!", "Administrator permission required!");
                    this.Close();
                }
                else
                {
                    FT8XXXOnOffTester.Properties.Settings.Default.RestartCount--;
                    FT8XXXOnOffTester.Properties.Settings.Default.Save();
                    // Relaunches the same executable path through the native helper and then
                    // closes this instance.
                    string exeName = Process.GetCurrentProcess().MainModule.FileName;
                    DllDebuggerAPI.RunasUserW(null, null, exeName, exeName, true, true, false);
                    this.Close();
                }
                //关闭自身
                JudgeResult = 1;
            }
            return JudgeResult;
        }

        /// <summary>
        /// 设置对应端口运行状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="runningStatus"></param>
        void setRunningStatus(int port, bool runningStatus)
        {
            // Maps ports 1 to 4 to their pause flags and ignores any other number. Readers pass
            // true while paused and false while reading.
            switch (port)
            {
                case 1:
                    isOnePause = runningStatus;
                    break;
                case 2:
                    isTwoPause = runningStatus;
                    break;
                case 3:
                    isThreePause = runningStatus;
                    break;
                case 4:
                    isFourPause = runningStatus;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Reader loop for one port, run on ThreadOne to ThreadFour; only Thread.Abort ends it.
        /// Every millisecond it either reports itself paused while reads are disallowed, or, under
        /// lock(this), selects its device, reads a 64-byte status buffer and publishes motor state,
        /// fault byte and speed into that port's fields.
        /// </summary>
        private void BackGroundForMultDoWork(object e)
        {
            /*Object for SingleChannel Behaving*/
            MultDevicesStatusStorage MutFreChannel = (MultDevicesStatusStorage)e;
            int idx = 0;
            // The fault counter restarts with each new reader.
            MutFreChannel.MyFaultCount = 0;
            DllDebuggerAPI.S_ByteArrayDef sTempL = new DllDebuggerAPI.S_ByteArrayDef();
            sTempL.byStatusBuf = new byte[64];
            byte optMethodes = 0x04,
                optPorts = 0x13;

            // Set downloader operation
            bool bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
            if (!bSetOptType)
            {
                idx = 0x2;
                return;
            }
            DllDebuggerAPI.S_PreReg sPreL = new DllDebuggerAPI.S_PreReg();
            sPreL.adwRegAdd = new uint[DllDebuggerAPI.MAX_REG_NUM];
            sPreL.adwRegVal = new uint[DllDebuggerAPI.MAX_REG_NUM];

            /*Prepare for Count String Len*/
            string CurrentDevice = MutFreChannel.Name;

            uint adwRAddr = 8;
            while (true)
            {
                System.Threading.Thread.Sleep(1);
                try
                {
                    // ExecuteMultDebugOpt clears isAllowToRead while it pushes registers; marking
                    // the port paused lets runningCheck see that this reader has stepped aside.
                    if (isAllowToRead == false)
                    {
                        setRunningStatus(MutFreChannel.PortId, true);
                        continue;
                    }
                    setRunningStatus(MutFreChannel.PortId, false);

                    uint uiLen = 64;
                    // Holding lock(this) keeps the select-then-read pair together, so no other
                    // reader, and neither veritifyMultPortName nor the isLocked token check (which
                    // take the same lock), can run between the two calls.
                    lock (this)
                    {
                        DllDebuggerAPI.DLL_GPL32DownloaderSelectDevice(MutFreChannel.Name);
                        idx = DllDebuggerAPI.DLL_GPLB32DownloaderGetNandID(CurrentDevice, uiLen, ref sTempL, adwRAddr);
                        // Any nonzero return is folded to 1; the buffer below is decoded whatever
                        // the return value was.
                        if (idx != 0)
                        {
                            idx = 1;
                        }

                        byte getStatus = sTempL.byStatusBuf[0];//电机状态status
                        byte getStatus1 = sTempL.byStatusBuf[1];//Fault状态寄存器值
                        // Speed is little-endian: byte 5 is the high byte and byte 4 the low byte,
                        // so 0x01 and 0x2C give 0x012C, which is 300.
                        ushort speedValue = sTempL.byStatusBuf[5];
                        speedValue = (ushort)((speedValue << 8) | sTempL.byStatusBuf[4]);//转速寄存器值
                        // A PortId outside 1 to 4 leaves every port's fields unchanged.
                        switch (MutFreChannel.PortId)
                        {
                            case 1:
                                m_Mult_One_Status = getStatus1;
                                m_Mult_One_Speed = speedValue;
                                MotorStatusOne = getStatus;
                                break;
                            case 2:
                                m_Mult_Two_Status = getStatus1;
                                m_Mult_Two_Speed = speedValue;
                                MotorStatusTwo = getStatus;
                                break;
                            case 3:
                                m_Mult_Three_Status = getStatus1;
                                m_Mult_Three_Speed = speedValue;
                                MotorStatusThree = getStatus;
                                break;
                            case 4:
                                m_Mult_Four_Status = getStatus1;
                                m_Mult_Four_Speed = speedValue;
                                MotorStatusFour = getStatus;
                                break;
                            default:
                                break;
                        }
                        Console.WriteLine($"Port{MutFreChannel.getAllInfo.portID}:\t{getStatus1}\t{getStatus}\t{speedValue}\n");
                    }

                }
                catch (Exception exp)
                {
                    // The exception is appended to ErrInfo.log and the loop continues, and a
                    // failure to write the log is swallowed. A thread abort still ends the loop,
                    // because the runtime rethrows that exception at the end of the catch block.
                    try
                    {
                        using (StreamWriter sw = new StreamWriter($"{filePath}\\ErrInfo.log", true))
                        {
                            sw.Write($"Time:\t{System.DateTime.Now.ToString()}\n{exp.ToString()}\n");
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// 初始化计数器
        /// </summary>
        void InitDispatcherTimer()
        {

            // Both are DispatcherTimers created on the UI thread, so TimerOnTick and TimerOffTick
            // run there. Their intervals are set by Start from the start and stop times.
            OnTimer = new DispatcherTimer();
            OnTimer.Tick += TimerOnTick;
            OffTimer = new DispatcherTimer();
            OffTimer.Tick += TimerOffTick;
            /*Add Exclusive Thread*/
            timeThread = new Thread(DispatcherThread);
        }
        /// <summary>
        /// 占空比计算子程序
        /// </summary>
        void EfuseCalculate(float dupty, int chipID)
        {
            // Turns a duty percentage into register bytes in mEfuseArr and pushes them to all
            // selected ports through ExecuteMultDebugOpt. Chip 0 uses one duty byte followed by a
            // direction byte; chips 1 and 2 put the direction byte first and a 16-bit duty value
            // in bytes 2 and 3.
            float fix = 0f;
            switch (chipID)
            {
                case 0:
                    // Scales 0 to 100 onto 0 to 255 and truncates: 90 % gives 0.9 × 255 = 229.5,
                    // stored as 229, and 0 % gives 0.
                    fix = (float)(dupty / 100.0);
                    byte u8Duty = (byte)(fix * 255);
                    mEfuseArr[0] = u8Duty;
                    // The direction byte follows rotationPos: checked writes 0x03, otherwise 0x02.
                    if (rotationPos.IsChecked == true)
                    {
                        mEfuseArr[1] = 0x03;
                    }
                    else
                    {
                        mEfuseArr[1] = 0x02;
                    }
                    mEfuseArr[2] = 0x00;
                    mEfuseArr[3] = 0x00;
                    break;
                case 1:
                case 2:
                    if (rotationPos.IsChecked == true)
                    {
                        mEfuseArr[0] = 0x03;
                    }
                    else
                    {
                        mEfuseArr[0] = 0x01;
                    }
                    mEfuseArr[1] = 0x00;
                    // Duty is scaled by 40.96 and then shifted left four bits. For 90 %, 40.96 ×
                    // 90 truncates to 3686, the shift gives 58976 (0xE660), and the value is
                    // stored as high byte 0xE6 and low byte 0x60.
                    fix = (float)(100 * 0.4096);
                    ushort u16Duty = (ushort)(fix * dupty);
                    u16Duty = (ushort)(u16Duty << 4);
                    mEfuseArr[2] = (byte)(u16Duty >> 8);
                    mEfuseArr[3] = (byte)(u16Duty & 0xff);
                    mEfuseArr[4] = 0x00;
                    break;
            }
            // Every caller triggers a full push here: Start, both timer ticks, and the zero-duty
            // reset on stop or finish.
            ExecuteMultDebugOpt();
        }

        /// <summary>
        /// 数据ON计数器
        /// </summary>
        private void TimerOnTick(object sender, EventArgs e)
        {
            // Runs on the UI thread when the ON interval elapses. In VCC mode it asks the next
            // push to switch the supply off. It then flips the phase flags so DispatcherThread
            // leaves its ON loop, and writes the stop duty.
            if (isVccMod)
            {
                //是否为VCC模式，是则电压跳转
                isPowerOn = false;
                isPowerOff = true;
            }
            /*设置进入B状态*/
            m_bStartFlag = false;
            // m_bStopFlag true keeps DispatcherThread in its OFF loop until TimerOffTick clears
            // the flag.
            m_bStopFlag = true;
            EfuseCalculate(stopDuption, chipID);
        }

        /// <summary>
        /// 数据OFF计数器
        /// </summary>
        void TimerOffTick(object sender, EventArgs e)
        {
            // Runs on the UI thread when the OFF interval elapses; in VCC mode it asks the next
            // push to switch the supply back on.
            if (isVccMod)
            {
                //是否为VCC模式，是则电压跳转
                isPowerOn = true;
                isPowerOff = false;
            }
            /*设置进入A状态*/
            m_bStartFlag = true;
            m_bStopFlag = false;
            // The start duty is written now, so the motor is driven again from the beginning of
            // the next ON phase.
            EfuseCalculate(startDuption, chipID);
        }

        /// <summary>
        /// 判断运行状况
        /// </summary>
        void vertifyRunningStatus()
        {
            // Called about every millisecond during the ON phase. Nonzero fault bytes are latched
            // into the Per fields, so a fault seen once survives later clean readings within the
            // same step.
            if (m_Mult_One_Status != 0)
            {
                m_Mult_One_Per = m_Mult_One_Status;
            }
            if (m_Mult_Two_Status != 0)
            {
                m_Mult_Two_Per = m_Mult_Two_Status;
            }
            if (m_Mult_Three_Status != 0)
            {
                m_Mult_Three_Per = m_Mult_Three_Status;
            }
            if (m_Mult_Four_Status != 0)
            {
                m_Mult_Four_Per = m_Mult_Four_Status;
            }
            // A port counts as running only with nonzero speed and a motor state other than
            // MS_START; speed 300 with MS_START still counts as not running. Each call overwrites
            // the flag, so it reflects only the latest sample.
            if (m_Mult_One_Speed <= 0)
            {
                isOneRunning = false;
            }
            else
            {
                if (MotorStatusOne == (byte)CDevListItemData.MOTOR_STATE.MS_START)
                {
                    isOneRunning = false;
                }
                else
                {
                    isOneRunning = true;
                }
            }
            if (m_Mult_Two_Speed <= 0)
            {
                isTwoRunning = false;
            }
            else
            {
                if (MotorStatusTwo == (byte)CDevListItemData.MOTOR_STATE.MS_START)
                {
                    isTwoRunning = false;
                }
                else
                {
                    isTwoRunning = true;
                }
            }

            if (m_Mult_Three_Speed <= 0)
            {
                isThreeRunning = false;
            }
            else
            {
                if (MotorStatusThree == (byte)CDevListItemData.MOTOR_STATE.MS_START)
                {
                    isThreeRunning = false;
                }
                else
                {
                    isThreeRunning = true;
                }
            }

            if (m_Mult_Four_Speed <= 0)
            {
                isFourRunning = false;
            }
            else
            {
                if (MotorStatusFour == (byte)CDevListItemData.MOTOR_STATE.MS_START)
                {
                    isFourRunning = false;
                }
                else
                {
                    isFourRunning = true;
                }
            }
        }

        /// <summary>
        /// Same latching as vertifyRunningStatus but into the Las fields, for the OFF phase;
        /// DispatcherThread calls it only when the stop duty is nonzero.
        /// </summary>
        void vertifyLowDutyStatus()
        {
            if (m_Mult_One_Status != 0)
            {
                m_Mult_One_Las = m_Mult_One_Status;
            }
            if (m_Mult_Two_Status != 0)
            {
                m_Mult_Two_Las = m_Mult_Two_Status;
            }
            if (m_Mult_Three_Status != 0)
            {
                m_Mult_Three_Las = m_Mult_Three_Status;
            }
            if (m_Mult_Four_Status != 0)
            {
                m_Mult_Four_Las = m_Mult_Four_Status;
            }
        }

        /// <summary>
        /// Runs once after each OFF phase; a speed of zero at that moment marks the port stopped.
        /// It only ever sets flags, and DispatcherThread clears them at each new step.
        /// </summary>
        void vertifyStoppingStatus()
        {
            if (m_Mult_One_Speed <= 0)
            {
                isOneStop = true;
            }
            if (m_Mult_Two_Speed <= 0)
            {
                isTwoStop = true;
            }
            if (m_Mult_Three_Speed <= 0)
            {
                isThreeStop = true;
            }
            if (m_Mult_Four_Speed <= 0)
            {
                isFourStop = true;
            }
        }

        /// <summary>
        /// Saves a step-voltage run, called on a worker thread. stopMethodes is "Test Finished",
        /// "Click Stop" or "CurrentVoltageFinished". The first two abort each port's reader and
        /// write the full workbook. Any other text writes the current voltage's block and sets the
        /// next block to start at row nextSavingIndex.
        /// </summary>
        void OnDisableModelSavingData(object stopMethodes)
        {
            string savingStopConditon = stopMethodes.ToString();
            string finishDate = string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now);

            /*show savingScreen*/
            if (savingStopConditon == "Test Finished")
            {
                if (isShowSavingScreen)
                {
                    // The helper thread only posts to the application dispatcher, so the screen
                    // itself is created on the UI thread; the Join waits at most 10 s for the post
                    // to be queued, not for the screen to appear.
                    savingTH = new Thread(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            // A screen from an earlier save that is still active is closed before
                            // a new one replaces it.
                            if (sls != null)
                            {
                                if (sls.IsActive)
                                {
                                    sls.Close();
                                    sls = null;
                                }
                            }
                            sls = new SavingLoadScreen();
                            sls.Owner = System.Windows.Application.Current.MainWindow;
                            sls.Show();
                        }));
                    });
                    savingTH.SetApartmentState(ApartmentState.STA);
                    savingTH.Start();
                    savingTH.Join(TimeSpan.FromSeconds(10));
                }
            }

            savingStopConditon = stopMethodes.ToString();
            finishDate = string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now);
            if (IsPortOne == true)
            {
                string tempPath = "";
                MultOne.TestStatus = savingStopConditon;
                // Final save: abort the port's reader, stamp the finish time and write the whole
                // workbook through the excelOne saver that Start created.
                if (savingStopConditon == "Test Finished" || savingStopConditon == "Click Stop")
                {
                    if (ThreadOne != null)
                    {
                        ThreadOne.Abort();
                    }
                    MultOne.FinishTime = finishDate;
                    excelOne.SevingData(MultOne, tempPath);
                }
                else
                {
                    // Partial save: write this voltage's block, reset the stored status through
                    // ClearOldStatus, and point the next block at row nextSavingIndex.
                    excelOne.SavingDataPart(MultOne);
                    MultOne.ClearOldStatus();
                    MultOne.RowOffset = this.nextSavingIndex;
                }
            }
            if (IsPortTwo == true)
            {
                string tempPath = "";
                MultTwo.TestStatus = savingStopConditon;
                if (savingStopConditon == "Test Finished" || savingStopConditon == "Click Stop")
                {
                    if (ThreadTwo != null)
                    {
                        ThreadTwo.Abort();
                    }
                    MultTwo.FinishTime = finishDate;
                    excelTwo.SevingData(MultTwo, tempPath);
                }
                else
                {
                    excelTwo.SavingDataPart(MultTwo);
                    MultTwo.ClearOldStatus();
                    MultTwo.RowOffset = this.nextSavingIndex;
                }
            }
            if (IsPortThree == true)
            {
                string tempPath = "";
                MultThree.TestStatus = savingStopConditon;
                if (savingStopConditon == "Test Finished" || savingStopConditon == "Click Stop")
                {
                    if (ThreadThree != null)
                    {
                        ThreadThree.Abort();
                    }
                    MultThree.FinishTime = finishDate;
                    excelThree.SevingData(MultThree, tempPath);
                }
                else
                {
                    excelThree.SavingDataPart(MultThree);
                    MultThree.ClearOldStatus();
                    MultThree.RowOffset = this.nextSavingIndex;
                }
            }
            if (IsPortFour == true)
            {
                string tempPath = "";
                MultFour.TestStatus = savingStopConditon;
                if (savingStopConditon == "Test Finished" || savingStopConditon == "Click Stop")
                {
                    if (ThreadFour != null)
                    {
                        ThreadFour.Abort();
                    }
                    MultFour.FinishTime = finishDate;
                    excelFour.SevingData(MultFour, tempPath);
                }
                else
                {
                    excelFour.SavingDataPart(MultFour);
                    MultFour.ClearOldStatus();
                    MultFour.RowOffset = this.nextSavingIndex;
                }
            }

            /*hide savingSceen*/
            if (savingStopConditon == "Test Finished" || savingStopConditon == "Click Stop")
            {
                if (savingTH != null)
                {
                    savingTH.Abort();
                    savingTH.Join(TimeSpan.FromSeconds(10));
                }
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    if (sls != null)
                    {
                        sls.Close();
                    }
                    logOutputController.WriteMessage("Data Saving Finished.");
                    chipType.IsEnabled = true;
                }));
            }
            // ctrlModel is enabled only while the supply switch is on.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                ctrlModel.IsEnabled = onOffCheckBox.IsChecked == true;
            }));
            // Each call moves the next partial block one row offset further down; Start resets the
            // index to 3.
            nextSavingIndex++;
        }

        /// <summary>
        /// Final save for constant-voltage runs. For each selected port it aborts the reader
        /// (waiting at most 5 ms), stamps the finish time and status, and writes the workbook with
        /// a fresh saver rather than the excel fields. It then removes the saving screen and
        /// re-enables the mode and chip controls.
        /// </summary>
        void OnNormalAndClickStopShutdownExam(object stopMethodes)
        {
            string savingStopConditon = stopMethodes.ToString();
            string finishDate = string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now);
            /*one*/
            if (IsPortOne == true)
            {
                if (ThreadOne != null)
                {
                    ThreadOne.Abort();
                    ThreadOne.Join(5);
                }
                MultOne.FinishTime = finishDate;
                MultOne.TestStatus = savingStopConditon;
                string tempPath = "";
                SavingDataForMultDevices excelOne = new SavingDataForMultDevices();
                excelOne.SevingData(MultOne, tempPath);
            }
            /*two*/
            if (IsPortTwo == true)
            {
                if (ThreadTwo != null)
                {
                    ThreadTwo.Abort();
                    ThreadTwo.Join(5);
                }
                string tempPath = "";
                MultTwo.FinishTime = finishDate;
                MultTwo.TestStatus = savingStopConditon;
                SavingDataForMultDevices excelTwo = new SavingDataForMultDevices();
                excelTwo.SevingData(MultTwo, tempPath);
            }
            /*three*/
            if (IsPortThree == true)
            {
                if (ThreadThree != null)
                {
                    ThreadThree.Abort();
                    ThreadThree.Join(5);
                }
                string tempPath = "";
                MultThree.FinishTime = finishDate;
                MultThree.TestStatus = savingStopConditon;
                SavingDataForMultDevices excelThree = new SavingDataForMultDevices();
                excelThree.SevingData(MultThree, tempPath);
            }
            /*four*/
            if (IsPortFour == true)
            {
                if (ThreadFour != null)
                {
                    ThreadFour.Abort();
                    ThreadFour.Join(5);
                }
                string tempPath = "";
                MultFour.FinishTime = finishDate;
                MultFour.TestStatus = savingStopConditon;
                SavingDataForMultDevices excelFour = new SavingDataForMultDevices();
                excelFour.SevingData(MultFour, tempPath);
            }


            // savingTH was started by whichever caller showed the screen; if it has already
            // finished, Abort and Join return at once.
            if (savingTH != null)
            {
                savingTH.Abort();
                savingTH.Join(TimeSpan.FromSeconds(10));
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                if (sls != null)
                {
                    sls.Close();
                }
                logOutputController.WriteMessage("Data Saving Finished.");
            }));
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                ctrlModel.IsEnabled = onOffCheckBox.IsChecked == true;
                chipType.IsEnabled = true;
            }));
        }
        /// <summary>
        /// when start button is end up
        /// </summary>
        void OnCountdownFinishStopTest()
        {
            // Runs on the UI thread from UpdateCnt after the last step. It stops both timers,
            // restores the settings controls, writes a zero duty to every port, records each
            // port's chip text and starts the final save.
            OnTimer.Stop();
            OffTimer.Stop();
            onOffCheckBox.IsEnabled = true;
            portSelect.IsEnabled = true;
            buttomStart.IsEnabled = true;
            startDuty.IsEnabled = true;
            startTime.IsEnabled = true;
            stopDuty.IsEnabled = true;
            stopTime.IsEnabled = true;
            totalCount.IsEnabled = true;
            volTextDis.IsEnabled = true;
            VoltageDisableTextBolck.IsEnabled = true;
            volTexEn.IsEnabled = true;
            VoltageEnableTextBolck.IsEnabled = true;
            if (onOffCheckBox.IsChecked == true)
            {
                volTextDis.IsEnabled = true;
                volTexEn.IsEnabled = true;

                // In step mode the min, max and increment boxes are re-enabled; in constant mode
                // the single voltage box is.
                if (volTextDis.IsChecked == true)
                {
                    testVoltageMin.IsEnabled = true;
                    testVoltageMax.IsEnabled = true;
                    incrementVoltageTextbox.IsEnabled = true;
                    textVoltageText.IsEnabled = false;
                }
                else
                {
                    testVoltageMin.IsEnabled = false;
                    testVoltageMax.IsEnabled = false;
                    incrementVoltageTextbox.IsEnabled = false;
                    textVoltageText.IsEnabled = true;
                }
            }
            buttonStop.IsEnabled = false;
            // The zero duty goes through EfuseCalculate, so a full register push through
            // ExecuteMultDebugOpt runs here on the UI thread, including runningCheck's wait.
            EfuseCalculate(0, chipID);
            ctrlModel.IsEnabled = true;
            portOneChipType.IsEnabled = true;
            portTwoChipType.IsEnabled = true;
            portThreeChipType.IsEnabled = true;
            portFourChipType.IsEnabled = true;
            if (onOffCheckBox.IsChecked == true)
            {
                volTextDis.IsEnabled = true;
                volTexEn.IsEnabled = true;
            }
            else
            {
                volTexEn.IsEnabled = false;
                volTextDis.IsEnabled = false;
            }

            /*recorde the chip symbol for saving function*/
            chipOneString = portOneChipType.SelectionBoxItem.ToString();
            chipTwoString = portTwoChipType.SelectionBoxItem.ToString();
            chipThreeString = portThreeChipType.SelectionBoxItem.ToString();
            chipFourString = portFourChipType.SelectionBoxItem.ToString();
            /*saving excel*/
            if ((bool)volTextDis.IsChecked && (bool)onOffCheckBox.IsChecked)
            {
                Thread th = new Thread(new ParameterizedThreadStart(OnDisableModelSavingData));
                th.Start("Test Finished");
            }
            else
            {
                if (isShowSavingScreen)
                {
                    savingTH = new Thread(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            try
                            {
                                if (sls != null)
                                {
                                    if (sls.IsActive)
                                    {
                                        sls.Close();
                                        sls = null;
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                            sls = new SavingLoadScreen();
                            sls.Owner = System.Windows.Application.Current.MainWindow;
                            sls.Show();
                        }));
                    });
                    savingTH.SetApartmentState(ApartmentState.STA);
                    savingTH.Start();
                    savingTH.Join(TimeSpan.FromSeconds(10));
                }
                OnNormalAndClickStopShutdownExam("Test Finished");
            }
        }
        /// <summary>
        /// duration count control
        /// </summary>
        void UpdateCnt()
        {
            // Invoked on the UI thread after every step. The test finishes when the one-based step
            // counter reaches totalLoopSteps, e.g. at step 300 of 300, or when m_bFinishedTest is
            // already set.
            if (currentLoopSteps == totalLoopSteps || m_bFinishedTest == true)
            {
                OnTimer.Stop();
                OffTimer.Stop();
                buttomStart.IsEnabled = true;
                OnCountdownFinishStopTest();
                // Clearing IsMultDebugRunning returns the lamps to steady colours and lets
                // EnumDevice accept newly plugged devices again.
                IsMultDebugRunning = false;
            }
        }
        /// <summary>
        /// 计算端口的次数
        /// </summary>
        void CountDevicesExemTimes()
        {
            // Rebuilt every step from the selected ports, in port order.
            multDevicesInfoList = new List<MultDevicesStatusStorage>();
            /*更新状态*/
            if (IsPortOne == true)
            {
                // Counts the step for this port. Status 0 adds one to its pass box and anything
                // else adds one to its fail box; the status is then reset to 0 for the next step.
                MultOne.UpdateFaultCounter(StatusOneCopy, chipID);
                if (StatusOneCopy == 0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        // The counter is kept in the box text and parsed on each update; Start
                        // resets every box to "0".
                        passCut1.Text = ((int.Parse(passCut1.Text) + 1)).ToString();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        failCut1.Text = ((int.Parse(failCut1.Text) + 1)).ToString();
                    }));
                }
                multDevicesInfoList.Add(MultOne);
                StatusOneCopy = 0x00;
            }
            if (IsPortTwo == true)
            {
                MultTwo.UpdateFaultCounter(StatusTwoCopy, chipID);
                if (StatusTwoCopy == 0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        passCut2.Text = (int.Parse(passCut2.Text) + 1).ToString();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        failCut2.Text = (int.Parse(failCut2.Text) + 1).ToString();
                    }));
                }
                multDevicesInfoList.Add(MultTwo);
                StatusTwoCopy = 0x00;
            }
            if (IsPortThree == true)
            {
                MultThree.UpdateFaultCounter(StatusThreeCopy, chipID);
                if (StatusThreeCopy == 0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        passCut3.Text = (int.Parse(passCut3.Text) + 1).ToString();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        failCut3.Text = (int.Parse(failCut3.Text) + 1).ToString();
                    }));
                }
                multDevicesInfoList.Add(MultThree);
                StatusThreeCopy = 0x00;
            }
            if (IsPortFour == true)
            {
                MultFour.UpdateFaultCounter(StatusFourCopy, chipID);
                if (StatusFourCopy == 0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        passCut4.Text = (int.Parse(passCut4.Text) + 1).ToString();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        failCut4.Text = (int.Parse(failCut4.Text) + 1).ToString();
                    }));
                }
                multDevicesInfoList.Add(MultFour);
                StatusFourCopy = 0x00;
            }
        }
        /// <summary>
        /// 改变电源输出电压
        /// </summary>
        /// <param name="obj"></param>
        void ChangeVoltage(object voltage)
        {
            // Runs on its own thread; with no controller, meaning no supply is connected, the call
            // does nothing.
            if (usbController != null)
                usbController.OnAllChannelVoltageChange(voltage.ToString());
        }

        /// <summary>
        /// main thread control on off test
        /// </summary>
        public void DispatcherThread()
        {
            // Test engine running on timeThread for the lifetime of the window. While
            // totalLoopSteps is zero it idles in 200 ms sleeps. Otherwise it runs that many ON/OFF
            // steps, computes a status for each port after every step, and sets m_bFinishedTest
            // when all steps complete. The finished or canceled flag then makes every later pass
            // break at step 0, so the thread idles until Start clears both flags.
            int wTemp = 0;
            byte test_duptyOA_state = 0;
            byte test_duptyOB_state = 0;
            while (true)
            {
                wTemp = 0;
                int i;
                test_duptyOA_state = 0;
                test_duptyOB_state = 0;
                // Snapshot of the step total; a new value from Start takes effect only on the next
                // pass of the outer loop.
                wTemp = totalLoopSteps;
                if (wTemp == 0)
                {
                    System.Threading.Thread.Sleep(200);
                    continue;
                }
                for (i = 0; i < wTemp; i++)
                {
                    // A stop or finish breaks out before any state for the step is reset.
                    if (m_bFinishedTest || m_bCanceled)
                    {
                        break;
                    }
                    /*测试次数叠加*/
                    m_Mult_One_Per = 0;
                    m_Mult_Two_Per = 0;
                    m_Mult_Three_Per = 0;
                    m_Mult_Four_Per = 0;
                    m_Mult_One_Las = 0;
                    m_Mult_Two_Las = 0;
                    m_Mult_Three_Las = 0;
                    m_Mult_Four_Las = 0;
                    // Each step begins with latched faults cleared and motion assumed, so the step
                    // is judged only on its own readings.
                    isOneRunning = true;
                    isTwoRunning = true;
                    isThreeRunning = true;
                    isFourRunning = true;
                    firstStatusShot = true;
                    isOneStop = false;
                    isTwoStop = false;
                    isThreeStop = false;
                    isFourStop = false;
                    // One-based step number; UpdateCnt compares it with totalLoopSteps.
                    currentLoopSteps = (i + 1);
                    // Invoke, not BeginInvoke, waits for the UI log write, so i still holds this
                    // step's value when the message is built.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        logOutputController.WriteMessage($"Preparing {(i + 1).ToString()} ON Test.");
                    }));
                    while (true)
                    {
                        System.Threading.Thread.Sleep(1);
                        /*8215/8132 先启动OFF单元，然后启动ON*/
                        if (test_duptyOA_state == 0)
                        {
                            // ON phase: the OA and OB state bytes make sure each timer is started
                            // only on the first pass of its loop.
                            test_duptyOA_state = 1;
                            OnTimer.Start();
                            test_duptyOB_state = 0;
                            if (isVccMod)
                            {
                                // In VCC mode the thread waits 50 ms after starting the ON timer
                                // before it begins sampling.
                                System.Threading.Thread.Sleep(50);
                            }
                        }
                        /*超占空比*/
                        if (m_bStartFlag == false)
                        {
                            // Reached once TimerOnTick has cleared m_bStartFlag after intStartTime
                            // seconds; the ON timer is stopped so it does not tick again.
                            OnTimer.Stop();
                            break;
                        }
                        vertifyRunningStatus();
                        if (m_bFinishedTest || m_bCanceled)
                        {
                            break;
                        }
                    }
                    if (m_bFinishedTest || m_bCanceled)
                    {
                        break;
                    }
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        logOutputController.WriteMessage($"Preparing {(i + 1).ToString()} OFF Test.");
                    }));
                    while (true)
                    {
                        System.Threading.Thread.Sleep(1);

                        // First OFF-phase sample: a port whose speed is already exactly zero when
                        // the OFF phase begins is marked as not having run.
                        if (firstStatusShot)
                        {
                            if (m_Mult_One_Speed == 0)
                            {
                                isOneRunning = false;
                            }
                            if (m_Mult_Two_Speed == 0)
                            {
                                isTwoRunning = false;
                            }
                            if (m_Mult_Three_Speed == 0)
                            {
                                isThreeRunning = false;
                            }
                            if (m_Mult_Four_Speed == 0)
                            {
                                isFourRunning = false;
                            }
                            firstStatusShot = false;
                        }

                        // Starts OffTimer once and then spins for about five seconds before any
                        // OFF checks, ending early on stop, on finish or in SWGDM mode. Outside
                        // SWGDM, StopTime enforces at least 6 s, so the OFF tick is still pending
                        // when this wait ends.
                        if (test_duptyOB_state == 0)
                        {
                            test_duptyOB_state = 1;
                            OffTimer.Start();
                            test_duptyOA_state = 0;

                            DateTime startTimeF5 = DateTime.Now;
                            while ((DateTime.Now - startTimeF5).Seconds < 5)
                            {
                                if (m_bFinishedTest || m_bCanceled)
                                {
                                    break;
                                }

                                if (isSWGDM)
                                {
                                    break;
                                }
                            }
                        }
                        // TimerOffTick clears m_bStopFlag after intStopTime seconds, which ends
                        // the OFF phase.
                        if (m_bStopFlag == false)
                        {
                            OffTimer.Stop();
                            break;
                        }
                        if (stopDuption != 0)
                        {
                            vertifyLowDutyStatus();
                        }
                        if (m_bFinishedTest || m_bCanceled)
                        {
                            break;
                        }
                    }
                    /*One*/
                    firstStatusShot = true;
                    // End of step: sample whether each port has stopped; VCC mode then treats
                    // every port as stopped.
                    vertifyStoppingStatus();
                    if (isVccMod)
                    {
                        isOneStop = true;
                        isTwoStop = true;
                        isThreeStop = true;
                        isFourStop = true;
                    }
                    // Status rule for port 1; the other three ports repeat it. An unregistered
                    // port gives 0xff. A port not running gives 0xff, or the ON fault if one was
                    // latched. A running, stopped port gives the ON fault in VCC mode, otherwise
                    // the larger of the ON and OFF faults. A running port that has not stopped
                    // gives the larger fault, or 0. For example, running, stopped, not VCC, Per
                    // 0x04 and Las 0x10 gives 0x10.
                    if (isOneRegister)
                    {
                        if (!isOneRunning)
                        {
                            StatusOneCopy = 0xff;
                            if (m_Mult_One_Per != 0)
                            {
                                StatusOneCopy = m_Mult_One_Per;
                            }
                        }
                        else
                        {
                            if (isOneStop)
                            {
                                if (isVccMod)
                                {
                                    StatusOneCopy = m_Mult_One_Per;
                                }
                                else
                                {
                                    if (m_Mult_One_Per > m_Mult_One_Las)
                                    {
                                        StatusOneCopy = m_Mult_One_Per;
                                    }
                                    else
                                    {

                                        StatusOneCopy = m_Mult_One_Las;
                                    }
                                }
                            }
                            else
                            {
                                StatusOneCopy = 0x00;
                                if (m_Mult_One_Per != 0 || m_Mult_One_Las != 0)
                                {
                                    if (m_Mult_One_Per > m_Mult_One_Las)
                                    {
                                        StatusOneCopy = m_Mult_One_Per;
                                    }
                                    else
                                    {

                                        StatusOneCopy = m_Mult_One_Las;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        StatusOneCopy = 0xff;
                    }
                    /*Two*/
                    if (isTwoRegister)
                    {
                        // Same rule as port 1, applied to port 2's fields.
                        if (!isTwoRunning)
                        {
                            StatusTwoCopy = 0xff;
                            if (m_Mult_Two_Per != 0)
                            {
                                StatusTwoCopy = m_Mult_Two_Per;
                            }
                        }
                        else
                        {
                            if (isTwoStop)
                            {
                                if (isVccMod)
                                {
                                    StatusTwoCopy = m_Mult_Two_Per;
                                }
                                else
                                {
                                    if (m_Mult_Two_Per > m_Mult_Two_Las)
                                    {
                                        StatusTwoCopy = m_Mult_Two_Per;
                                    }
                                    else
                                    {

                                        StatusTwoCopy = m_Mult_Two_Las;
                                    }
                                }
                            }
                            else
                            {
                                StatusTwoCopy = 0x00;
                                if (m_Mult_Two_Per != 0 || m_Mult_Two_Las != 0)
                                {
                                    if (m_Mult_Two_Per > m_Mult_Two_Las)
                                    {
                                        StatusTwoCopy = m_Mult_Two_Per;
                                    }
                                    else
                                    {

                                        StatusTwoCopy = m_Mult_Two_Las;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        StatusTwoCopy = 0xff;
                    }
                    /*Three*/
                    if (isThreeRegister)
                    {
                        // Same rule as port 1, applied to port 3's fields.
                        if (!isThreeRunning)
                        {
                            StatusThreeCopy = 0xff;
                            if (m_Mult_Three_Per != 0)
                            {
                                StatusThreeCopy = m_Mult_Three_Per;
                            }
                        }
                        else
                        {
                            if (isThreeStop)
                            {
                                if (isVccMod)
                                {
                                    StatusThreeCopy = m_Mult_Three_Per;
                                }
                                else
                                {
                                    if (m_Mult_Three_Per > m_Mult_Three_Las)
                                    {
                                        StatusThreeCopy = m_Mult_Three_Per;
                                    }
                                    else
                                    {

                                        StatusThreeCopy = m_Mult_Three_Las;
                                    }
                                }
                            }
                            else
                            {
                                StatusThreeCopy = 0x00;
                                if (m_Mult_Three_Per != 0 || m_Mult_Three_Las != 0)
                                {
                                    if (m_Mult_Three_Per > m_Mult_Three_Las)
                                    {
                                        StatusThreeCopy = m_Mult_Three_Per;
                                    }
                                    else
                                    {

                                        StatusThreeCopy = m_Mult_Three_Las;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        StatusThreeCopy = 0xff;
                    }
                    /*Four*/
                    if (isFourRegister)
                    {
                        // Same rule as port 1, applied to port 4's fields.
                        if (!isFourRunning)
                        {
                            StatusFourCopy = 0xff;
                            if (m_Mult_Four_Per != 0)
                            {
                                StatusFourCopy = m_Mult_Four_Per;
                            }
                        }
                        else
                        {
                            if (isFourStop)
                            {
                                if (isVccMod)
                                {
                                    StatusFourCopy = m_Mult_Four_Per;
                                }
                                else
                                {
                                    if (m_Mult_Four_Per > m_Mult_Four_Las)
                                    {
                                        StatusFourCopy = m_Mult_Four_Per;
                                    }
                                    else
                                    {

                                        StatusFourCopy = m_Mult_Four_Las;
                                    }
                                }
                            }
                            else
                            {
                                StatusFourCopy = 0x00;
                                if (m_Mult_Four_Per != 0 || m_Mult_Four_Las != 0)
                                {
                                    if (m_Mult_Four_Per > m_Mult_Four_Las)
                                    {
                                        StatusFourCopy = m_Mult_Four_Per;
                                    }
                                    else
                                    {

                                        StatusFourCopy = m_Mult_Four_Las;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        StatusFourCopy = 0xff;
                    }
                    // A stop during the OFF phase skips counting for the interrupted step.
                    if (m_bFinishedTest || m_bCanceled)
                    {
                        break;
                    }
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        logOutputController.WriteMessage($"Error Code: P1:{StatusOneCopy.ToString()}\tP2:{StatusTwoCopy.ToString()}\tP3:{StatusThreeCopy.ToString()}\tP4:{StatusFourCopy.ToString()}");
                    }));
                    // Updates the pass and fail counts and resets the StatusCopy values to 0.
                    CountDevicesExemTimes();

                    // Every 500 steps (500, 1000, …) a snapshot of each selected port is written
                    // to statusLogName.
                    if ((i + 1) % 500 == 0)
                    {
                        string formatPassFlag = string.Empty;
                        if (IsPortOne)
                        {
                            formatPassFlag += $"{MultOne.ConvertToString()}\n";
                        }
                        if (IsPortTwo)
                        {
                            formatPassFlag += $"{MultTwo.ConvertToString()}\n";
                        }
                        if (IsPortThree)
                        {
                            formatPassFlag += $"{MultThree.ConvertToString()}\n";
                        }
                        if (IsPortFour)
                        {
                            formatPassFlag += $"{MultFour.ConvertToString()}\n";
                        }
                        // Step-voltage runs append each snapshot. Other runs rewrite the file with
                        // the CSV header and only the latest snapshot.
                        if (this.isDisableModel)
                        {
                            using (StreamWriter Sw = new StreamWriter(this.statusLogName, true))
                            {
                                Sw.Write($"Time:\t{System.DateTime.Now.ToString()}\n{formatPassFlag}\n{"".PadLeft(120, '-')}\n");
                                Sw.Close();
                            }
                        }
                        else
                        {
                            using (StreamWriter Sw = new StreamWriter(this.statusLogName,false))
                            {
                                Sw.Write($"{AddHeaderInfoToCSVFile()}\nTime:\t{System.DateTime.Now.ToString()}\n{formatPassFlag}\n{"".PadLeft(120, '-')}\n");
                                Sw.Close();
                            }
                        }
                        formatPassFlag = null;
                    }
                    /*For Saving Two*/
                    if (this.isDisableModel)
                    {
                        //如果是跳变模式,保存前一个的参数
                        if (((i + 1) % this.baseSteps == 0) && ((i + 1) / this.baseSteps < this.batch - 1))
                        {
                            // Voltage stepping example with baseSteps 100 and batch 3 (min 5, max
                            // 12, step 3). After step 100, 100/100 = 1 is below batch − 1 = 2, so
                            // that block is saved and the supply rises to 8 V. After step 200, 2
                            // equals batch − 1, so the block is saved and the supply is set to the
                            // maximum, 12 V rather than 11 V. Step 300 matches neither branch; the
                            // finish path saves the last block.
                            Thread Savingth = new Thread(new ParameterizedThreadStart(OnDisableModelSavingData));
                            Savingth.Start("CurrentVoltageFinished");
                            Thread ptThread = new Thread(new ParameterizedThreadStart(ChangeVoltage));
                            this.currentVoltage += this.incrementVoltage;
                            ptThread.Start(this.currentVoltage);
                            // Join waits for the supply change before the next step starts; the
                            // save thread is not joined.
                            ptThread.Join();
                        }
                        if (((i + 1) % this.baseSteps == 0) && ((i + 1) / this.baseSteps == this.batch - 1))
                        {
                            Thread Savingth = new Thread(new ParameterizedThreadStart(OnDisableModelSavingData));
                            Savingth.Start("CurrentVoltageFinished");
                            Thread ptThread = new Thread(new ParameterizedThreadStart(ChangeVoltage));
                            this.currentVoltage = _testVlotageMax;
                            ptThread.Start(this.currentVoltage);
                            ptThread.Join();
                        }
                    }
                    // Clears every reading so the next step starts with no latched faults and
                    // motion assumed.
                    m_Mult_One_Status = 0x00;
                    m_Mult_Two_Status = 0x00;
                    m_Mult_Three_Status = 0x00;
                    m_Mult_Four_Status = 0x00;

                    m_Mult_One_Per = 0x00;
                    m_Mult_Two_Per = 0x00;
                    m_Mult_Three_Per = 0x00;
                    m_Mult_Four_Per = 0x00;

                    m_Mult_One_Las = 0x00;
                    m_Mult_Two_Las = 0x00;
                    m_Mult_Three_Las = 0x00;
                    m_Mult_Four_Las = 0x00;

                    isOneRunning = true;
                    isTwoRunning = true;
                    isThreeRunning = true;
                    isFourRunning = true;

                    isOneStop = false;
                    isTwoStop = false;
                    isThreeStop = false;
                    isFourStop = false;
                    // UpdateCnt runs synchronously on the UI thread and may finish the test there
                    // before this thread sleeps 100 ms.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(UpdateCnt));
                    System.Threading.Thread.Sleep(100);
                }
                // i equals wTemp only when the loop ran out without a break, meaning every step
                // completed.
                if (wTemp == i)
                {
                    m_bFinishedTest = true;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        logOutputController.WriteMessage($"Testing Finished. Total Count: {wTemp.ToString()}\t Finished Count: {i.ToString()}");
                        skipVoltageDelay.IsEnabled = true;
                        keepingVoltage.IsEnabled = true;
                        jumpingVoltage.IsEnabled = true;
                        brust_test_checkBox.IsEnabled = true;
                    }));
                }

                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// window run time load.
        /// 习惯用已经创建过的对象操作
        /// </summary>
        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            /*汇总状态表路径*/
            string fileMRecordPath = $"{AppDomain.CurrentDomain.BaseDirectory}MultTestFolder";
            // Results folder under the application base directory, shown in
            // onOffNewPageSavingPath; a marker file is created in it when missing.
            savingPath = new StringBuilder();
            savingPath.Capacity = 125;
            savingPath.Append(fileMRecordPath);
            onOffNewPageSavingPath.Text = savingPath.ToString();

            //获取文件路径 
            if (System.IO.Directory.Exists(fileMRecordPath) == false)
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(fileMRecordPath);
                dirInfo.Create();
                FileStream fs = System.IO.File.Create(fileMRecordPath + "\\Folder To Saving MultDevicesTest Serial Data, Please Do Not Delete It!");
                fs.Close();
            }
            if (!System.IO.File.Exists(fileMRecordPath + "\\Folder To Saving MultDevicesTest Serial Data, Please Do Not Delete It!"))
            {
                FileStream fs = System.IO.File.Create(fileMRecordPath + "\\Folder To Saving MultDevicesTest Serial Data, Please Do Not Delete It!");
                fs.Close();
            }
            fileMRecordPath = AppDomain.CurrentDomain.BaseDirectory + "\\Log";
            if (System.IO.Directory.Exists(fileMRecordPath) == false)
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(fileMRecordPath);
                dirInfo.Create();
                FileStream fs = System.IO.File.Create(fileMRecordPath + "\\Folder To Saving MultDevicesTest Serial Log, Please Do Not Delete It!");
                fs.Close();
            }
            // ErrInfo.log is rotated at 10 MiB (10 × 1024 × 1024 = 10,485,760 bytes): it is copied
            // to a timestamped .bak and deleted, so later appends start a new file.
            System.IO.FileInfo fileInfo = new FileInfo($"{fileMRecordPath}\\ErrInfo.log");
            if (fileInfo.Exists)
            {
                if (fileInfo.Length >= 10 * 1024 * 1024)
                {
                    string currentDate = string.Format("{0:yyyy_MM_dd_HH_mm_ss}", System.DateTime.Now);

                    fileInfo.CopyTo($"{fileMRecordPath}\\{currentDate}_ErrInfo.log.bak");
                    fileInfo.Delete();
                }
            }
            fileMRecordPath = $"{AppDomain.CurrentDomain.BaseDirectory}\\UserConfigFile\\OnOffTester.pfd";
            // A nonzero result means the config failed to load; the settings boxes then stay as
            // they were.
            int result = commonConfigSetting.LoadConfig(fileMRecordPath);
            if(result!=0)
            {
                logOutputController.WriteMessage("Loading File Failed.");
            }
            else
            {
                VoltageAutoShutdown.IsChecked = commonConfigSetting.VoltageShutdown;
                // Empty stored values fall back to defaults: start duty 90, start time 5, stop
                // duty 0, stop time 10 and count 100.
                startDuty.Text = (commonConfigSetting.StartDutyBox == "" ? "90" : commonConfigSetting.StartDutyBox);
                startTime.Text = (commonConfigSetting.StartTime == "" ? "5" : commonConfigSetting.StartTime);
                stopDuty.Text = (commonConfigSetting.StopDutyBox == "" ? "0" : commonConfigSetting.StopDutyBox);
                stopTime.Text = (commonConfigSetting.StopTime == "" ? "10" : commonConfigSetting.StopTime);
                totalCount.Text = (commonConfigSetting.TotalCout == "" ? "100" : commonConfigSetting.TotalCout);
                HideWin.IsChecked = commonConfigSetting.IsShowWindow;
                // A checked HideWin keeps the saving screen hidden.
                isShowSavingScreen = !HideWin.IsChecked;
                isSWGDM = commonConfigSetting.SWGDM;
            }
            // The login dialog is posted back to the application dispatcher from a helper thread,
            // so ShowDialog runs on the UI thread after WindowLoaded returns.
            LoginThread = new Thread(new ThreadStart(()=>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        LoginWindow loginWindow=new LoginWindow(commonConfigSetting);
                        loginWindow.Owner = System.Windows.Application.Current.MainWindow;
                        loginWindow.ShowDialog();
                    }));
                }));
            LoginThread.SetApartmentState(ApartmentState.STA);
            LoginThread.Start();
            fileMRecordPath = AppDomain.CurrentDomain.BaseDirectory + "\\Log";
            chipTypeString = string.Empty;
            // One callback delegate held in a field and handed to every
            // DLL_GPL32DownloaderInitialize call in OverrideDevicesConfig.
            pfnStatusCallback = new DllDebuggerAPI.PFN_GPL32DownloaderCallback(DllDebuggerAPI._DeviceStatusCallback);
            /*Brust Test hide first*/
            brustTestEnable.Visibility = Visibility.Collapsed;
            // The burst-test controls start hidden and the box unchecked.
            jumpVoltageStackPanel.Visibility = Visibility.Collapsed;
            jumpDelayStackPanel.Visibility = Visibility.Collapsed;
            keepingTimeStackPanel.Visibility = Visibility.Collapsed;
            brust_test_checkBox.IsChecked = false;
        }
        /// <summary>
        /// 关于菜单按钮
        /// </summary>
        void MenuAboutClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("www.vendor.example");
        }
        /// <summary>
        /// 启用输出电压相关控件
        /// </summary>
        void EnableConstantVoltageLogic()
        {
            // Constant-voltage mode: only the single voltage box is editable, and the step-voltage
            // flag is cleared.
            textVoltageText.IsEnabled = true;
            testVoltageMin.IsEnabled = false;
            testVoltageMax.IsEnabled = false;
            incrementVoltageTextbox.IsEnabled = false;
            isDisableModel = false;
        }
        /// <summary>
        /// 禁用输出电压相关控件
        /// </summary>
        void DisableConstantVoltageLogic()
        {
            // Step-voltage mode: the min, max and increment boxes are editable and the single
            // voltage box is locked. Start still needs all three values nonzero to run a stepped
            // test.
            textVoltageText.IsEnabled = false;
            testVoltageMin.IsEnabled = true;
            testVoltageMax.IsEnabled = true;
            incrementVoltageTextbox.IsEnabled = true;
            isDisableModel = true;
        }
        /// <summary>
        /// 电压源关闭，则文本块复位
        /// </summary>
        void ClearVoltageText()
        {
            // Empties every voltage box and unchecks and disables ctrlModel, so VCC mode is off
            // after the supply switch is turned off.
            textVoltageText.Text = "";
            testVoltageMin.Text = "";
            testVoltageMax.Text = "";
            incrementVoltageTextbox.Text = "";
            ctrlModel.IsChecked = false;
            ctrlModel.IsEnabled = false;
        }
        /// <summary>
        /// 打开设备失败，要重置开关
        /// </summary>
        void UncheckOnOffButton()
        {
            // Runs on its own thread: it waits 300 ms and then posts the uncheck, so the uncheck
            // happens after the Checked handler that started this thread has returned.
            System.Threading.Thread.Sleep(300);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                onOffCheckBox.IsChecked = false;
                ctrlModel.IsEnabled = false;
            }));
        }
        #region radioButton and ControlButton logic
        void PowerSwitchChecked(object sender, RoutedEventArgs e)
        {
            // Enables the voltage controls and tries to open the supply on the selected serial
            // port. On failure the controller is dropped, the switch is unchecked shortly after
            // and the port box stays usable; on success the port box is locked.
            VoltageEnableTextBolck.IsEnabled = true;
            VoltageDisableTextBolck.IsEnabled = true;
            volTextDis.IsEnabled = true;
            volTexEn.IsEnabled = true;
            textVoltageText.IsEnabled = false;
            testVoltageMin.IsEnabled = true;
            testVoltageMax.IsEnabled = true;
            incrementVoltageTextbox.IsEnabled = true;
            ctrlModel.IsEnabled = true;
            /*初始化电压管理类*/
            usbController = new USBController();

            bool isOpen = false;
            try
            {
                // With no port chosen it warns and undoes the check; usbController stays allocated
                // but unopened.
                if (portSelect.SelectionBoxItem.ToString() == "None" || portSelect.SelectionBoxItem.ToString() == "")
                {
                    System.Windows.MessageBox.Show("Plase select the controller port!", "Warnning", MessageBoxButton.OK, MessageBoxImage.Warning,
                        MessageBoxResult.OK);

                    Thread uncheckThread = new Thread(new ThreadStart(UncheckOnOffButton));
                    uncheckThread.Start();
                    return;
                }

                if (portSelect.SelectionBoxItem.ToString() != "None" && portSelect.SelectionBoxItem.ToString() != "")
                {
                    usbController.DirectOpenPort = portSelect.SelectionBoxItem.ToString();
                }
                isOpen = usbController.OnInitUSBConnect();
                usbController.AutoShutdown = false;
                // With a debugger attached, the open counts as successful even if it failed.
                if (Debugger.IsAttached)
                {
                    isOpen = true;
                }
            }
            catch (Exception exp)
            {
                // Exceptions from opening are appended to ErrorList.log; isOpen stays false, so
                // the failure path below runs.
                using (StreamWriter sw = new StreamWriter($"{filePath}\\ErrorList.log", true))
                {
                    sw.Write($"Time:\t{System.DateTime.Now.ToString()}\n{exp.ToString()}\n");
                }
            }
            if (!isOpen)
            {
                usbController = null;
                System.Windows.MessageBox.Show("Open Failed! Please Retry.", "Warnning", MessageBoxButton.OK, MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                logOutputController.WriteMessage("Port opening failed, please check whether it is occupied by other programs, or there is an abnormal serial port connection!");
                Thread uncheckThread = new Thread(new ThreadStart(UncheckOnOffButton));
                uncheckThread.Start();
                portSelect.IsEnabled = true;
            }
            else
                portSelect.IsEnabled = false;
        }
        void PowerSwitchUnChecked(object sender, RoutedEventArgs e)
        {
            // Puts the voltage controls back into step mode and closes the supply connection.
            // AutoShutdown is set from VoltageAutoShutdown just before OnCloseUSBConnect is
            // called.
            VoltageEnableTextBolck.IsEnabled = false;
            VoltageDisableTextBolck.IsEnabled = false;
            volTextDis.IsEnabled = false;
            volTexEn.IsEnabled = false;
            volTextDis.IsChecked = true;
            volTexEn.IsChecked = false;
            ctrlModel.IsEnabled = false;
            portSelect.IsEnabled = true;
            textVoltageText.IsEnabled = false;
            testVoltageMin.IsEnabled = false;
            testVoltageMax.IsEnabled = false;
            incrementVoltageTextbox.IsEnabled = false;
            ClearVoltageText();

            /*判断电压断开操作*/
            if (usbController != null)
            {
                if (usbController.IsPortOpen())
                {
                    usbController.AutoShutdown = (bool)VoltageAutoShutdown.IsChecked;
                    usbController.OnCloseUSBConnect();
                    usbController = null;
                }
            }
        }
        /// <summary>
        /// These radio handlers and the label click handlers below keep the two voltage-mode
        /// buttons mutually exclusive and enable the matching input boxes.
        /// </summary>
        void RadioButtonDis(object sender, RoutedEventArgs e)
        {
            volTextDis.IsChecked = true;
            volTexEn.IsChecked = false;
            DisableConstantVoltageLogic();
        }
        void RadioButtonEn(object sender, RoutedEventArgs e)
        {
            volTextDis.IsChecked = false;
            volTexEn.IsChecked = true;
            EnableConstantVoltageLogic();
        }
        void VoltageDisable(object sender, MouseButtonEventArgs e)
        {
            volTextDis.IsChecked = true;
            volTexEn.IsChecked = false;
            DisableConstantVoltageLogic();
        }
        void VoltageEnable(object sender, MouseButtonEventArgs e)
        {
            volTextDis.IsChecked = false;
            volTexEn.IsChecked = true;
            EnableConstantVoltageLogic();
        }
        #endregion

        #region save status setting funcation
        /// <summary>
        /// 保存信息
        /// </summary>
        void SavingStatusForConfig()
        {
            // Null means the constructor returned early after RunasUser, so there is nothing to
            // save.
            if (commonConfigSetting == null)
            {
                return;
            }
            // Values are copied as the boxes currently show them.
            commonConfigSetting.StartDutyBox = startDuty.Text;
            commonConfigSetting.StartTime = startTime.Text;
            commonConfigSetting.StopDutyBox = stopDuty.Text;
            commonConfigSetting.StopTime = stopTime.Text;
            commonConfigSetting.TotalCout = totalCount.Text;
            commonConfigSetting.VoltageShutdown = (bool)VoltageAutoShutdown.IsChecked;
            commonConfigSetting.IsShowWindow = HideWin.IsChecked;
            string currentPath = AppDomain.CurrentDomain.BaseDirectory;
            // The same path that WindowLoaded loads from.
            commonConfigSetting.SaveConfig(currentPath + "\\UserConfigFile\\OnOffTester.pfd");
        }
        #endregion


        #region test values Logic
        void TestVoltageLostFocus(object sender, RoutedEventArgs e)
        {
            // Supply readback is paused while the box is checked. A value outside 0 to 30 resets
            // to 9 and returns without sending anything. A valid value becomes constantVoltage and
            // is sent, and sent again below when the port is open. Unparsable text shows 9 and
            // re-sends the previous constantVoltage when the port is open.
            usbController.isAllowToReadVolute = false;
            int result = 0;
            if (int.TryParse(textVoltageText.Text, out result))
            {
                if (result > 30 || result < 0)
                {
                    result = 9;
                    textVoltageText.Text = $"{result}";
                    usbController.isAllowToReadVolute = true;
                    return;
                }
                textVoltageText.Text = $"{result}";
                /*更新电压源状态*/
                constantVoltage = result;
                // With no controller the value is kept for Start but not sent.
                if (usbController == null)
                {
                    return;
                }
                usbController.OnAllChannelVoltageChange($"{constantVoltage}");
            }
            else
            {
                textVoltageText.Text = $"9";
            }
            /*更新电压源状态*/
            if (usbController.IsPortOpen())
            {
                usbController.OnAllChannelVoltageChange($"{constantVoltage}");
            }
            usbController.isAllowToReadVolute = true;
        }

        void TestVoltageMinLostFocus(object sender, RoutedEventArgs e)
        {
            // Accepts 0 to 30: a parsed value outside that range becomes 1, and unparsable text
            // becomes 5.
            int result = 0;
            if (int.TryParse(testVoltageMin.Text, out result))
            {
                if (result > 30 || result < 0)
                {
                    result = 1;
                }
                testVoltageMin.Text = $"{result}";
                _testVlotageMin = result;
            }
            else
            {
                testVoltageMin.Text = $"5";
                _testVlotageMin = 5;
            }
        }

        void TestVoltageMaxLostFocus(object sender, RoutedEventArgs e)
        {
            // The maximum is forced above the minimum and then range-checked. With min 5, entering
            // 3 gives 6 and entering 40 also gives 6; if the minimum was never set (-1), entering
            // 40 gives 1. Unparsable text becomes 9.
            int result = 0;
            if (int.TryParse(testVoltageMax.Text, out result))
            {
                if (result < _testVlotageMin)
                {
                    result = _testVlotageMin + 1;
                }
                if (result > 30 || result < 0)
                {
                    if (_testVlotageMin != -1)
                    {
                        result = _testVlotageMin + 1;
                    }
                    else
                    {
                        result = 1;
                    }
                }
                testVoltageMax.Text = $"{result}";
                _testVlotageMax = result;
            }
            else
            {
                testVoltageMax.Text = $"9";
                _testVlotageMax = 9;
            }

        }

        void TestIncrementVoltageLostFocus(object sender, RoutedEventArgs e)
        {
            // The increment must be at least 1; smaller or unparsable input becomes 1.
            int result = 0;
            if (int.TryParse(incrementVoltageTextbox.Text, out result))
            {
                if (result < 1)
                {
                    incrementVoltageTextbox.Text = "1";
                    incrementVoltage = 1;
                }
                else
                {
                    incrementVoltageTextbox.Text = $"{result}";
                    incrementVoltage = result;
                }
            }
            else
            {
                incrementVoltageTextbox.Text = "1";
                incrementVoltage = 1;
            }
        }
        #endregion
        #region control model setting

        void CtrlModelOfI2C(object sender, RoutedEventArgs e)
        {
            // Choosing I2C mode turns the supply output on; in VCC mode ExecuteMultDebugOpt
            // switches it per phase instead.
            usbController.TurnOnPowerOutput();
            ctrlModel.ToolTip = "设定测试所用模式，当前模式为：I2C ";
        }

        void CtrlModelOfVCC(object sender, RoutedEventArgs e)
        {

            // Only the tooltip changes here; isVccMod is read from ctrlModel at Start.
            ctrlModel.ToolTip = "设定测试所用模式，当前模式为：VCC ";
        }
        #endregion

        #region Duty status
        void StartDuty(object sender, RoutedEventArgs e)
        {
            // Accepts 0 to 100, otherwise 90, and stores the result as a byte in startDuption.
            int vu32Temp;
            if (int.TryParse(startDuty.Text, out vu32Temp))
            {
                if (vu32Temp >= 0 && vu32Temp <= 100)
                {
                    startDuty.Text = vu32Temp.ToString();
                }
                else
                {
                    startDuty.Text = "90";
                }
            }
            else
            {
                startDuty.Text = "90";
            }
            startDuption = Convert.ToByte(startDuty.Text, 10);
        }

        void StartTime(object sender, RoutedEventArgs e)
        {
            // ON phase length in seconds: 1 to 100, otherwise 5.
            int result = 0;
            if (int.TryParse(startTime.Text, out result))
            {
                if (result < 1 || result > 100)
                {
                    startTime.Text = "5";
                    intStartTime = 5;
                }
                else
                {
                    startTime.Text = $"{result}";
                    intStartTime = result;
                }
            }
            else
            {
                startTime.Text = "5";
                intStartTime = 5;
            }
        }

        void StopTime(object sender, RoutedEventArgs e)
        {
            // OFF phase length in seconds. In SWGDM mode any parsed integer is accepted and
            // unparsable text leaves the value unchanged. Otherwise the range is 6 to 120 with 6
            // as the fallback, which keeps it longer than the five-second wait at the start of
            // each OFF phase.
            int result = 0;
            if (isSWGDM)
            {
                if (int.TryParse(stopTime.Text, out result))
                {
                    stopTime.Text = $"{result}";
                    intStopTime = result;
                }
            }
            else
            {
                if (int.TryParse(stopTime.Text, out result))
                {
                    if (result < 6 || result > 120)
                    {
                        stopTime.Text = "6";
                        intStopTime = 6;
                    }
                    else
                    {
                        stopTime.Text = $"{result}";
                        intStopTime = result;
                    }
                }
                else
                {
                    stopTime.Text = "6";
                    intStopTime = 6;
                }
            }
        }

        void TotalCount(object sender, RoutedEventArgs e)
        {
            // Steps per voltage: 1 to 10000, otherwise 1000; Start multiplies this by batch to get
            // totalLoopSteps.
            int result = 0;
            if (int.TryParse(totalCount.Text, out result))
            {
                if (result < 1 || result > 10000)
                {
                    totalCount.Text = "1000";
                    baseSteps = 1000;
                }
                else
                {
                    totalCount.Text = $"{result}";
                    baseSteps = result;
                }
            }
            else
            {
                totalCount.Text = "1000";
                baseSteps = 1000;
            }
        }

        void StopDuty(object sender, RoutedEventArgs e)
        {
            // Accepts 0 to 100, otherwise 0, and stores the result as a byte in stopDuption.
            int vu32Temp;
            if (int.TryParse(stopDuty.Text, out vu32Temp))
            {
                if (vu32Temp >= 0 && vu32Temp <= 100)
                {
                    stopDuty.Text = vu32Temp.ToString();
                }
                else
                {
                    stopDuty.Text = "0";
                }
            }
            else
            {
                stopDuty.Text = "0";
            }
            stopDuption = Convert.ToByte(stopDuty.Text, 10);
        }
        #endregion

        /// <summary>
        /// open the path of algin-data-saving
        /// </summary>
        void OnOffNewPageSavingButton(object sender, RoutedEventArgs e)
        {
            // Opens the results folder in Explorer; WindowLoaded fills the path box.
            if (onOffNewPageSavingPath.Text.Length != 0)
            {
                System.Diagnostics.Process.Start("Explorer", onOffNewPageSavingPath.Text);
            }
            else
            {
                System.Windows.MessageBox.Show("Please Open the Testing Button!");
            }

        }
        void RunningEnvGetFocus(object sender, MouseButtonEventArgs e)
        {
            runningEnvSetting.Focus();
        }

        /// <summary>
        /// check devices running whether is stop.
        /// </summary>
        private void runningCheck()
        {
            // Blocks its caller, which is the UI thread when reached from a timer tick. It returns
            // when every selected port's reader has paused, when the device list is empty, or when
            // stop is pressed. After about five seconds it re-enumerates with IsMultDebugRunning
            // lowered, so EnumDevice does not reject newly found devices.
            int temp;
            DateTime stopTime = System.DateTime.Now;
            while (true)
            {
                if (isClickStop)
                    break;
                temp = 0;
                if (IsPortOne)
                {
                    if (isOnePause == true)
                    {
                        temp++;
                    }
                }
                if (IsPortTwo)
                {
                    if (isTwoPause == true)
                    {
                        temp++;
                    }
                }
                if (IsPortThree)
                {
                    if (isThreePause == true)
                    {
                        temp++;
                    }
                }
                if (IsPortFour)
                {
                    if (isFourPause == true)
                    {
                        temp++;
                    }
                }
                // The paused count is compared with m_DevList.Count, so three listed devices need
                // three selected ports paused.
                if (temp == m_DevList.Count)
                {
                    break;
                }
                if (m_DevList.Count == 0)
                {
                    break;
                }
                // Uses the elapsed Seconds field of the span, giving about five seconds from the
                // first pass.
                if ((DateTime.Now - stopTime).Seconds > 5)
                {
                    IsMultDebugRunning = false;
                    EnumDevice();
                    IsMultDebugRunning = true;
                    break;
                }
                System.Threading.Thread.Sleep(1);
            }
        }
        /// <summary>
        /// 每个独立端口的线程
        /// </summary>
        /// <param name="MultPort"></param>
        private void InThreadRunningTest(object MultPort)
        {

            /*Lock thread for one process.*/
            while (true)
            {
                // The token is checked and taken in one step, so only one thread gets it.
                lock (this)
                {
                    if (isLocked)
                    {
                        isLocked = false;
                        break;
                    }
                }
                // Polls every 5 ms until the token is free.
                System.Threading.Thread.Sleep(5);
            }
            // Register push for one port; there is one such thread per selected port. After it
            // wins the isLocked token it writes the duty registers for the current chip, starts
            // the port's reader on the first push of a run, removes its entry from
            // devicesRunCompleted and hands the token back.
            MultDevicesStatusStorage threadCell = MultPort as MultDevicesStatusStorage;
            int idx = 1;
            bool bSetOptType = false;
            // Set Downloader Operation Methodess
            byte optMethodes = 0x13, optPorts=0x13;
            // 设置电压计算
            switch (chipID)
            {
                case 0:
                    bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                    if (!bSetOptType)
                    {
                        idx = 0x2;
                    }
                    // Chip 0: the general block's count becomes 32 + mRegLength (4) + 2 = 38, the
                    // same read length SettingPortEnv gives chip 0. The config block gets
                    // mRegLength address/value pairs from mEfuseAdd and mEfuseArr.
                    sPreReg.byRegisterNum = 32;
                    sPreCcfgReg.byRegisterNum = (ushort)mRegLength;
                    sPreReg.byRegisterNum = (ushort)(sPreReg.byRegisterNum + sPreCcfgReg.byRegisterNum + 2);
                    for (uint indexItem = 0; indexItem < sPreCcfgReg.byRegisterNum; indexItem++)
                    {
                        sPreCcfgReg.adwRegAdd[indexItem] = mEfuseAdd[indexItem];
                        sPreCcfgReg.adwRegVal[indexItem] = mEfuseArr[indexItem];

                    }
                    optMethodes = 0x04;
                    optPorts = 0x13;
                    bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                    if (!bSetOptType)
                    {
                        idx = 0x2;
                    }
                    DllDebuggerAPI.DLL_GPL32DownloaderSelectDevice(threadCell.Name);
                    // The config block is sent to the device just selected, and the return value
                    // replaces idx.
                    idx = DllDebuggerAPI.DLL_GPLB32CmdPassThrough(1, ref sPreCcfgReg);
                    break;
                case 1:
                    optMethodes = 0x04;
                    optPorts = 0x13;
                    bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                    if (!bSetOptType)
                    {
                        idx = 0x2;
                    }
                    else
                    {
                        DllDebuggerAPI.S_PreReg sPreL = new DllDebuggerAPI.S_PreReg();
                        sPreL.adwRegAdd = new UInt32[DllDebuggerAPI.MAX_REG_NUM];
                        sPreL.adwRegVal = new UInt32[DllDebuggerAPI.MAX_REG_NUM];
                        int count = 0;
                        // Chip 1 first sets addresses from the port's read length (36 or 44
                        // bytes). It then sets the count to mRegLength and fills that many pairs
                        // from mEfuseAdd and mEfuseArr before sending under the second operation
                        // type.
                        switch (threadCell.ReadBytesNum)
                        {
                            case 36:
                                count = 3;
                                sPreL.adwRegAdd[0] = 0x85;
                                sPreL.adwRegAdd[1] = 0x86;
                                sPreL.adwRegAdd[2] = 0x87;
                                break;
                            case 44:
                                count = 2;
                                sPreL.adwRegAdd[0] = 0x86;
                                sPreL.adwRegAdd[1] = 0x87;
                                break;
                            default:
                                break;
                        }
                        sPreL.byRegisterNum = (ushort)count;
                        for (int index = 0; index < sPreL.byRegisterNum; index++)
                            sPreL.adwRegVal[index] = 0x0000;

                        sPreL.byRegisterNum = (ushort)mRegLength;
                        for (uint index = 0; index < sPreL.byRegisterNum; index++)
                        {
                            sPreL.adwRegAdd[index] = mEfuseAdd[index];
                            sPreL.adwRegVal[index] = mEfuseArr[index];
                        }
                        optMethodes = 0x01;
                        optPorts = 0x02;
                        bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                        if (!bSetOptType)
                        {
                            idx = 0x2;
                        }
                        else
                        {
                            DllDebuggerAPI.DLL_GPL32DownloaderSelectDevice(threadCell.Name);
                            DllDebuggerAPI.DLL_FT8215CmdPassThrough(1, ref sPreL);
                        }
                    }

                    break;
            }
            /*Exc Thread Action*/
            if (threadCell.PortId == 1)
            {
                // The reader start is gated per port; see isThreadOne.
                if (isThreadOne)
                {
                    threadCell.ClearOldStatus();
                    isThreadOne = false;
                    ThreadOne = new Thread(new ParameterizedThreadStart(BackGroundForMultDoWork));
                    ThreadOne.Start(threadCell);
                }
            }
            if (threadCell.PortId == 2)
            {
                if (isThreadTwo)
                {
                    threadCell.ClearOldStatus();
                    isThreadTwo = false;
                    ThreadTwo = new Thread(new ParameterizedThreadStart(BackGroundForMultDoWork));
                    ThreadTwo.Start(threadCell);
                }
            }
            if (threadCell.PortId == 3)
            {
                if (isThreadThree)
                {
                    threadCell.ClearOldStatus();
                    isThreadThree = false;
                    ThreadThree = new Thread(new ParameterizedThreadStart(BackGroundForMultDoWork));
                    ThreadThree.Start(threadCell);
                }
            }
            if (threadCell.PortId == 4)
            {
                if (isThreadFour)
                {
                    threadCell.ClearOldStatus();
                    isThreadFour = false;
                    ThreadFour = new Thread(new ParameterizedThreadStart(BackGroundForMultDoWork));
                    ThreadFour.Start(threadCell);
                }
            }
            //至此该设备操作完毕
            devicesRunCompleted.Remove(threadCell.PortId);
            isLocked = true;
        }

        void ChangeChipStatus(byte port)
        {
            // Marks a port unregistered, which makes DispatcherThread report 0xff for it.
            switch (port)
            {
                case 1:
                    isOneRegister = false;
                    break;
                case 2:
                    isTwoRegister = false;
                    break;
                case 3:
                    isThreeRegister = false;
                    break;
                case 4:
                    isFourRegister = false;
                    break;
            }
        }
        void veritifyMultPortName()
        {
            // Walks arrPortMapInfo under lock(this) and copies each entry's serial, with null
            // padding stripped, into the Name of the storage object for its port index. While
            // isPowerOn is set and chip 1 is active it also runs a register check per device and
            // logs the outcome. Any exception ends the walk silently.
            try
            {
                lock (this)
                {
                    Thread.Sleep(20);

                    for (int i = 0; i < arrPortMapInfo.Count; i++)
                    {
                        // tszDevSN is a fixed char buffer; removing the '\0' padding lets the name
                        // compare equal to serials held as strings elsewhere.
                        string readSN1 = new string(arrPortMapInfo.ElementAt(i).tszDevSN);//port的SN码
                        readSN1 = readSN1.Replace("\0", "");

                        byte NumbeIDOfPort = (byte)arrPortMapInfo.ElementAt(i).wPortIndex;
                        if (isPowerOn)
                        {
                            switch (chipID)
                            {

                                case 0:
                                    break;
                                case 1:
                                    #region Register For Fault Status
                                    DllDebuggerAPI.DLL_GPL32DownloaderSelectDevice(readSN1);
                                    DllDebuggerAPI.S_PreReg mComuRegister = new DllDebuggerAPI.S_PreReg();
                                    mComuRegister.byRegisterNum = 2;
                                    mComuRegister.adwRegAdd = new UInt32[DllDebuggerAPI.MAX_REG_NUM];
                                    mComuRegister.adwRegVal = new UInt32[DllDebuggerAPI.MAX_REG_NUM];
                                    byte optMethodes = 0x04,
                                        optPorts = 0x05;

                                    // Set downloader operation
                                    bool bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                                    mComuRegister.adwRegVal[0] = 0x04;
                                    mComuRegister.adwRegVal[1] = 0x00;
                                    DllDebuggerAPI.DLL_FT8215CmdPassThrough(3, ref mComuRegister);
                                    optMethodes = 0x13;
                                    optPorts = 0x13;
                                    bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                                    mComuRegister.byRegisterNum = 1;
                                    mComuRegister.adwRegAdd[0] = 0x88;
                                    mComuRegister.adwRegVal[0] = 0x02;
                                    DllDebuggerAPI.DLL_FT8215CmdPassThrough(0, ref mComuRegister);
                                    registStatus = (byte)mComuRegister.adwRegVal[0];
                                    // A registStatus of 0 is logged as success and anything else
                                    // as failure.
                                    if (registStatus != 0)
                                    {
                                        logOutputController.WriteMessage($"Port{NumbeIDOfPort.ToString()}：Finding I2C Failed.");
                                    }
                                    else
                                    {
                                        logOutputController.WriteMessage($"Port{NumbeIDOfPort.ToString()}：Finding I2C Succeed.");
                                    }
                                    #endregion
                                    break;
                            }
                        }

                        switch (arrPortMapInfo.ElementAt(i).wPortIndex)
                        {
                            case 1:
                                MultOne.Name = readSN1;
                                break;
                            case 2:
                                MultTwo.Name = readSN1;
                                break;
                            case 3:
                                MultThree.Name = readSN1;
                                break;
                            case 4:
                                MultFour.Name = readSN1;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        void InitChipRegisted()
        {
            // Marks all four ports registered before each register push.
            isOneRegister = true;
            isTwoRegister = true;
            isThreeRegister = true;
            isFourRegister = true;
        }
        /// <summary>
        /// 测试各个port是否需要关闭
        /// </summary>
        /// <param name="i32Flag"></param>
        int ExecuteMultDebugOpt()
        {
            // Pushes the current mEfuseArr values to every selected port and always returns 1. The
            // order matters: readers are told to pause, names are refreshed, and runningCheck
            // waits for the pauses before the per-port threads take the isLocked token in turn. A
            // watcher thread re-enables reading once every port has finished or about three
            // seconds have passed.
            int i32Ret = 1;
            if (isVccMod)
            {
                // In VCC mode, when power-on is requested, the supply output is turned on and the
                // push waits 200 ms.
                if (isPowerOn)
                {
                    usbController.TurnOnPowerOutput();
                    System.Threading.Thread.Sleep(200);
                }
            }
            isAllowToRead = false;
            InitChipRegisted();
            veritifyMultPortName();
            // Fresh map of port IDs still working; each port thread removes its own key.
            devicesRunCompleted = new Dictionary<int, bool>();
            // isLocked true means the token is available, and the first port thread to see it
            // takes it.
            isLocked = true;
            runningCheck();

            if (IsPortOne)
            {
                MultOne.CurrentVoltage = this.currentVoltage;
                devicesRunCompleted.Add(1, false);
                Thread threadToOne = new Thread(new ParameterizedThreadStart(InThreadRunningTest));
                threadToOne.Start(MultOne);
            }

            if (IsPortTwo)
            {
                MultTwo.CurrentVoltage = this.currentVoltage;
                devicesRunCompleted.Add(2, false);
                Thread threadToOne = new Thread(new ParameterizedThreadStart(InThreadRunningTest));
                threadToOne.Start(MultTwo);
            }

            if (IsPortThree)
            {
                MultThree.CurrentVoltage = this.currentVoltage;
                devicesRunCompleted.Add(3, false);
                Thread threadToOne = new Thread(new ParameterizedThreadStart(InThreadRunningTest));
                threadToOne.Start(MultThree);
            }

            if (IsPortFour)
            {
                MultFour.CurrentVoltage = this.currentVoltage;
                devicesRunCompleted.Add(4, false);
                Thread threadToOne = new Thread(new ParameterizedThreadStart(InThreadRunningTest));
                threadToOne.Start(MultFour);
            }
            //至此推测线程执行结束
            //开线程判断是否所有线程结束
            new Thread(() =>
            {
                // Watcher: waits while port threads remain, for at most about three seconds, then
                // allows reading and clears the token.
                DateTime StartCheck = DateTime.Now;
                while (devicesRunCompleted.Count > 0 && (DateTime.Now - StartCheck).Seconds < 3)//3s的时间用于其余线程处理完该项
                {
                    System.Threading.Thread.Sleep(10);
                }

                isAllowToRead = true;
                //至此释放资源锁
                isLocked = false;
            }).Start();
            // In VCC mode, when the ON tick requested it, the supply is switched off here without
            // waiting for the port threads.
            if (isVccMod)
            {
                if (isPowerOff)
                {
                    usbController.TurnOffPowerOutput();
                    System.Threading.Thread.Sleep(100);
                }
            }
            return i32Ret;
        }
        /// <summary>
        /// 停止测试
        /// </summary>
        void StopTester()
        {
            // Cancels the test. DispatcherThread sees m_bCanceled and leaves its loops, and both
            // phase flags are cleared. The settings controls are re-enabled, every reader thread
            // is aborted and joined, and both timers stop.
            m_bCanceled = true;
            m_bStartFlag = false;
            m_bStopFlag = false;
            ctrlModel.IsEnabled = onOffCheckBox.IsChecked == true;
            chipType.IsEnabled = true;
            if (onOffCheckBox.IsChecked == true)
            {
                volTextDis.IsEnabled = true;
                VoltageDisableTextBolck.IsEnabled = true;
                volTexEn.IsEnabled = true;
                VoltageEnableTextBolck.IsEnabled = true;
            }
            if (onOffCheckBox.IsChecked == true)
            {
                if ((bool)volTextDis.IsChecked)
                {
                    textVoltageText.IsEnabled = false;
                    testVoltageMin.IsEnabled = true;
                    testVoltageMax.IsEnabled = true;
                    incrementVoltageTextbox.IsEnabled = true;
                }
                else
                {
                    textVoltageText.IsEnabled = true;
                    testVoltageMin.IsEnabled = false;
                    testVoltageMax.IsEnabled = false;
                    incrementVoltageTextbox.IsEnabled = false;
                }
            }
            startDuty.IsEnabled = true;
            startTime.IsEnabled = true;
            stopDuty.IsEnabled = true;
            stopTime.IsEnabled = true;
            totalCount.IsEnabled = true;
            ctrlModel.IsEnabled = true;
            portOneChipType.IsEnabled = true;
            portTwoChipType.IsEnabled = true;
            portThreeChipType.IsEnabled = true;
            portFourChipType.IsEnabled = true;
            if (ThreadOne != null)
            {
                ThreadOne.Abort();
                ThreadOne.Join();
            }
            if (ThreadTwo != null)
            {
                ThreadTwo.Abort();
                ThreadTwo.Join();
            }
            if (ThreadThree != null)
            {
                ThreadThree.Abort();
                ThreadThree.Join();
            }
            if (ThreadFour != null)
            {
                ThreadFour.Abort();
                ThreadFour.Join();
            }
            if (this.OnTimer != null)
            {
                OnTimer.Stop();
            }
            if (this.OffTimer != null)
            {
                OffTimer.Stop();
            }
        }

        void InitSavingExcel()
        {
            // One saver per selected port, used by OnDisableModelSavingData for both partial and
            // final saves.
            if (IsPortOne)
            {
                excelOne = new SavingDataForMultDevices();
            }
            if (IsPortTwo)
            {
                excelTwo = new SavingDataForMultDevices();
            }
            if (IsPortThree)
            {
                excelThree = new SavingDataForMultDevices();
            }
            if (IsPortFour)
            {
                excelFour = new SavingDataForMultDevices();
            }
        }

        void SettingPortDetial(string modeString, bool isMultChip)
        {
            string excelPath;
            // Builds each selected port's workbook path as working-directory\MultTestFolder\Mult_,
            // chipTypeString, mode, timestamp and _Port_ plus the port number. When isMultChip is
            // set, an underscore and the port's chip text are added before .xlsx. The row offset
            // is reset to 0.
            string tempTime = String.Format("{0:yyyy_MM_dd_HH_mm_ss}", System.DateTime.Now);
            /*Set Save ExcelPath*/
            if (IsPortOne)
            {
                excelPath = System.Environment.CurrentDirectory + "\\MultTestFolder\\Mult_" + chipTypeString + "_" + modeString + "_" + tempTime + "_Port_";
                excelPath += "1";
                if (isMultChip)
                {
                    excelPath = excelPath + "_" + chipOneString;
                }
                excelPath += ".xlsx";

                MultOne.SavingFilePath = excelPath;
                MultOne.RowOffset = 0;
            }
            if (IsPortTwo)
            {
                excelPath = System.Environment.CurrentDirectory + "\\MultTestFolder\\Mult_" + chipTypeString + "_" + modeString + "_" + tempTime + "_Port_";
                excelPath += "2";
                if (isMultChip)
                {
                    excelPath = excelPath + "_" + chipTwoString;
                }
                excelPath += ".xlsx";

                MultTwo.SavingFilePath = excelPath;
                MultTwo.RowOffset = 0;
            }
            if (IsPortThree)
            {
                excelPath = System.Environment.CurrentDirectory + "\\MultTestFolder\\Mult_" + chipTypeString + "_" + modeString + "_" + tempTime + "_Port_";
                excelPath += "3";
                if (isMultChip)
                {
                    excelPath = excelPath + "_" + chipThreeString;
                }
                excelPath += ".xlsx";

                MultThree.SavingFilePath = excelPath;
                MultThree.RowOffset = 0;
            }

            if (IsPortFour)
            {
                excelPath = System.Environment.CurrentDirectory + "\\MultTestFolder\\Mult_" + chipTypeString + "_" + modeString + "_" + tempTime + "_Port_";
                excelPath += "4";
                if (isMultChip)
                {
                    excelPath = excelPath + "_" + chipFourString;
                }
                excelPath += ".xlsx";

                MultFour.SavingFilePath = excelPath;
                MultFour.RowOffset = 0;
            }
            tempTime = null;
        }
        /// <summary>
        /// 设置savingPath
        /// </summary>
        void SettingPortsSavingPath()
        {
            // Chip index 0 has no per-port chip, so only other selections add the port's chip
            // text. The mode text is Skip_Vlot for step voltage and Const_Vlot otherwise.
            int chipMethodesSelection = ((chipType.SelectedIndex == 0) ? 0 : 1);
            bool isMultChip = chipMethodesSelection != 0;
            if ((bool)volTextDis.IsChecked)
            {
                SettingPortDetial("Skip_Vlot", isMultChip);
            }
            else
            {
                SettingPortDetial("Const_Vlot", isMultChip);
            }
        }

        string AddHeaderInfoToCSVFile()
        {
            // Header row for statusLogName; DispatcherThread writes it again whenever a non-step
            // run rewrites the file.
            return "PortID,TestVoltage,PassTimes,FailTimes,Stall Times,PhaseLoss Times,UnderVoltage Times,OverVoltage Times,OverTemperature Times,OverCurrent Times,OfflineTimes";
        }

        #region click start logic
        void OnOffTestClick(object sender, RoutedEventArgs e)
        {
            // Start handler. It validates the chip, locks the settings, chooses step or constant
            // voltage, computes totalLoopSteps and the timer intervals, resets counters and flags,
            // creates the status CSV, starts DispatcherThread if needed and pushes the start duty.
            // Clearing isClickStop lets runningCheck wait again.
            isClickStop = false;
            runningEnvSetting.Focus();
            // SelectedIndex -1 means no chip is chosen; indexes above 5 are rejected as well.
            if (chipType.SelectedIndex > 5 || chipType.SelectedIndex < 0)
            {
                logOutputController.WriteMessage("Please Select the Chip!");
                System.Windows.MessageBox.Show("Please Select the Chip!");
                e.Handled = true;
                return;
            }
            if (usbController != null)
            {
                usbController.TurnOnPowerOutput();
            }
            /*禁用相关控件*/
            portSelect.IsEnabled = false;
            onOffCheckBox.IsEnabled = false;
            intStartTime = int.Parse(startTime.Text);
            intStopTime = int.Parse(stopTime.Text);
            baseSteps = int.Parse(totalCount.Text);
            logOutputController.ClearOutputLog();
            IsMultDebugRunning = true;
            ctrlModel.IsEnabled = false;
            chipType.IsEnabled = false;
            textVoltageText.IsEnabled = false;
            testVoltageMin.IsEnabled = false;
            testVoltageMax.IsEnabled = false;
            incrementVoltageTextbox.IsEnabled = false;
            VoltageEnableTextBolck.IsEnabled = false;
            VoltageDisableTextBolck.IsEnabled = false;
            volTextDis.IsEnabled = false;
            volTexEn.IsEnabled = false;
            startDuty.IsEnabled = false;
            startTime.IsEnabled = false;
            stopDuty.IsEnabled = false;
            stopTime.IsEnabled = false;
            totalCount.IsEnabled = false;
            ctrlModel.IsEnabled = false;
            portOneChipType.IsEnabled = false;
            portTwoChipType.IsEnabled = false;
            portThreeChipType.IsEnabled = false;
            portFourChipType.IsEnabled = false;
            skipVoltageDelay.IsEnabled = false;
            keepingVoltage.IsEnabled = false;
            jumpingVoltage.IsEnabled = false;
            brust_test_checkBox.IsEnabled = false;
            /*判断是不是跳转模式*/
            batch = 1;
            // The partial-save row index starts at 3 for every run.
            nextSavingIndex = 0x03;
            if ((bool)onOffCheckBox.IsChecked)
            {
                if ((bool)volTextDis.IsChecked)
                {
                    InitSavingExcel();
                    // Step mode needs max, min and increment all nonzero. For example, min 5, max
                    // 12 and step 3 give batch (12 − 5) / 3 + 1 = 3, with the supply set to 5 V
                    // first.
                    if (_testVlotageMax != 0 && _testVlotageMin != 0 && incrementVoltage != 0)
                    {
                        isDisableModel = true;
                        /*至此就认为是在跳转模式*/
                        currentVoltage = this._testVlotageMin;
                        usbController.OnAllChannelVoltageChange(currentVoltage.ToString());
                        voltage5Test = true;
                        batch = ((_testVlotageMax - _testVlotageMin) / incrementVoltage) + 1;
                        logOutputController.WriteMessage("The test will be performed using the step voltage.");
                    }
                    else
                    {
                        isDisableModel = false;
                        batch = 1;
                        logOutputController.WriteMessage("No voltage jump parameter found, the default voltage (9V) will be used for testing.");
                        usbController.OnAllChannelVoltageChange("9");
                        currentVoltage = 9;
                    }
                }
                else
                {
                    isDisableModel = false;
                    batch = 1;
                    logOutputController.WriteMessage("A constant voltage will be used for testing soon.");
                    // Constant voltage reuses constantVoltage from the voltage box; nothing is
                    // sent to the supply here.
                    currentVoltage = constantVoltage;
                }
            }
            else
            {
                // With the supply switch off, savers are still created and 9 V is only recorded as
                // the test voltage.
                InitSavingExcel();
                isDisableModel = false;
                logOutputController.WriteMessage("No programmable power supply found, testing using the default voltage (9V).");
                batch = 1;
                currentVoltage = 9;
            }
            // For example, batch 3 and count 100 give 300 steps. With a start time of 5 s and a
            // stop time of 10 s the estimate is (5 + 10) × 300 = 4500 s, shown as 0days 1hours
            // 15min 0seconds.
            totalLoopSteps = batch * int.Parse(totalCount.Text);
            logOutputController.WriteMessage($"Total:{totalLoopSteps.ToString()}");
            int sum = (intStartTime + intStopTime) * totalLoopSteps;
            TimeSpan ts2 = TimeSpan.FromSeconds(sum);
            string disPlayStr2 = $"{ts2.Days}days {ts2.Hours}hours {ts2.Minutes}min {ts2.Seconds}seconds";
            logOutputController.WriteMessage($"Total Time Cost:{disPlayStr2}");
            // Intervals come from the parsed times; DispatcherThread starts the timers themselves.
            OnTimer.Interval = TimeSpan.FromSeconds(intStartTime);
            OffTimer.Interval = TimeSpan.FromSeconds(intStopTime);

            /*设置开始占空比值*/
            startDuption = Convert.ToByte(startDuty.Text, 10);
            /*设置停止占空比值*/
            stopDuption = Convert.ToByte(stopDuty.Text, 10);
            /*Init ThreadControl for Once*/
            isThreadOne = true;
            isThreadTwo = true;
            isThreadThree = true;
            isThreadFour = true;
            isOnePause = true;
            isTwoPause = true;
            isThreePause = true;
            isFourPause = true;
            /*eff*/
            passCut1.Text = "0";
            failCut1.Text = "0";
            passCut2.Text = "0";
            failCut2.Text = "0";
            passCut3.Text = "0";
            failCut3.Text = "0";
            passCut4.Text = "0";
            failCut4.Text = "0";
            // Clears leftover port entries from an earlier push.
            if (this.devicesRunCompleted != null)
            {
                if (this.devicesRunCompleted.Count > 0)
                {
                    this.devicesRunCompleted.Clear();
                }
            }
            // VCC mode is taken from ctrlModel once and stays fixed for the whole run.
            this.isVccMod = (bool)ctrlModel.IsChecked;
            m_bStartFlag = true;
            m_bStopFlag = false;
            m_bFinishedTest = false;
            m_bCanceled = false;

            /*记录当前端口使用的芯片类型，互相独立*/
            chipOneString = portOneChipType.SelectionBoxItem.ToString();
            chipTwoString = portTwoChipType.SelectionBoxItem.ToString();
            chipThreeString = portThreeChipType.SelectionBoxItem.ToString();
            chipFourString = portFourChipType.SelectionBoxItem.ToString();
            /*Setting All Ports SavingPath*/
            SettingPortsSavingPath();
            /*Create saving log*/
            statusLogName = $"{AppDomain.CurrentDomain.BaseDirectory}Log" + "\\" + string.Format("{0:yyyy_MM_dd_HH_mm_ss}", System.DateTime.Now) + "_status.csv";
            // Creates the status CSV holding only its header; false overwrites any file with the
            // same name.
            using (StreamWriter Sw = new StreamWriter(statusLogName, false))
            {
                Sw.Write(AddHeaderInfoToCSVFile() + "\n");
                Sw.Close();
            }
            // Start the thread
            if (timeThread.ThreadState == System.Threading.ThreadState.Unstarted)
                timeThread.Start();
            // VCC mode starts in the powered-on state, so the first push turns the supply on.
            if (isVccMod)
            {
                isPowerOn = true;
                isPowerOff = false;
            }
            // First push of the start duty; DispatcherThread starts the ON timer on its next pass.
            EfuseCalculate(startDuption, chipID);
            buttonStop.IsEnabled = true;
            buttomStart.IsEnabled = false;
        }
        #endregion

        #region click stop logic
        void StopButtonClick(object sender, RoutedEventArgs e)
        {
            // isClickStop lets a waiting runningCheck return; the saving screen is shown before
            // the test is stopped and the results are saved.
            isClickStop = true;
                if (isShowSavingScreen)
                {
                    savingTH = new Thread(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            if (sls != null)
                            {
                                if (sls.IsActive)
                                {
                                    sls.Close();
                                    sls = null;
                                }
                            }
                            sls = new SavingLoadScreen();
                            sls.Owner = System.Windows.Application.Current.MainWindow;
                            sls.Show();
                        }));
                    });
                    savingTH.SetApartmentState(ApartmentState.STA);
                    savingTH.Start();
                    savingTH.Join(TimeSpan.FromSeconds(10));
                }
            StopTestingAndEnableComponent();
        }
        /// <summary>
        /// stop Testing process.
        /// </summary>
        void StopTestingAndEnableComponent()
        {
            // Shared by the stop button and by EnumDevice when every device has been removed.
            // After StopTester it marks the ports paused, writes a zero duty with a full push,
            // sets the phase flags, restores the buttons and starts the save thread that matches
            // the voltage mode.
            StopTester();
            isOnePause = true;
            isTwoPause = true;
            isThreePause = true;
            isFourPause = true;
            portSelect.IsEnabled = true;
            onOffCheckBox.IsEnabled = true;
            // The zero duty is pushed after the readers were aborted; once the run's first push
            // has cleared the isThreadX gates, the readers are not restarted.
            EfuseCalculate(0, chipID);
            m_bStartFlag = false;
            m_bStopFlag = true;
            buttonStop.IsEnabled = false;
            buttomStart.IsEnabled = true;
            skipVoltageDelay.IsEnabled = true;
            keepingVoltage.IsEnabled = true;
            jumpingVoltage.IsEnabled = true;
            brust_test_checkBox.IsEnabled = true;
            // The save method depends only on volTextDis: step mode uses OnDisableModelSavingData
            // and other runs use OnNormalAndClickStopShutdownExam, in both VCC branches.
            if (isVccMod)
            {
                if ((bool)volTextDis.IsChecked)
                {
                    Thread th = new Thread(new ParameterizedThreadStart(OnDisableModelSavingData));
                    th.Start("Click Stop");
                }
                else
                {
                    Thread th = new Thread(new ParameterizedThreadStart(OnNormalAndClickStopShutdownExam));
                    th.Start("Click Stop");
                }
            }
            else
            {
                if ((bool)volTextDis.IsChecked)
                {
                    Thread th = new Thread(new ParameterizedThreadStart(OnDisableModelSavingData));
                    th.Start("Click Stop");
                }
                else
                {
                    Thread th = new Thread(new ParameterizedThreadStart(OnNormalAndClickStopShutdownExam));
                    th.Start("Click Stop");
                }
            }

            try
            {
                if (usbController != null)
                {
                    // The supply output is turned on after stopping; any exception is swallowed.
                    usbController.TurnOnPowerOutput();
                }
            }
            catch (Exception)
            {

            }
            IsMultDebugRunning = false;
        }
        #endregion

        #region multDevicesInit methodes
        /// <summary>
        /// 从测试系统中强行移除对应设备
        /// </summary>
        /// <param name="lpszDeviceSN"></param>
        /// <returns></returns>
        bool PulloutUSBDevice(string lpszDeviceSN)
        {
            
            // Uses m_wHubIndex and m_wPortIndex, so callers set them for this serial first;
            // returns the native call's result.
            if (logOutputController != null)
            {
                logOutputController.WriteMessage("Devices Plugout!");
            }
            if (!DllDebuggerAPI.DLL_GPL32DownloadPlugOutDevice(m_wHubIndex, m_wPortIndex, lpszDeviceSN))
                return false;
            return true;
        }
        /// <summary>
        /// initiliaze User Computer Port's Env
        /// </summary>
        /// <param name="devicesName"></param>
        /// <param name="portID"></param>
        /// <param name="portStatus"></param>
        void SettingPortEnv(String devicesName, uint portID, bool portStatus)
        {
            // Plug-in (portStatus true) creates a fresh storage object for the port holding the
            // serial, port ID, plug-in time and a read length: 38 bytes for chip 0, or for chip 1
            // 36 or 44 bytes for port type 1 or 2, with other types leaving it unset. Plug-out
            // records the time and status, saves on a separate thread, aborts and joins the port's
            // reader, and clears the port flag.
            string plugDate = string.Format("{0:yyyy/MM/dd HH:mm:ss}", DateTime.Now);
            switch (portID)
            {
                case 1:
                    IsPortOne = portStatus;//是否连接了端口设备
                    if (portStatus)
                    {
                        MultOne = new MultDevicesStatusStorage();
                        MultOne.Name = devicesName;
                        MultOne.PortId = (int)portID;
                        MultOne.PlugInDate = plugDate;
                        // Enable download process type.
                        switch (chipID)
                        {
                            case 0:
                                MultOne.ReadBytesNum = 38;
                                break;
                            case 1:
                                switch (portOneType)
                                {
                                    case 1:
                                        MultOne.ReadBytesNum = 36;
                                        break;
                                    case 2:
                                        MultOne.ReadBytesNum = 44;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        MultOne.PlugOutDate = plugDate;
                        MultOne.TestStatus = "Unexpected PlugOut";
                        Thread th = new Thread(new ParameterizedThreadStart(OnUnexpectPlugoutDevices));
                        th.Start(MultOne);
                        if (ThreadOne != null)
                        {
                            ThreadOne.Abort();
                            ThreadOne.Join();
                        }
                        IsPortOne = false;
                    }
                    break;
                case 2:
                    IsPortTwo = portStatus;
                    if (portStatus)
                    {
                        MultTwo = new MultDevicesStatusStorage();
                        MultTwo.Name = devicesName;
                        MultTwo.PortId = (int)portID;
                        MultTwo.PlugInDate = plugDate;
                        switch (chipID)
                        {
                            case 0:
                                MultTwo.ReadBytesNum = 38;
                                break;
                            case 1:
                                switch (portTwoType)
                                {
                                    case 1:
                                        MultTwo.ReadBytesNum = 36;
                                        break;
                                    case 2:
                                        MultTwo.ReadBytesNum = 44;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        /*安全拔出*/
                        MultTwo.PlugOutDate = plugDate;
                        MultTwo.TestStatus = "Unexpected PlugOut";
                        Thread th = new Thread(new ParameterizedThreadStart(OnUnexpectPlugoutDevices));
                        th.Start(MultTwo);
                        if (ThreadTwo != null)
                        {
                            ThreadTwo.Abort();
                            ThreadTwo.Join();
                        }
                        IsPortTwo = false;
                    }
                    break;
                case 3:
                    IsPortThree = portStatus;
                    if (portStatus)
                    {
                        MultThree = new MultDevicesStatusStorage();
                        MultThree.Name = devicesName;
                        MultThree.PortId = (int)portID;
                        MultThree.PlugInDate = plugDate;
                        switch (chipID)
                        {
                            case 0:
                                MultThree.ReadBytesNum = 38;
                                break;
                            case 1:
                                switch (portThreeType)
                                {
                                    case 1:
                                        MultThree.ReadBytesNum = 36;
                                        break;
                                    case 2:
                                        MultThree.ReadBytesNum = 44;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        MultThree.PlugOutDate = plugDate;
                        MultThree.TestStatus = "Unexpected PlugOut";
                        Thread th = new Thread(new ParameterizedThreadStart(OnUnexpectPlugoutDevices));
                        th.Start(MultThree);
                        if (ThreadThree != null)
                        {
                            ThreadThree.Abort();
                            ThreadThree.Join();
                        }
                        IsPortThree = false;
                    }
                    break;
                case 4:
                    IsPortFour = portStatus;
                    if (portStatus)
                    {
                        MultFour = new MultDevicesStatusStorage();
                        MultFour.Name = devicesName;
                        MultFour.PortId = (int)portID;
                        MultFour.PlugInDate = plugDate;
                        switch (chipID)
                        {
                            case 0:
                                MultFour.ReadBytesNum = 38;
                                break;
                            case 1:
                                switch (portFourType)
                                {
                                    case 1:
                                        MultFour.ReadBytesNum = 36;
                                        break;
                                    case 2:
                                        MultFour.ReadBytesNum = 44;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        MultFour.PlugOutDate = plugDate;
                        MultFour.TestStatus = "Unexpected PlugOut";
                        Thread th = new Thread(new ParameterizedThreadStart(OnUnexpectPlugoutDevices));
                        th.Start(MultFour);
                        if (ThreadFour != null)
                        {
                            ThreadFour.Abort();
                            ThreadFour.Join();
                        }
                        IsPortFour = false;
                    }
                    break;
            }
        }
        /// <summary>
        /// 未保存前碰到设备拔出则使用该方式保存数据.
        /// </summary>
        /// <param name="multPort"></param>
        void OnUnexpectPlugoutDevices(object multPort)
        {
            // Writes a removed port's data through a new saver with an empty path argument.
            MultDevicesStatusStorage MultCell = multPort as MultDevicesStatusStorage;
            SavingDataForMultDevices satt = new SavingDataForMultDevices();
            string tempPath = "";
            satt.SevingData(MultCell, tempPath);
        }

        void StopBackgroundThread()
        {
            // Aborts and joins only the readers that are still alive; used when every device has
            // been removed.
            if (ThreadOne != null)
            {
                if (ThreadOne.IsAlive)
                {
                    ThreadOne.Abort();
                    ThreadOne.Join();
                }
            }

            if (ThreadTwo != null)
            {
                if (ThreadTwo.IsAlive)
                {
                    ThreadTwo.Abort();
                    ThreadTwo.Join();
                }
            }

            if (ThreadThree != null)
            {
                if (ThreadThree.IsAlive)
                {
                    ThreadThree.Abort();
                    ThreadThree.Join();
                }
            }
            if (ThreadFour != null)
            {
                if (ThreadFour.IsAlive)
                {
                    ThreadFour.Abort();
                    ThreadFour.Join();
                }
            }
        }
        /// <summary>
        /// Massstorage设备枚举
        /// </summary>
        /// <returns></returns>
        Boolean EnumDevice()
        {
            // Reconciles the native device list with m_DevList, arrDeviceSN and arrPortMapInfo,
            // which stay index-aligned. WndProc sets i32Flag to 1 when devices exist or 2 when
            // none do. The code may switch it to 3 to rescan and add missing devices, or to 4 to
            // remove vanished ones. The numbered blocks run in order within one call, so a switch
            // to 3 inside block 1 is still handled before returning.
            if (!DllDebuggerAPI.DLL_GPL32DownloaderEnumerateDevices())
                return false;
            int nDevNum = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceCount();
            int i = 0;
            int iTempC;
            // Device count before this call, compared with nDevNum to detect additions and
            // removals.
            int iOldDevs = arrDeviceSN.Count;
            // When a recursive call from block 1 has set IsFirstStart, more than one device means
            // the rest are picked up by the rescan in block 3.
            if (nDevNum > 1)
            {
                if (IsFirstStart == true)//将第一次枚举忽略
                {
                    i32Flag = 3;//标记为多port下执行结束
                    IsFirstStart = false;
                }
            }
            if (nDevNum > iOldDevs && m_DevList.Count != 0)
            {//取消多厂家设备泛用性原则
                i32Flag = 3;//标记为多port下执行结束
            }
            // While a test runs, newly plugged devices are logged and then ignored.
            if (nDevNum > iOldDevs && IsMultDebugRunning == true)
            {
                logOutputController.WriteMessage("New Deivces Plugin.");
                return false;
            }
            StringBuilder readDevSN = new StringBuilder();
            readDevSN.Capacity = 50;
            int temp5;
            string strSNTempA;
            bool boIsHaveInDevices;

            #region
            // Fewer devices than before. With none left, each known serial that differs from what
            // the index read returned is queued as pulled out. Its port index is looked up through
            // m_DevList, and the port is either closed and saved through SettingPortEnv during a
            // test or simply cleared. Flag 2 then finishes the removal.
            if (nDevNum < iOldDevs)// 如果找到的设备数目少于之前的设备数目
            {
                if (nDevNum <= 0)//如果端口测试机上没有p了设备
                {
                    for (i = 0; i < iOldDevs; i++)
                    {
                        iTempC = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceSerial(i, readDevSN);
                        foreach (string strNotFindDev in arrDeviceSN.ToArray())
                        {
                            strSNTempA = strNotFindDev;
                            if (strSNTempA.CompareTo(readDevSN.ToString()) == 0)
                            {
                                continue;
                            }
                            else
                            {
                                // The mapping at the board's m_DevList position, the one the flag 2
                                // pass removes.
                                m_wPortIndex = arrPortMapInfo.ElementAt(m_DevList.FindIndex(dev => dev.m_strDevSN == strSNTempA)).wPortIndex;
                                arrPulloutDeviceSN.Add(strSNTempA);
                                arrDeviceSN.Remove(strSNTempA);
                                if (IsMultDebugRunning)
                                {
                                    SettingPortEnv(strSNTempA, m_wPortIndex, false);
                                }
                                else
                                {
                                    switch (m_wPortIndex)
                                    {
                                        case 1:
                                            IsPortOne = false;
                                            break;
                                        case 2:
                                            IsPortTwo = false;
                                            break;
                                        case 3:
                                            IsPortThree = false;
                                            break;
                                        case 4:
                                            IsPortFour = false;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    i32Flag = 2;
                }
                else//端口机测试有了设备
                {
                    // Some devices remain: a known serial not confirmed at its old index is queued
                    // as pulled out, and flag 3 rescans.
                    boIsHaveInDevices = false;//已存在default

                    for (i = 0; i < iOldDevs; i++)
                    {
                        iTempC = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceSerial(i, readDevSN);
                        foreach (string strNotFindDev in arrDeviceSN.ToArray())
                        {
                            strSNTempA = strNotFindDev;
                            if (strSNTempA.CompareTo(readDevSN.ToString()) == 0)
                            {
                                boIsHaveInDevices = true;
                                break;
                            }
                        }
                        if (boIsHaveInDevices == true && iTempC == 0)
                        {
                            boIsHaveInDevices = false;
                        }
                        else
                        {
                            arrPulloutDeviceSN.Add(arrDeviceSN[i]);
                            i32Flag = 3;
                        }
                    }
                }
            }
            #endregion
            /*第一次开启*/
            if (i32Flag == 1)
            {

                // Block 1, the first enumeration after a plug-in; with no devices it returns
                // false.
                if (nDevNum <= 0)
                {
                    return false;
                }
                for (i = 0; i < nDevNum; i++)
                {
                    /*可推测当前实例的M设备下重新推入了一个M设备或者测试系统重新拔插入了M设备*/
                    if (m_DevList.Count > 0)
                    {
                        // With devices already listed, a count above the old one hands over to the
                        // rescan in block 3; otherwise the index is skipped while the first listed
                        // device is not idle.
                        if (nDevNum > iOldDevs)
                        {
                            i32Flag = 3;//标记为多port下执行结束
                            break;
                        }
                        CDevListItemData devData = m_DevList.ElementAt(0);
                        if (devData.DevWorkState != CDevListItemData.WORKER_STATE.WS_IDLE)//判断当前的设备状态
                        {
                            continue;
                        }
                    }
                    /*预备识别当前设备信息到测试系统*/
                    CDevListItemData newCDevListItemObject = new CDevListItemData();
                    //获得当前设备的序列号
                    try
                    {
                        // An empty serial ends the call, and so does a serial that is already
                        // known, since that change is not a new device.
                        iTempC = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceSerial(i, readDevSN);
                        if (readDevSN == null || readDevSN.Length == 0)
                            return false;

                        foreach (string strS in arrDeviceSN.ToArray())
                        {
                            strSNTempA = strS;
                            if (strSNTempA.CompareTo(readDevSN.ToString()) == 0)
                            {
                                return false;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        LOG.Write(exception.ToString());
                        // After an exception, "fail" is appended to the serial and setup continues
                        // with it.
                        readDevSN.Append("fail");
                    }
                    DevicesInfo.S_DevMapInfo newDevMapInfo = new DevicesInfo.S_DevMapInfo();
                    if (!DllDebuggerAPI.DLL_GPDwnLibGetUSBPortInfoByIdx(i, ref newDevMapInfo))
                    {
                        return false;
                    }
                    // Only hub ports 1 to 4 are tested.
                    if (newDevMapInfo.wPortIndex > 4)
                    {
                        logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Plugin. Out of range of the test port, replace the port.");
                        return false;
                    }
                    /*判断Port的合法性*/
                    logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Preparing...");
                    /*判断芯片类型*/
                    int modelSelection = -1;
                    // Chip 0 always uses setup 0; chip 1 needs the port's chip box to have been
                    // set, otherwise initialization stops with a log message.
                    switch (chipID)
                    {
                        case 0:
                            modelSelection = 0;
                            break;
                        case 1:
                            switch (newDevMapInfo.wPortIndex)
                            {
                                case 1:
                                    if (portOneType != -1)
                                    {
                                        modelSelection = portOneType;
                                    }
                                    break;
                                case 2:
                                    if (portTwoType != -1)
                                    {
                                        modelSelection = portTwoType;
                                    }
                                    break;
                                case 3:
                                    if (portThreeType != -1)
                                    {
                                        modelSelection = portThreeType;
                                    }
                                    break;
                                case 4:
                                    if (portFourType != -1)
                                    {
                                        modelSelection = portFourType;
                                    }
                                    break;
                            }
                            if (modelSelection == -1)
                            {
                                logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Unselect the chip type. Initialize Failed.");
                                return false;
                            }
                            break;
                    }
                    // Device-side initialization. Only on success is the device added to all three
                    // lists together, which keeps their indexes aligned.
                    if (!OverrideDevicesConfig(readDevSN.ToString(), modelSelection, newDevMapInfo.wPortIndex))
                    {
                        logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:initialized failed, Please retry and make sure the chip type is correct.");
                        return false;
                    }
                    logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Initialized Finished.");
                    newCDevListItemObject.DevWorkState = CDevListItemData.WORKER_STATE.WS_READY;
                    arrDeviceSN.Add(readDevSN.ToString());
                    newCDevListItemObject.m_strDevSN = readDevSN.ToString();
                    m_DevList.Add(newCDevListItemObject);
                    arrPortMapInfo.Add(newDevMapInfo);
                    SettingPortEnv(readDevSN.ToString(), newDevMapInfo.wPortIndex, true);
                    buttomStart.IsEnabled = true;
                    // A single device ends the call here. With more devices, IsFirstStart is set
                    // and EnumDevice recurses. With two new devices, the first is added here; the
                    // recursive call sees two devices against one known, rescans in block 3 and
                    // adds the second. Back here, index 1 finds the count above the old zero,
                    // switches to flag 3, and that rescan finds nothing new.
                    if (nDevNum == 1)
                    {
                        return true;
                    }

                    IsFirstStart = true;
                    EnumDevice();
                }

            }
            /*推出设备执行*/
            if (i32Flag == 2)
            {
                // Block 2, removal. For each queued serial it finds the m_DevList index, takes hub
                // and port from arrPortMapInfo at the same index, removes both entries and calls
                // the native plug-out. A device marked WS_DOINGTASK gets two seconds first and
                // keeps its port flag.
                if (arrPulloutDeviceSN.Count > 0)
                {
                    i = 0;
                    foreach (string strPlug in arrPulloutDeviceSN)
                    {
                        i = 0;
                        for (i = 0; i < m_DevList.Count; i++)
                        {
                            string plugStr = m_DevList.ElementAt(i).m_strDevSN;
                            if (plugStr.CompareTo(strPlug) == 0)
                            {
                                //获取到设备的端口索引
                                m_wHubIndex = arrPortMapInfo.ElementAt(i).wHubIndex;
                                m_wPortIndex = arrPortMapInfo.ElementAt(i).wPortIndex;
                                arrPortMapInfo.RemoveAt(i);
                                if (m_DevList.ElementAt(i).DevWorkState == CDevListItemData.WORKER_STATE.WS_DOINGTASK)
                                {
                                    System.Threading.Thread.Sleep(2000);
                                    PulloutUSBDevice(strPlug);
                                    m_DevList.RemoveAt(i);
                                }//线程锁设备信息后才移除设备
                                else
                                {
                                    PulloutUSBDevice(strPlug);
                                    m_DevList.RemoveAt(i);
                                    switch (m_wPortIndex)
                                    {
                                        case 1:
                                            IsPortOne = false;
                                            break;
                                        case 2:
                                            IsPortTwo = false;
                                            break;
                                        case 3:
                                            IsPortThree = false;
                                            break;
                                        case 4:
                                            IsPortFour = false;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Start is disabled after any removal. With the list empty, the readers stop and a
                // running test is canceled and saved.
                buttomStart.IsEnabled = false;
                if (!(m_DevList.Count > 0))//全部被拔了
                {
                    StopBackgroundThread();
                    arrPulloutDeviceSN.Clear();
                    if (IsMultDebugRunning)
                    {
                        m_bCanceled = true;
                        StopTestingAndEnableComponent();
                        logOutputController.WriteMessage("Can not find testing devices, test exiting...");
                    }
                }
            }
            /*这种情况，不要删掉该设备，只需要重试识别*/
            if (i32Flag == 3)
            {
                // Block 3, rescan. It re-enumerates and compares each serial with m_DevList and
                // arrDeviceSN. A serial read error stops the scan, and a serial found in both
                // lists is skipped. A serial missing from arrDeviceSN is initialized and mapped as
                // in block 1, and one missing from m_DevList gets a READY entry. Queued removals
                // then lead on to block 4.
                bool isHaveInList = false, isHaveDev = false;
                if (!DllDebuggerAPI.DLL_GPL32DownloaderEnumerateDevices())
                    return false;
                nDevNum = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceCount();
                for (i = 0; i < nDevNum; i++)//10~19ms
                {
                    isHaveInList = false;
                    isHaveDev = false;
                    try
                    {
                        iTempC = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceSerial(i, readDevSN);
                        if (iTempC != 0)
                        {
                            break;
                        }
                        for (int j = 0; j < m_DevList.Count; j++)
                        {
                            if (m_DevList[j].m_strDevSN.CompareTo(readDevSN.ToString()) == 0)
                            {
                                isHaveInList = true;
                                break;
                            }
                        }
                        foreach (string strS in arrDeviceSN.ToArray())
                        {
                            strSNTempA = strS;
                            if (strSNTempA.CompareTo(readDevSN.ToString()) == 0)
                            {
                                isHaveDev = true;
                                break;
                            }
                        }
                        if (isHaveDev == true && isHaveInList == true)
                        {
                            isHaveInList = false;
                            isHaveDev = false;
                            continue;
                        }
                        if (readDevSN == null || readDevSN.Length == 0)
                        { isHaveInList = false; continue; }
                    }
                    catch (Exception exception)
                    {   //程序异常情况
                        isHaveInList = false;
                        LOG.Write(exception.ToString());
                        readDevSN.Append("fail");
                    }
                    /*发现新设备*/
                    if (!isHaveDev)
                    {
                        DevicesInfo.S_DevMapInfo newDevMapInfo = new DevicesInfo.S_DevMapInfo();
                        if (!DllDebuggerAPI.DLL_GPDwnLibGetUSBPortInfoByIdx(i, ref newDevMapInfo))
                        {
                            return false;
                        }
                        /*read chip type of Port*/
                        logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Prepareing...");
                        int modelSelection = -1;
                        switch (chipID)
                        {
                            case 0:
                                modelSelection = 0;
                                break;
                            case 1:
                                switch (newDevMapInfo.wPortIndex)
                                {
                                    case 1:
                                        if (portOneType != -1)
                                        {
                                            modelSelection = portOneType;
                                        }
                                        break;
                                    case 2:
                                        if (portTwoType != -1)
                                        {
                                            modelSelection = portTwoType;
                                        }
                                        break;
                                    case 3:
                                        if (portThreeType != -1)
                                        {
                                            modelSelection = portThreeType;
                                        }
                                        break;
                                    case 4:
                                        if (portFourType != -1)
                                        {
                                            modelSelection = portFourType;
                                        }
                                        break;
                                }
                                if (modelSelection == -1)
                                {
                                    logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Please select the chip and try again.");
                                    return false;
                                }
                                break;
                        }

                        if (!OverrideDevicesConfig(readDevSN.ToString(), modelSelection, newDevMapInfo.wPortIndex))
                        {
                            logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Initialied Failed, Please make sure the chip is correct.");
                            return false;
                        }
                        logOutputController.WriteMessage($"Port{newDevMapInfo.wPortIndex}:Devices initialized finish.");

                        arrPortMapInfo.Add(newDevMapInfo);
                        arrDeviceSN.Add(readDevSN.ToString());
                        SettingPortEnv(readDevSN.ToString(), newDevMapInfo.wPortIndex, true);
                    }
                    if (!isHaveInList)
                    {
                        CDevListItemData newCDevListItemObject = new CDevListItemData();
                        newCDevListItemObject.DevWorkState = CDevListItemData.WORKER_STATE.WS_READY;
                        newCDevListItemObject.m_strDevSN = readDevSN.ToString();
                        m_DevList.Add(newCDevListItemObject);
                    }
                }
                if (arrPulloutDeviceSN.Count > 0)
                {
                    i32Flag = 4;
                }
            }
            // Block 4 drops queued serials that are still present and then empties the queue.
            // Every m_DevList entry whose serial is no longer enumerated is removed along with its
            // port map and serial entries, plugged out, and its port closed as in the removal
            // branch.
            if (i32Flag == 4)
            {
                temp5 = 0;
                for (int indexD1 = 0; indexD1 < arrDeviceSN.Count; indexD1++)
                {
                    for (int indexD2 = 0; indexD2 < arrPulloutDeviceSN.Count; indexD2++)
                    {
                        if (arrDeviceSN[indexD1] == arrPulloutDeviceSN[indexD2])
                        {
                            arrPulloutDeviceSN.RemoveAt(indexD2);
                        }
                    }
                }
                if (arrPulloutDeviceSN.Count > 0)
                {
                    arrPulloutDeviceSN.Clear();
                }
                if (!DllDebuggerAPI.DLL_GPL32DownloaderEnumerateDevices())
                    return false;
                nDevNum = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceCount();
                List<CDevListItemData> strNewSNTemp = new List<CDevListItemData>();
                for (i = 0; i < nDevNum; i++)
                {
                    iTempC = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceSerial(i, readDevSN);
                    CDevListItemData newCDevListItemObject = new CDevListItemData();
                    newCDevListItemObject.DevWorkState = CDevListItemData.WORKER_STATE.WS_READY;
                    newCDevListItemObject.m_strDevSN = readDevSN.ToString();
                    strNewSNTemp.Add(newCDevListItemObject);
                }
                bool isHaveDev = false;
                string curDev = string.Empty;
                // Backwards, so removing an entry does not skip the one after it.
                for (i = m_DevList.Count - 1; i >= 0; i--)
                {
                    for (temp5 = 0; temp5 < strNewSNTemp.Count; temp5++)
                    {
                        if (m_DevList[i].m_strDevSN == strNewSNTemp[temp5].m_strDevSN)
                        {
                            isHaveDev = true;
                            break;
                        }
                    }
                    if (isHaveDev)
                    {
                        isHaveDev = false;
                        continue;
                    }
                    else
                    {
                        curDev = m_DevList[i].m_strDevSN;
                        for (temp5 = 0; temp5 < arrPortMapInfo.Count; temp5++)
                        {
                            // Port map entries are matched here by serial, after stripping the
                            // null padding, not by index.
                            string readSN = new string(arrPortMapInfo.ElementAt(temp5).tszDevSN);
                            readSN = readSN.Replace("\0", "");
                            if (curDev == readSN)
                            {
                                //获取到设备的端口索引
                                m_wHubIndex = arrPortMapInfo.ElementAt(temp5).wHubIndex;
                                m_wPortIndex = arrPortMapInfo.ElementAt(temp5).wPortIndex;
                                arrPortMapInfo.RemoveAt(temp5);
                                m_DevList.RemoveAt(i);
                                arrDeviceSN.Remove(curDev);
                                PulloutUSBDevice(curDev);
                                if (IsMultDebugRunning)
                                {
                                    SettingPortEnv(curDev, m_wPortIndex, false);
                                }
                                else
                                {
                                    switch (m_wPortIndex)
                                    {
                                        case 1:
                                            IsPortOne = false;
                                            break;
                                        case 2:
                                            IsPortTwo = false;
                                            break;
                                        case 3:
                                            IsPortThree = false;
                                            break;
                                        case 4:
                                            IsPortFour = false;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // True means the call ran to the end, whatever was added or removed.
            return true;
        }
        #endregion

        /// <summary>
        /// Handles only device-change messages, and only after a chip is chosen. It picks flag 1 or
        /// 2 from the device count, runs EnumDevice, resets the flag to 0 and marks the message
        /// handled. Exceptions are logged, and every path returns zero.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (WM_DEVICE_CHANGE == msg)//检测Massstorage设备拔插状态 
                {
                    if (chipType.SelectedIndex == -1)
                    {
                        logOutputController.WriteMessage("Chip UnSelected. Please select the chip and try again.");
                        return IntPtr.Zero;
                    }
                    int devnum = 0;
                    //读取当前设备
                    if (!DllDebuggerAPI.DLL_GPL32DownloaderEnumerateDevices())
                        return IntPtr.Zero;

                    devnum = DllDebuggerAPI.DLL_GPL32DownloaderGetDeviceCount();
                    if (devnum > 0)
                    {
                        i32Flag = 1;
                    }
                    else//设备数量小于0
                        i32Flag = 2;

                    EnumDevice();

                    //reset variable
                    this.i32Flag = 0;
                    handled = true;
                }


            }
            catch (Exception exception)
            {
                LOG.Write(exception.ToString());
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// 捕获回掉
        /// </summary>
        private void winSourceInitialized(object sender, EventArgs e)
        {
            // Attaches WndProc to the window's message loop once the handle exists.
            HwndSource hs = PresentationSource.FromVisual(this) as HwndSource;
            if (hs != null)
            {
                hs.AddHook(WndProc);
            }
        }
        /// <summary>
        /// device var refresh
        /// </summary>
        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            // Timer callback marshalled synchronously to the UI thread. It shows the supply
            // voltage text when the port is open and then paints the port lamps. When idle,
            // connected ports are blue and the rest gray; during a run, connected ports alternate
            // green and yellow on each 300 ms tick and the rest stay gray.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    if (usbController != null)
                    {
                        if (usbController.IsPortOpen())
                        {
                            ChannelOneCurrentVoltage.Text = usbController.channelVoltages;
                        }
                    }
                    if (!IsMultDebugRunning)
                    {
                        channelOneE.Fill = IsPortOne ? new SolidColorBrush(Colors.Blue) : new SolidColorBrush(Colors.Gray);
                        channelTwoE.Fill = IsPortTwo ? new SolidColorBrush(Colors.Blue) : new SolidColorBrush(Colors.Gray);
                        channelThreeE.Fill = IsPortThree ? new SolidColorBrush(Colors.Blue) : new SolidColorBrush(Colors.Gray);
                        channelForthE.Fill = IsPortFour ? new SolidColorBrush(Colors.Blue) : new SolidColorBrush(Colors.Gray);
                    }
                    else
                    {

                        if (colorReverse)
                        {
                            if (IsPortOne)
                            {
                                channelOneE.Fill = new SolidColorBrush(Colors.Green);
                            }
                            if (IsPortTwo)
                            {
                                channelTwoE.Fill = new SolidColorBrush(Colors.Green);
                            }
                            if (IsPortThree)
                            {
                                channelThreeE.Fill = new SolidColorBrush(Colors.Green);
                            }
                            if (IsPortFour)
                            {
                                channelForthE.Fill = new SolidColorBrush(Colors.Green);
                            }
                            colorReverse = false;
                        }
                        else
                        {
                            if (IsPortOne)
                            {
                                channelOneE.Fill = new SolidColorBrush(Colors.Yellow);
                            }
                            if (IsPortTwo)
                            {
                                channelTwoE.Fill = new SolidColorBrush(Colors.Yellow);
                            }
                            if (IsPortThree)
                            {
                                channelThreeE.Fill = new SolidColorBrush(Colors.Yellow);
                            }
                            if (IsPortFour)
                            {
                                channelForthE.Fill = new SolidColorBrush(Colors.Yellow);
                            }
                            colorReverse = true;
                        }
                        if (!IsPortOne)
                        {
                            channelOneE.Fill = new SolidColorBrush(Colors.Gray);
                        }
                        if (!IsPortTwo)
                        {
                            channelTwoE.Fill = new SolidColorBrush(Colors.Gray);
                        }
                        if (!IsPortThree)
                        {
                            channelThreeE.Fill = new SolidColorBrush(Colors.Gray);
                        }
                        if (!IsPortFour)
                        {
                            channelForthE.Fill = new SolidColorBrush(Colors.Gray);
                        }
                    }
                }
                catch (Exception exception)
                {
                    LOG.Write(exception.ToString());
                }
            }));
        }

        #region Close Window logic

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Setting isLocked frees the token, so a port thread still polling for it can take it.
            isLocked = true;
            // Closing is allowed only when no test is running (stop is disabled) and the supply
            // switch is off, or when ForceCloseSavingWindow has set isForceExit; otherwise the
            // close is canceled with a message.
            if ((buttonStop.IsEnabled == false && onOffCheckBox.IsChecked != true) || isForceExit)
            {
                if (logOutputController != null)
                {
                    if (logOutputController.logThread != null && logOutputController.logThread.IsAlive)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            logOutputController.ShutdownLogThread();
                        }));
                    }
                }
                // StopTester aborts the readers. The dispatcher thread is then aborted, the
                // settings are saved and the log panel text is appended to ErrInfo.log before the
                // base close runs.
                StopTester();
                m_bStopFlag = false;
                if (timeThread != null)
                {
                    timeThread.Abort();
                    if (timeThread.IsAlive)
                        timeThread.Join();
                }
                SavingStatusForConfig();
                using (StreamWriter sw = new StreamWriter($"{filePath}\\ErrInfo.log", true))
                {
                    if (logOutputController != null)
                    {
                        sw.Write($"Time:\t{System.DateTime.Now.ToString()}\n{logOutputController.GetCurrentString()}\n");
                    }
                }
                base.OnClosing(e);

            }
            else
            {
                System.Windows.MessageBox.Show("Please Stop the testing or Power Controller Button, and then close the App!");
                e.Cancel = true;
            }
        }
        #endregion


        #region Init MultDevice Port Select
        void findPortList()
        {
            // Entry 0 is always "Update" and the system's serial ports follow, so selecting entry
            // 0 reloads the list.
            string[] portNameList = System.IO.Ports.SerialPort.GetPortNames();
            portSelect.Items.Clear();
            portSelect.Items.Add("Update");
            if (portNameList.Length > 0)
            {
                foreach (string str in portNameList)
                {
                    portSelect.Items.Add(str);
                }
            }
        }

        void PortSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            // Choosing "Update" rebuilds the list; the event is marked handled either way.
            if (portSelect.SelectedIndex == 0)
            {
                findPortList();
            }
            e.Handled = true;
        }
        #endregion

        #region init Chip Select
        void InitChipType()
        {
            // Two chip families at indexes 0 and 1 set chipID through InitChipENV. The per-port
            // boxes stay disabled and every port type starts at -1, meaning no selection.
            chipType.Items.Add("8213");
            chipType.Items.Add("8215/8132");
            portOneChipType.IsEnabled = false;
            portTwoChipType.IsEnabled = false;
            portThreeChipType.IsEnabled = false;
            portFourChipType.IsEnabled = false;
            /*init port signed variable*/
            portOneType = -1;
            portTwoType = -1;
            portThreeType = -1;
            portFourType = -1;
        }

        DllDebuggerAPI.S_PreReg WriteData(DllDebuggerAPI.S_PreReg msLogPreReg)
        {
            /*异步写数据到电表*/
            Thread th = new Thread(() => {
                DllDebuggerAPI.DLL_FT8215CmdPassThrough(3, ref msLogPreReg);//4 bytes
            });
            // The pass-through runs on a separate thread and gets 50 ms plus up to one second; if
            // it is still running it is aborted. The lambda captures the parameter variable
            // itself, so the values the call writes through ref are what gets returned.
            th.Start();
            System.Threading.Thread.Sleep(50);
            th.Join(TimeSpan.FromSeconds(1));
            if (th.IsAlive)
            {
                th.Abort();
                th.Join();
            }
            return msLogPreReg;
        }

        bool OverrideDevicesConfig(string lpszDeviceSN, int chipSelection, int port)
        {
            // Selects the device and loads the native configuration for the chosen setup. Setup 0
            // only initializes. Setups 1 and 2 then check communication with up to three retries,
            // read register 0x0001 and require the value 0x02, and read register 0x0088, where a
            // nonzero value is logged but does not fail. Any failed step or exception returns
            // false.
            bool bRet = false;
            switch (chipSelection)
            {
                case 0:
                    bRet = DllDebuggerAPI.DLL_GPL32DownloaderSelectDevice(lpszDeviceSN);
                    if (bRet == false)
                        return false;
                    try
                    {
                        string relativePath = "\\conf\\FT8213Debugger.conf";
                        string absolutePath = Environment.CurrentDirectory + relativePath;
                        string iniPath = Environment.CurrentDirectory + "\\conf\\FT8213Debugger.ini";
                        bRet = DllDebuggerAPI.DLL_GPL32DownloaderInitialize(iniPath, absolutePath, pfnStatusCallback);
                        if (bRet == false)
                        {
                            logOutputController.WriteMessage($"Port{port.ToString()}:8213 Code Initialized Failed.");
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        logOutputController.WriteMessage($"Port{port.ToString()}:8213 Code Initialized Failed.");
                        return false;
                    }
                    logOutputController.WriteMessage($"Port{port.ToString()}:8213 Code Initialized Finished.");
                    return true;
                case 1:
                case 2:
                    string chipName = string.Empty;
                    bRet = DllDebuggerAPI.DLL_GPL32DownloaderSelectDevice(lpszDeviceSN);
                    if (bRet == false)
                        return false;
                    switch (port)
                    {
                        case 1:
                            chipName = portOneChipType.SelectionBoxItem.ToString();
                            break;
                        case 2:
                            chipName = portTwoChipType.SelectionBoxItem.ToString();
                            break;
                        case 3:
                            chipName = portThreeChipType.SelectionBoxItem.ToString();
                            break;
                        case 4:
                            chipName = portFourChipType.SelectionBoxItem.ToString();
                            break;
                        default:
                            break;
                    }
                    try
                    {
                        string relativePath = "\\conf\\FT8132_ft8215Debugger.conf";
                        string iniPath = Environment.CurrentDirectory + "\\conf\\FT8132_ft8215Debugger.ini";
                        string absolutePath = Environment.CurrentDirectory + relativePath;
                        bRet = DllDebuggerAPI.DLL_GPL32DownloaderInitialize(iniPath, absolutePath, pfnStatusCallback);
                        if (bRet == false)
                        {
                            logOutputController.WriteMessage($"Port{port.ToString()}:{chipName} Code Initialized Failed");
                            return false;
                        }

                        DllDebuggerAPI.S_PreReg temSPreReg = new DllDebuggerAPI.S_PreReg();
                        temSPreReg.adwRegAdd = new uint[DllDebuggerAPI.MAX_REG_NUM];
                        temSPreReg.adwRegVal = new uint[DllDebuggerAPI.MAX_REG_NUM];
                        DllDebuggerAPI.S_PreReg msLogPreReg = new DllDebuggerAPI.S_PreReg();
                        msLogPreReg.byRegisterNum = 2;
                        msLogPreReg.adwRegAdd = new uint[DllDebuggerAPI.MAX_REG_NUM];
                        msLogPreReg.adwRegVal = new uint[DllDebuggerAPI.MAX_REG_NUM];
                        /*Init Chip once*/
                        byte optMethodes = 0x04,
                            optPorts = 0x05;
                        bool bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                        msLogPreReg.adwRegVal[0] = 0x04;
                        msLogPreReg.adwRegVal[1] = 0x00;
                        /*判断该端口是否识别到外部电源*/
                        msLogPreReg = WriteData(msLogPreReg);
                        if (msLogPreReg.adwRegVal[0] != 0)
                        {
                            // Up to three retries, four attempts in all; each attempt resets both
                            // values before writing.
                            for (int i = 0; i < 3; i++)
                            {
                                msLogPreReg.adwRegVal[0] = 0x04;
                                msLogPreReg.adwRegVal[1] = 0x00;
                                /*判断该端口是否识别到外部电源*/
                                msLogPreReg = WriteData(msLogPreReg);
                                if (msLogPreReg.adwRegVal[0] == 0)
                                {
                                    break;
                                }
                            }
                            if (msLogPreReg.adwRegVal[0] != 0)
                            {
                                logOutputController.WriteMessage($"Port{port.ToString()}:Communicate with chip {chipName} Failed.");
                                return false;
                            }
                        }
                        temSPreReg.byRegisterNum = 1;
                        temSPreReg.adwRegAdd[0] = 0x0001;//ADDR
                        temSPreReg.adwRegVal[0] = 0x00;//reset
                        optMethodes = 0x13;
                        optPorts = 0x13;
                        bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                        /*判断该端口是否识别到外部电源*/
                        DllDebuggerAPI.DLL_FT8215CmdPassThrough(0, ref temSPreReg);
                        if (temSPreReg.adwRegVal[0] != 0x02)
                        {
                            logOutputController.WriteMessage($"Port{port.ToString()}:Getting {chipName} I2C Address Failed.");
                            return false;
                        }
                        optMethodes = 0x13;
                        optPorts = 0x13;
                        bSetOptType = DllDebuggerAPI.DLL_GPLB32SetOptType(optMethodes, optPorts);
                        temSPreReg.byRegisterNum = 1;
                        temSPreReg.adwRegAdd[0] = 0x0088;//ADDR
                        DllDebuggerAPI.DLL_FT8215CmdPassThrough(0, ref temSPreReg);

                        if (temSPreReg.adwRegVal[0] != 0)
                        {
                            logOutputController.WriteMessage($"Port{port.ToString()}:{chipName} Regist I2C Failed.");
                        }
                    }
                    catch (Exception)
                    {
                        logOutputController.WriteMessage($"Port{port.ToString()}:{chipName} Code Initialized Failed");
                        return false;
                    }
                    logOutputController.WriteMessage($"Port{port.ToString()}:{chipName} Code Initialized Finished.");
                    return true;
            }
            // Any other setup number fails.
            return false;
        }
        void InitChipENV()
        {
            // Clears the register arrays and loads the selected family's layout. Index 0 uses four
            // addresses, 0x00 to 0x03, with chipID 0 and disables the per-port chip boxes. Index 1
            // uses five addresses, chipID 1 and chipOffset 1, and fills each port box with two
            // entries.
            buttomStart.IsEnabled = false;
            for (int i = 0; i < 10; i++)
            {
                mEfuseArr[i] = 0x00;
                mEfuseAdd[i] = 0x00;
            }
            if (chipType.SelectedIndex == 0)
            {
                logOutputController.WriteMessage("Loading 8213 Env");
                mRegLength = 4;
                mEfuseAdd[0] = 0x0;
                mEfuseAdd[1] = 0x1;
                mEfuseAdd[2] = 0x02;
                mEfuseAdd[3] = 0x03;
                chipID = 0;
                mainWindowRunningTitle.Content = "FT8213 EVM GUI";
                chipTypeString = "FT8213";
                portOneChipType.SelectedIndex = -1;
                portTwoChipType.SelectedIndex = -1;
                portThreeChipType.SelectedIndex = -1;
                portFourChipType.SelectedIndex = -1;
                portOneChipType.IsEnabled = false;
                portTwoChipType.IsEnabled = false;
                portThreeChipType.IsEnabled = false;
                portFourChipType.IsEnabled = false;
            }
            if (chipType.SelectedIndex == 1)
            {
                logOutputController.WriteMessage("Loading 8215/8132 Env");

                mRegLength = 5;
                mEfuseAdd[0] = 0x04;
                mEfuseAdd[1] = 0x06;
                mEfuseAdd[2] = 0x02;
                mEfuseAdd[3] = 0x03;
                mEfuseAdd[4] = 0xf2;
                
                chipID = 1;
                chipOffset = 1;
                mainWindowRunningTitle.Content = "FT8215/FT8132 EVM GUI";
                chipTypeString = "Mixed_FT8215_FT8132";
                // Items are cleared before refilling, so switching families repeatedly does not
                // duplicate entries.
                portOneChipType.Items.Clear();
                portTwoChipType.Items.Clear();
                portThreeChipType.Items.Clear();
                portFourChipType.Items.Clear();
                portOneChipType.Items.Add("8215");
                portOneChipType.Items.Add("8132");

                portTwoChipType.Items.Add("8215");
                portTwoChipType.Items.Add("8132");

                portThreeChipType.Items.Add("8215");
                portThreeChipType.Items.Add("8132");

                portFourChipType.Items.Add("8215");
                portFourChipType.Items.Add("8132");
                portOneChipType.IsEnabled = true;
                portTwoChipType.IsEnabled = true;
                portThreeChipType.IsEnabled = true;
                portFourChipType.IsEnabled = true;
            }

        }

        void ChipSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            // Start stays disabled until EnumDevice initializes a device for the new chip.
            buttomStart.IsEnabled = false;
            InitChipENV();
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// 数据
        /// </summary>
        void RotationPosSelective(object sender, MouseButtonEventArgs e)
        {
            // rotationPos and rotationNeg are kept mutually exclusive; EfuseCalculate reads
            // rotationPos on the next push.
            rotationPos.IsChecked = true;
            rotationNeg.IsChecked = false;
            e.Handled = true;
        }

        void RotationNegSelective(object sender, MouseButtonEventArgs e)
        {
            rotationNeg.IsChecked = true;
            rotationPos.IsChecked = false;
            e.Handled = true;
        }

        void DirSwitchEnable(object sender, RoutedEventArgs e)
        {
            rotationPos.IsChecked = true;
            rotationNeg.IsChecked = false;
            e.Handled = true;
        }

        void DirSwitchDisable(object sender, RoutedEventArgs e)
        {
            rotationPos.IsChecked = false;
            rotationNeg.IsChecked = true;
            e.Handled = true;
        }

        void ForbidlenWheel(object sender, MouseWheelEventArgs e)
        {
            // Marks wheel events handled so they go no further.
            e.Handled = true;
        }

        public void OutRangeWriteMessage(string message)
        {
            // Public pass-through to the log panel.
            logOutputController.WriteMessage(message);
        }
        #region function key in program

        void GetKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Enter moves focus to runningEnvSetting and is marked handled.
            if (e.Key == Key.Return)
            {
                runningEnvSetting.Focus();
                e.Handled = true;
            }
        }
        #endregion

        void PortChipSelectChanged(object sender, SelectionChangedEventArgs e)
        {
            /*相关模式下可更改多芯片类型*/
            ComboBox cb = (ComboBox)sender;
            // The port type is the box index plus chipOffset: with offset 1 the first entry gives
            // 1 and the second gives 2, matching the 36- and 44-byte read lengths in
            // SettingPortEnv.
            switch (cb.Name)
            {
                case "portOneChipType":
                    portOneType = cb.SelectedIndex + chipOffset;
                    break;
                case "portTwoChipType":
                    portTwoType = cb.SelectedIndex + chipOffset;
                    break;
                case "portThreeChipType":
                    portThreeType = cb.SelectedIndex + chipOffset;
                    break;
                case "portFourChipType":
                    portFourType = cb.SelectedIndex + chipOffset;
                    break;
            }
        }

        void ReadPowerError(object sender, RoutedEventArgs e)
        {
            // Logs the supply's error readback only when its port is open.
            if (usbController != null && usbController.IsPortOpen())
            {
                logOutputController.WriteMessage($"{usbController.ReadError()}");
            }
            else
            {
                logOutputController.WriteMessage("Readback Fail, Please try again.");
            }
        }

        #region hide window logic
        void HideWindowIsChecked(object sender, RoutedEventArgs e)
        {
            // Checked hides the saving screen for later saves; WindowLoaded sets the same flag
            // from the config.
            isShowSavingScreen = false;
        }

        void HideWinIsUncheck(object sender, RoutedEventArgs e)
        {
            isShowSavingScreen = true;
        }
        #endregion

        /// <summary>
        /// foricive to kill saving thread
        /// </summary>
        void ForceCloseSavingWindow(object sender, RoutedEventArgs e)
        {
            // isForceExit lets OnClosing close even during a test; the screen helper is aborted
            // and the screen closed first.
            isForceExit = true;
            if (savingTH != null)
            {
                savingTH.Abort();
                savingTH.Join(TimeSpan.FromSeconds(10));
            }
            if (sls != null)
            {
                sls.Close();
            }
            this.Close();
        }

        #region Brust_Test
        void skipVoltageDelayLostFocus(object sender, RoutedEventArgs e)
        {
            // Refreshes intStartTime from its box first, then requires the delay in seconds to be
            // below it: with start time 5, a delay of 4.5 is kept and 5 resets to 0.
            StartTime(null, null);
            double vfTemp;
            if (double.TryParse(skipVoltageDelay.Text, out vfTemp))
            {
                if (vfTemp >= intStartTime)
                {
                    skipVoltageDelay.Text = "0";
                    jumpingDelayTime = 0;
                    return;
                }
                skipVoltageDelay.Text = $"{vfTemp}";
                jumpingDelayTime = vfTemp;
            }
            else
            {
                skipVoltageDelay.Text = "0";
                jumpingDelayTime = 0;
            }
        }

        void keepingVoltageLostFocus(object sender, RoutedEventArgs e)
        {
            // Entered in milliseconds, and it must fit in the ON time left after the delay: with
            // start 5 s and delay 2 s, 2999 is kept and 3000 resets to 0. The stored value stays
            // in milliseconds.
            double vfTemp;
            if (double.TryParse(keepingVoltage.Text, out vfTemp))
            {
                double vfTemp2 = vfTemp / 1000.0f;
                if (vfTemp2 >= intStartTime - jumpingDelayTime)
                {
                    keepingVoltage.Text = "0";
                    keepingVoltageTime = 0;
                    return;
                }
                keepingVoltage.Text = $"{vfTemp}";
                keepingVoltageTime = vfTemp;
            }
            else
            {
                keepingVoltage.Text = "0";
                keepingVoltageTime = 0;
            }
        }
        /// <summary>
        /// 设置brust test 是否开启
        /// </summary>
        void BrustTestChecked(object sender, RoutedEventArgs e)
        {
            // Enables the three burst inputs and sets isEnableBrustTest; unchecking reverses both.
            skipVoltageDelay.IsEnabled = true;
            keepingVoltage.IsEnabled = true;
            jumpingVoltage.IsEnabled = true;
            isEnableBrustTest = true;
        }
        void BrustTestUnchecked(object sender, RoutedEventArgs e)
        {
            skipVoltageDelay.IsEnabled = false;
            keepingVoltage.IsEnabled = false;
            jumpingVoltage.IsEnabled = false;
            isEnableBrustTest = false;
        }
        /// <summary>
        /// 设置跳转电压值
        /// </summary>
        void jumpingVoltageLostFocus(object sender, RoutedEventArgs e)
        {
            // Accepts values above 0 up to 30; anything else, including unparsable text, becomes
            // 6.
            double result;
            if (double.TryParse(jumpingVoltage.Text, out result))
            {
                if (result > 30.0f || result <= 0.0f)
                {
                    jumpingVoltage.Text = $"6";
                    jumpVoltageForTest = 6.0f;
                }
                else
                {
                    jumpingVoltage.Text = $"{result}";
                    jumpVoltageForTest = result;
                }
            }
            else
            {
                jumpingVoltage.Text = $"6";
                jumpVoltageForTest = 6.0f;
            }
        }
        #endregion
    }
}

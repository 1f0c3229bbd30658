/*
 * Drives a serial-attached power supply with text commands. OnInitUSBConnect probes every serial
 * port, or only DirectOpenPort, through FindRightPort. It reopens the first port that answers,
 * switches the supply to remote control, sends a 9 voltage setting with output on, and starts a
 * background loop that stores the output-voltage reply in channelVoltages. Each command shares the
 * port with that loop by holding portLock for its whole exchange, and it builds its text in the
 * shared channelChange buffer, emptying it before the lock is released. OnCloseUSBConnect stops
 * the loop, returns the supply to local control and releases the port.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;


namespace FT8XXXOnOffTester
{

    public class USBController
    {
        private SerialPort currentPort;
        private BackgroundWorker realtimeVoltageBackgroundWorker;

        /// <summary>
        /// Held by the poller and by every command for the whole of its exchange on the port, so
        /// their writes and replies never mix.
        /// </summary>
        private readonly object portLock = new object();

        /// <summary>
        /// When false, the poller still takes the lock each cycle but skips its query. The output
        /// and error commands clear it for their exchange and set it back afterwards, including
        /// after a failure.
        /// </summary>
        public bool isAllowToReadVolute;

        /// <summary>
        /// Incremented by every failed command or poll. The poller resets it to 0 once it passes
        /// 12, so it cycles from 0 to 13.
        /// </summary>
        private int errorTimes;

        private string readMessage = string.Empty;

        /// <summary>
        /// Returned by reference through channelStates, so callers share this three-element array
        /// and can change it.
        /// </summary>
        private bool[] channelState = new bool[3];

        /// <summary>
        /// Raw reply line of the last successful voltage query; a failed poll leaves the previous
        /// value in place.
        /// </summary>
        private string channelVoltage = string.Empty;

        /// <summary>
        /// Set once the supply's port is reopened and cleared on close. The output commands and
        /// IsPortOpen require it together with a non-null currentPort.
        /// </summary>
        private bool powerPortFound = false;

        /// <summary>
        /// When true, closing the connection first switches the output off before handing the
        /// supply back to local control.
        /// </summary>
        private bool autoShutdown = true;

        /// <summary>
        /// An empty name makes OnInitUSBConnect scan every port; any other value limits the probe
        /// to that port.
        /// </summary>
        private string _directOpenPort;

        public bool AutoShutdown
        {
            get { return autoShutdown; }
            set { autoShutdown = value; }
        }

        System.Text.StringBuilder channelChange = new System.Text.StringBuilder();
        System.Text.StringBuilder filePath = new System.Text.StringBuilder();

        public string DirectOpenPort
        {
            get { return _directOpenPort; }
            set { _directOpenPort = value; }
        }

        public string wr_data
        {
            set
            {
                readMessage = value;
            }
            get
            {
                return readMessage;
            }
        }
        public string channelVoltages
        {
            get
            {
                return channelVoltage;
            }
        }
        public bool[] channelStates
        {
            get
            {
                return channelState;
            }
        }

        public USBController()
        {
            // OnInitUSBConnect reads DirectOpenPort.Length, so the value must not be null.
            if (DirectOpenPort == null)
            {
                DirectOpenPort = "";
            }
            isAllowToReadVolute = true;
            errorTimes = 0;
        }
        /// <summary>
        /// 实时读取电源的输出电压
        /// </summary>
        private void getRealtimeChannelVoltage()
        {
            // Called only from the poller while it holds portLock. The query is written, 100 ms
            // pass, and then ReadLine waits up to the 150 ms read timeout. channelChange is
            // emptied on both paths so the next command starts from an empty buffer.
            try
            {
                // A late reply to an earlier query is dropped, so the next line read answers this
                // one. Commands already written are left to go out.
                currentPort.DiscardInBuffer();
                channelChange.Append("SOUR:VOLT?\n ;");
                currentPort.Write(channelChange.ToString());
                Thread.Sleep(100);
                channelVoltage = currentPort.ReadLine();
                channelChange.Remove(0, channelChange.Length);
            }
            catch (Exception ex)
            {
                channelChange.Remove(0, channelChange.Length);
                errorTimes++;
                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                {
                    logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                }
            }
        }
        /// <summary>
        /// 实时读取电源的输出电压，实际上就是打开电源连接
        /// </summary>
        public bool OnInitUSBConnect()
        {
            // Returns true once a supply has been reopened and set up, and false when no port
            // answered. On an exception it returns openPortOK, which is already true if the
            // failure came after the reopen, for example while writing the voltage command or
            // starting the poller.
            bool openPortOK = false;
            int portNamesNum = 0;
            channelChange.Capacity = 60;
            filePath.Capacity = 100;
            // Clearing first stops repeated calls from stacking paths, which would otherwise give
            // C:\App\logC:\App\log.
            filePath.Remove(0, filePath.Length);
            filePath.Append(string.Format("{0:s}log", AppDomain.CurrentDomain.BaseDirectory));

            try
            {
                List<SerialPort> portLists = new List<SerialPort>();
                string[] portnames = SerialPort.GetPortNames();
                portNamesNum = portnames.Length;
                if (DirectOpenPort.Length == 0)
                {
                    foreach (string p in portnames)
                    {
                        FindRightPort fdp = new FindRightPort(p);
                        fdp.StartFinding();
                        // A failed probe adds null, so the list has one entry per probed port and
                        // the loop below skips the nulls.
                        portLists.Add(fdp.foundPort);
                    }

                }
                else
                {
                    FindRightPort fdp = new FindRightPort(DirectOpenPort);
                    fdp.StartFinding();
                    portLists.Add(fdp.foundPort);
                }

                foreach (SerialPort serialPort in portLists)
                {

                    if (serialPort != null)
                    {
                        // The probe left this port open. It is closed, given 150 ms, and reopened
                        // as a new SerialPort that this class owns.
                        serialPort.Close();
                        Thread.Sleep(150);
                        currentPort = new SerialPort(serialPort.PortName);
                        currentPort.Open();
                        currentPort.DiscardOutBuffer();
                        // This write runs before any timeout is set, so it uses the SerialPort
                        // default, which never times out.
                        currentPort.Write("SYST:REM\n ; ");
                        powerPortFound = true;
                        openPortOK = true;

                        channelChange.Append("SOUR:VOLT 9\n ; OUTP 1\n ;");
                        currentPort.WriteTimeout = 150;
                        // A supply that stops answering fails the read instead of blocking it.
                        currentPort.ReadTimeout = 150;
                        currentPort.Write(channelChange.ToString());
                        channelChange.Remove(0, channelChange.Length);

                        // The poller starts once the start-up commands are written.
                        this.realtimeVoltageBackgroundWorker = new BackgroundWorker();
                        this.realtimeVoltageBackgroundWorker.DoWork += realtimeVoltageBackgroundWorker_DoWork;
                        this.realtimeVoltageBackgroundWorker.WorkerSupportsCancellation = true;
                        this.realtimeVoltageBackgroundWorker.RunWorkerAsync();

                        portnames = null;

                        // Only the first supply found is used. The other ports the scan found are
                        // closed.
                        portLists.ForEach(foundPort => foundPort?.Close());
                        return true;
                    }

                }
                portLists.Clear();
                return false;
            }
            catch (Exception exc)
            {

                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                {
                    logFile.Write("Time:\t" + DateTime.Now.ToString() + "\nFinding Ports Number:\t" + portNamesNum.ToString() + "\n" + exc.ToString() + "\n");
                }
            }
            return openPortOK;
        }

        /// <summary>
        /// 后台运行线程，负责实时读取电源的输出电压
        /// </summary>

        private void realtimeVoltageBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Sleeping outside the lock lets waiting commands take the port between polls; with
            // the 100 ms wait inside the query, a cycle lasts at least 500 ms. Cancellation is
            // checked inside the lock before any port access, so after OnCloseUSBConnect nulls
            // currentPort the loop exits without touching it.
            while (true)
            {
                try
                {
                    lock (portLock)
                    {
                        if (realtimeVoltageBackgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        if (errorTimes > 12)
                        {
                            errorTimes = 0;
                        }

                        if (isAllowToReadVolute)
                        {
                            getRealtimeChannelVoltage();
                        }
                    }

                }
                catch (Exception ex)
                {
                    errorTimes++;
                    using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                    {
                        logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                    }
                }
                Thread.Sleep(400);
            }
        }

        /// <summary>
        /// 打开电源输出
        /// </summary>
        public void TurnOnPowerOutput()
        {
            // Cleared before waiting on the lock. The poller may be mid-query, and this command
            // waits for that exchange to end.
            isAllowToReadVolute = false;
            try
            {
                lock (portLock)
                {
                    // Without a connected supply, nothing is sent and nothing is reported.
                    if (currentPort != null && powerPortFound)
                    {
                        channelChange.Append("SOUR:OUTP 1 \n ;");
                        currentPort.Write(channelChange.ToString());
                        channelChange.Remove(0, channelChange.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                errorTimes++;
                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                {
                    logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                }
            }
            // Restored after the catch as well, so a failed write does not leave polling switched
            // off.
            isAllowToReadVolute = true;
        }


        /// <summary>
        /// 关闭电源输出
        /// </summary>
        public void TurnOffPowerOutput()
        {
            isAllowToReadVolute = false;
            try
            {
                lock (portLock)
                {
                    if(currentPort != null && powerPortFound)
                    {
                        channelChange.Append("SOUR:OUTP 0 \n ;");
                        currentPort.Write(channelChange.ToString());
                        channelChange.Remove(0, channelChange.Length);
                    }
                }

            }
            catch (Exception ex)
            {
                errorTimes++;
                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                {
                    logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                }
            }

            isAllowToReadVolute = true;
        }
        /// <summary>
        /// 关闭电源程序通信连接
        /// </summary>
        public void OnCloseUSBConnect()
        {
            // Holding the lock lets an in-progress poll finish first. CancelAsync only requests a
            // stop; the loop ends at its own next check.
            lock (portLock)
            {
                try
                {
                    // Drops command bytes not yet sent, so the optional output-off and the
                    // local-control command go out next.
                    currentPort.DiscardOutBuffer();
                    if (autoShutdown)
                    {
                        channelChange.Append("SOUR:OUTP 0 \n ;");
                        currentPort.Write(channelChange.ToString());
                        channelChange.Remove(0, channelChange.Length);
                    }
                    currentPort.Write("SYST:LOC \n ;");
                    powerPortFound = false;
                    realtimeVoltageBackgroundWorker.CancelAsync();
                    realtimeVoltageBackgroundWorker.Dispose();
                    if (currentPort != null)
                    {
                        currentPort.Close();
                    }
                    currentPort = null;

                }
                catch (Exception ex)
                {

                    // Reached, for example, when close runs before a successful connect:
                    // currentPort is null and the first port call throws. The null check covers a
                    // poller that was never created.
                    powerPortFound = false;
                    errorTimes++;
                    if (realtimeVoltageBackgroundWorker != null)
                    {
                        realtimeVoltageBackgroundWorker.CancelAsync();
                        realtimeVoltageBackgroundWorker.Dispose();
                    }
                    if (currentPort != null)
                    {
                        currentPort.Close();
                    }
                    currentPort = null;
                    using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                    {
                        logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                    }

                }
            }
        }
        /// <summary>
        /// 读取电源错误
        /// </summary>
        public string ReadError()
        {
            // Returns the supply's error line if there is one, a fixed Chinese message meaning no
            // error was found otherwise, and the exception text on failure. All three reach
            // callers as plain strings.
            string errorMessage = "";

            try
            {
                lock (portLock)
                {
                    isAllowToReadVolute = false;
                    currentPort.DiscardOutBuffer();
                    currentPort.Write("SYST:ERR?\n ;");
                    Thread.Sleep(50);
                    errorMessage = currentPort.ReadLine().ToString();
                    Thread.Sleep(50);
                    // The comparison is exact. ReadLine strips only its "\n" NewLine, so any other
                    // difference, such as a trailing carriage return, is logged and returned as an
                    // error.
                    if ((errorMessage.Length != 0) && (errorMessage != "0, \"No error\""))
                    {
                        using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                        {
                            logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + errorMessage + "\n");
                        }
                        isAllowToReadVolute = true;
                        return errorMessage;
                    }
                    isAllowToReadVolute = true;
                    return ("未查询到错误");
                }
            }
            catch (Exception ex)
            {
                errorTimes++;
                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                {
                    logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                }
                errorMessage = ex.ToString();
            }

            isAllowToReadVolute = true;
            return errorMessage;
        }
        /// <summary>
        /// 改变电源输出电压
        /// </summary>
        /// <param name="voltageString">需要的电压字符串</param>
        public bool OnAllChannelVoltageChange(string voltageString)
        {
            // Sends the voltage and output-on in one write and reads no reply. For "12.5" the text
            // is SOUR:VOLT 12.5 \n ; OUTP 1 \n ;. Returns false when the value is rejected or the
            // write fails.
            try
            {
                // Rejecting ';', line feed and carriage return keeps the value from ending the
                // command and adding another. A null value passes and formats as an empty voltage.
                if (voltageString != null && voltageString.IndexOfAny(new[] { ';', '\n', '\r' }) >= 0)
                {
                    return false;
                }
                lock (portLock)
                {
                    channelChange.Append(string.Format("SOUR:VOLT {0} \n ; OUTP 1 \n ;", voltageString));
                    // This timeout stays on the port for every later write, not just this one.
                    currentPort.WriteTimeout = 120;
                    currentPort.Write(channelChange.ToString());
                    channelChange.Remove(0, channelChange.Length);
                }

            }
            catch (Exception ex)
            {
                errorTimes++;
                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                {
                    logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                }
                return false;

            }

            return true;

        }

        /// <summary>
        /// Checks only the two fields. It does not query SerialPort.IsOpen or the supply itself.
        /// </summary>
        public bool IsPortOpen()
        {
            if ((currentPort != null) && powerPortFound)
            {
                return true;
            }
            return false;
        }
    }
}

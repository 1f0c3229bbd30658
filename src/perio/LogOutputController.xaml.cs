using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Controls;

namespace FT8XXXOnOffTester.perio
{
    /// <summary>
    /// Read-only log panel. Lines may be written from any thread; logThread moves them onto the
    /// panel through the dispatcher without ever waiting on the UI thread.
    /// </summary>
    public partial class LogOutputController : UserControl
    {
        /// <summary>
        /// Moves written lines onto the panel until ShutdownLogThread.
        /// </summary>
        public Thread logThread;

        private readonly object lockObject = new object();
        /// <summary>
        /// Every line written since the last clear.
        /// </summary>
        private readonly StringBuilder currentString = new StringBuilder();
        /// <summary>
        /// Lines written but not yet on the panel.
        /// </summary>
        private readonly Queue<string> pendingLines = new Queue<string>();
        private readonly AutoResetEvent lineWritten = new AutoResetEvent(false);
        /// <summary>
        /// Counts the clears, so lines taken before a clear are not shown after it.
        /// </summary>
        private int clearTimes = 0;
        private volatile bool isLogRunning = true;

        public LogOutputController()
        {
            InitializeComponent();
            logThread = new Thread(MoveLinesToPanel);
            logThread.IsBackground = true;
            logThread.Start();
        }

        /// <summary>
        /// Adds a time-stamped line; safe from any thread.
        /// </summary>
        public void WriteMessage(string message)
        {
            string line = $"{DateTime.Now.ToString()}\t{message}\n";
            lock (lockObject)
            {
                currentString.Append(line);
                pendingLines.Enqueue(line);
            }
            lineWritten.Set();
        }

        /// <summary>
        /// Empties the panel and the lines kept; called on the UI thread.
        /// </summary>
        public void ClearOutputLog()
        {
            lock (lockObject)
            {
                currentString.Clear();
                pendingLines.Clear();
                clearTimes++;
            }
            outputLogText.Clear();
        }

        /// <summary>
        /// Every line written since the last clear, shown yet or not.
        /// </summary>
        public string GetCurrentString()
        {
            lock (lockObject)
            {
                return currentString.ToString();
            }
        }

        /// <summary>
        /// Ends logThread and waits for it; the thread only posts to the UI thread, so this may be
        /// called on it.
        /// </summary>
        public void ShutdownLogThread()
        {
            isLogRunning = false;
            lineWritten.Set();
            logThread.Join();
        }

        private void MoveLinesToPanel()
        {
            while (isLogRunning)
            {
                lineWritten.WaitOne(200);
                string lines;
                int takenClearTimes;
                lock (lockObject)
                {
                    if (pendingLines.Count == 0)
                    {
                        continue;
                    }
                    lines = string.Concat(pendingLines);
                    pendingLines.Clear();
                    takenClearTimes = clearTimes;
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (takenClearTimes == clearTimes)
                    {
                        outputLogText.AppendText(lines);
                        outputLogText.ScrollToEnd();
                    }
                }));
            }
        }
    }
}

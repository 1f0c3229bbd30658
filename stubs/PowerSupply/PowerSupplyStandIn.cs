// Stand-in for the programmable power supply that USBController drives over a serial port. It is
// not the device: it serves the SCPI commands the program sends, on a Linux pseudo-terminal whose
// slave path a test gives to USBController as its port.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FT8XXXOnOffTester.Stubs
{
    /// <summary>
    /// A power supply on a pseudo-terminal. It serves on a background thread until disposed, also
    /// while the port is closed and opened again.
    /// </summary>
    public sealed class PowerSupplyStandIn : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern int poll(ref PollFd fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)]
        private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)]
        private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;

        private readonly int masterFd;
        private readonly Thread serveThread;
        private volatile bool isServing = true;
        private readonly object stateLock = new object();
        private readonly Queue<string> errors = new Queue<string>();
        private bool remote;
        private double voltage;
        private bool output;
        private int voltageQueries;

        public PowerSupplyStandIn()
        {
            masterFd = posix_openpt(O_RDWR | O_NOCTTY);
            if (masterFd < 0 || grantpt(masterFd) != 0 || unlockpt(masterFd) != 0)
            {
                throw new InvalidOperationException($"No pseudo-terminal: errno {Marshal.GetLastWin32Error()}");
            }
            PortName = Marshal.PtrToStringAnsi(ptsname(masterFd));
            serveThread = new Thread(Serve) { IsBackground = true };
            serveThread.Start();
        }

        /// <summary>
        /// The slave's path, to be opened as the supply's serial port.
        /// </summary>
        public string PortName { get; }

        public bool Remote => ReadState(() => remote);
        public double Voltage => ReadState(() => voltage);
        public bool Output => ReadState(() => output);
        /// <summary>
        /// How many voltage queries have been answered.
        /// </summary>
        public int VoltageQueries => ReadState(() => voltageQueries);
        /// <summary>
        /// While set, queries are taken and counted but not answered, as by a supply that has
        /// stopped talking.
        /// </summary>
        public bool Silent { get; set; }

        private T ReadState<T>(Func<T> read)
        {
            lock (stateLock)
            {
                return read();
            }
        }

        private void Serve()
        {
            byte[] buffer = new byte[256];
            StringBuilder received = new StringBuilder();
            PollFd pollFd = new PollFd { fd = masterFd, events = POLLIN };
            while (isServing)
            {
                pollFd.revents = 0;
                int ready = poll(ref pollFd, 1, 100);
                nint count = (ready > 0 && (pollFd.revents & POLLIN) != 0) ? read(masterFd, buffer, buffer.Length) : 0;
                if (count <= 0)
                {
                    // No one holds the slave open (reads fail then), or nothing came.
                    if (ready != 0)
                    {
                        Thread.Sleep(10);
                    }
                    continue;
                }
                received.Append(Encoding.ASCII.GetString(buffer, 0, (int)count));
                string text = received.ToString();
                int end = text.LastIndexOfAny(new[] { '\n', ';' });
                if (end < 0)
                {
                    continue;
                }
                received.Remove(0, end + 1);
                foreach (string command in text.Substring(0, end).Split('\n', ';'))
                {
                    string trimmed = command.Trim();
                    if (trimmed.Length > 0)
                    {
                        string answer = Execute(trimmed);
                        if (answer != null && !Silent)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(answer + "\n");
                            write(masterFd, bytes, bytes.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one command; returns the answer of a query, or null.
        /// </summary>
        private string Execute(string command)
        {
            int space = command.IndexOf(' ');
            string header = (space < 0 ? command : command.Substring(0, space)).ToUpperInvariant();
            string argument = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
            lock (stateLock)
            {
                // Only these short-form headers are known in this stub, so a long form such as
                // SOURce:VOLTage gives -113 here, while SCPI accepts long forms.
                switch (header)
                {
                    case "SYST:VERS?":
                        return "1999.0";
                    case "SYST:REM":
                        remote = true;
                        return null;
                    case "SYST:LOC":
                        remote = false;
                        return null;
                    case "SOUR:VOLT?":
                        voltageQueries++;
                        return voltage.ToString("F3", CultureInfo.InvariantCulture);
                    case "SYST:ERR?":
                        return errors.Count > 0 ? errors.Dequeue() : "0, \"No error\"";
                    case "SOUR:VOLT":
                    case "OUTP":
                    case "SOUR:OUTP":
                        if (!remote)
                        {
                            errors.Enqueue("-221, \"Settings conflict\"");
                            return null;
                        }
                        // A switch argument must be a number in this stub: ON or OFF, which SCPI
                        // accepts for a boolean, gives -104 here.
                        if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        {
                            errors.Enqueue("-104, \"Data type error\"");
                        }
                        else if (header != "SOUR:VOLT")
                        {
                            output = value != 0;
                        }
                        else if (value < 0 || value > 30)
                        {
                            errors.Enqueue("-222, \"Data out of range\"");
                        }
                        else
                        {
                            voltage = value;
                        }
                        return null;
                    default:
                        errors.Enqueue("-113, \"Undefined header\"");
                        return null;
                }
            }
        }

        public void Dispose()
        {
            isServing = false;
            serveThread.Join();
            close(masterFd);
        }
    }
}

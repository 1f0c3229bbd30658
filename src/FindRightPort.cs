/*
 * Probes one serial port for a responding instrument: it opens the named port, sends a version
 * query and waits briefly for one reply line. StartFinding leaves the port open in foundPort when
 * a non-empty line comes back; otherwise foundPort is null and the port is closed. Failures are
 * appended to ErrInfo.log in the log folder under the application's base directory.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
namespace FT8XXXOnOffTester
{
    public class FindRightPort
    {
        private string _portName;
        private SerialPort currentPort;
        public SerialPort foundPort;
        System.Text.StringBuilder filePath = new System.Text.StringBuilder();

        public FindRightPort(string portName)
        {
            _portName = portName;
            filePath.Capacity = 100;
            // A base directory of C:\App\ gives C:\App\log. That folder must already exist,
            // because StreamWriter does not create directories.
            filePath.Append(string.Format("{0:s}log", AppDomain.CurrentDomain.BaseDirectory));        
        }
        public string PortName
        {     
            set
            {
                _portName = value;
            }
        }

        public void StartFinding()
        {
            // foundPort is null unless the port both opened and answered.
            foundPort = VertifyPort();
        }

        private SerialPort VertifyPort()
        {   

            int replyLength;
            string currentIdentifier;


            try
            {
                currentPort = new SerialPort(_portName);
                if (currentPort != null)
                {
                    currentPort.Open();
                }
                if (!currentPort.IsOpen)
                {
                    currentPort = null;
                    return null;
                }
                // With 150 ms timeouts, a silent port makes ReadLine throw TimeoutException
                // instead of blocking. ReadLine waits for the default "\n" terminator.
                currentPort.WriteTimeout = 150;
                currentPort.ReadTimeout = 150;
                replyLength = 0;
                try
                {
                    currentPort.Write("SYST:VERS?\n ;");
                    currentIdentifier = currentPort.ReadLine();
                    replyLength = currentIdentifier.Length;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(150);
                    currentPort.Close();

                    using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                    {
                        logFile.Write("Time:\t" + DateTime.Now.ToString() + "\nCurrent Port Name is:\t" + currentPort.PortName + "\n" + ex.ToString() + "\n");
                    }
                }
                // Also reached after the inner catch with replyLength still 0. An empty reply line
                // counts as no answer, so the port is closed and null is returned.
                if (replyLength > 0)
                {
                    return currentPort;
                }
                currentPort.Close();

            }
            catch (Exception ex)
            {
                using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(filePath + @"\ErrInfo.log", true))
                {
                    logFile.Write("Time:\t" + DateTime.Now.ToString() + "\n" + ex.ToString() + "\n");
                }

            }
            return null;
        }
        

    }
}

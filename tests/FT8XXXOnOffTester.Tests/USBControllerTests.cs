/*
 * Drives USBController against a PowerSupplyStandIn on a pseudo-terminal. Each test gets a new
 * supply and a controller whose DirectOpenPort is the supply's slave path. Most tests connect with
 * the controller's voltage reader paused through isAllowToReadVolute, then check the supply's
 * state, the controller's reading or the text of ReadError. WaitFor polls such checks.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using FT8XXXOnOffTester.Stubs;
using Xunit;

namespace FT8XXXOnOffTester.Tests
{
    public class USBControllerTests : IDisposable
    {
        private readonly PowerSupplyStandIn supply = new PowerSupplyStandIn();
        private readonly USBController controller = new USBController();

        public USBControllerTests()
        {
            controller.DirectOpenPort = supply.PortName;
        }

        /// <summary>
        /// xunit calls this after each test; the port is closed before the supply stops serving.
        /// </summary>
        public void Dispose()
        {
            if (controller.IsPortOpen())
            {
                controller.OnCloseUSBConnect();
            }
            supply.Dispose();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Checks every 20 ms and fails the test after 15 seconds.
            DateTime limit = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.Now < limit, "timed out");
                Thread.Sleep(20);
            }
        }

        private double Reading()
        {
            // -1 stands for a reading that is not a number.
            return double.TryParse(controller.channelVoltages, NumberStyles.Float, CultureInfo.InvariantCulture, out double volts) ? volts : -1;
        }

        /// <summary>
        /// Power On, outside xunit's synchronization context: that would wait at the test's end for
        /// the controller's reader, a background worker that never ends by itself.
        /// </summary>
        private bool Connect()
        {
            SynchronizationContext testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return controller.OnInitUSBConnect();
            }
            finally
            {
                // Restored in finally, so the test's context returns even when OnInitUSBConnect
                // throws.
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
        }

        /// <summary>
        /// Power On with the reader paused, so no reading is left unread in the port.
        /// </summary>
        private void ConnectPaused()
        {
            controller.isAllowToReadVolute = false;
            Assert.True(Connect());
            // Power On is taken as done once the supply's output is on.
            WaitFor(() => supply.Output);
        }

        /// <summary>
        /// Pauses the reader and waits until its queries stop, the last one answered and read.
        /// </summary>
        private void PauseReader()
        {
            controller.isAllowToReadVolute = false;
            // Trace: each change of the query count restarts the quiet period; one second without
            // a new query ends the wait.
            int queries = supply.VoltageQueries;
            DateTime quietSince = DateTime.Now;
            WaitFor(() =>
            {
                if (supply.VoltageQueries != queries)
                {
                    queries = supply.VoltageQueries;
                    quietSince = DateTime.Now;
                }
                return DateTime.Now - quietSince > TimeSpan.FromSeconds(1);
            });
        }

        [Fact]
        public void PowerOnTakesTheSupplyRemoteAtNineVoltsWithOutputOn()
        {
            ConnectPaused();

            Assert.True(controller.IsPortOpen());
            Assert.True(supply.Remote);
            // Power On is expected to set 9 V before switching the output on.
            Assert.Equal(9, supply.Voltage);
            controller.isAllowToReadVolute = true;
            WaitFor(() => Reading() == 9);
        }

        [Fact]
        public void VoltageChangeMovesSupplyAndReadingAndRefusesACommandSeparator()
        {
            ConnectPaused();

            Assert.True(controller.OnAllChannelVoltageChange("12"));
            WaitFor(() => supply.Voltage == 12);
            controller.isAllowToReadVolute = true;
            WaitFor(() => Reading() == 12);

            int queries = supply.VoltageQueries;
            // The ';' would split the text into two commands at the supply, so the controller must
            // refuse it and return false.
            Assert.False(controller.OnAllChannelVoltageChange("5 ; SOUR:VOLT 3"));
            // The second query from now was sent after the refused value.
            WaitFor(() => supply.VoltageQueries > queries + 1);
            // Had the text been sent, the supply would have moved to 5 V and then to 3 V.
            Assert.Equal(12, supply.Voltage);
        }

        [Fact]
        public void ReadErrorGivesNoErrorThenTheSupplysRefusal()
        {
            ConnectPaused();
            // The controller's message when the supply reports no error.
            Assert.Equal("未查询到错误", controller.ReadError());

            // The reader is paused first, so no voltage reply is waiting when the error is
            // queried.
            PauseReader();
            // The controller accepts 45, but the supply's limit is 30 V, so it queues an
            // out-of-range error.
            Assert.True(controller.OnAllChannelVoltageChange("45"));
            Assert.Equal("-222, \"Data out of range\"", controller.ReadError());
            // The refused value leaves the supply at 9 V.
            Assert.Equal(9, supply.Voltage);
        }

        [Fact]
        public void OutputSwitchesOffAndOn()
        {
            ConnectPaused();

            controller.TurnOffPowerOutput();
            WaitFor(() => !supply.Output);
            // The reader is paused again, and its queries are let end, before the output is
            // switched back on.
            PauseReader();
            controller.TurnOnPowerOutput();
            WaitFor(() => supply.Output);
        }

        [Fact]
        public void PowerOffWithAutoShutdownTurnsOutputOffAndSupplyLocal()
        {
            ConnectPaused();
            // With AutoShutdown set, Power Off is expected to switch the output off and give the
            // supply back to local control.
            controller.AutoShutdown = true;

            controller.OnCloseUSBConnect();

            Assert.False(controller.IsPortOpen());
            WaitFor(() => !supply.Output && !supply.Remote);
        }

        [Fact]
        public void ErrorQueriesWhileTheReaderPollsGetTheirOwnReplies()
        {
            // Here the reader keeps polling, so error queries and voltage queries share the port.
            Assert.True(Connect());
            WaitFor(() => supply.Remote && supply.Voltage == 9 && supply.Output);

            for (int query = 0; query < 20; query++)
            {
                // Each query must get its own no-error reply, never a voltage answer meant for the
                // reader.
                Assert.Equal("未查询到错误", controller.ReadError());
                // Each query meets the reader at another point of its poll.
                Thread.Sleep(130);
            }
            // The reader still reads 9 V after the queries.
            WaitFor(() => Reading() == 9);
        }

        [Fact]
        public void ReadErrorFromASupplyThatStoppedAnsweringReturns()
        {
            ConnectPaused();
            // While Silent, the supply takes queries but answers none.
            supply.Silent = true;

            // ReadError runs on another task, so a call that blocks fails the assertion below
            // instead of hanging the test.
            Task<string> query = Task.Run(controller.ReadError);

            Assert.True(query.Wait(TimeSpan.FromSeconds(5)), "ReadError blocked");
            // The result is expected to carry the TimeoutException text.
            Assert.Contains("TimeoutException", query.Result);
        }

        [Fact]
        public void PortThatIsNoSupplyIsNotOpened()
        {
            // /dev/null never answers as a supply does.
            controller.DirectOpenPort = "/dev/null";

            // Power On must then report failure and leave the port closed.
            Assert.False(Connect());
            Assert.False(controller.IsPortOpen());
        }
    }
}

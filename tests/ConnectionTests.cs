using System.Collections.Generic;
using BelveNex.SMC.Managers;
using Xunit;

namespace BelveNex.SMC.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectingRaisesAddedAndEstablished()
        {
            using (StandIn standIn = new StandIn(false))
            {
                List<string> raised = new List<string>();
                standIn.Manager.ConnectionAdded += id => { lock (raised) raised.Add("Added"); };
                standIn.Manager.ConnectionEstablished += id => { lock (raised) raised.Add("Established"); };
                standIn.Manager.CreateAndOpenNewConnection("localhost:" + standIn.Port, StandIn.User, StandIn.Password);
                StandIn.Until(() => { lock (raised) return raised.Contains("Established"); }, "ConnectionEstablished");
                Assert.Contains("Added", raised);
            }
        }

        [Fact]
        public void ConnectingWhereNothingListensRaisesFailed()
        {
            using (StandIn standIn = new StandIn(false))
            {
                bool failed = false;
                standIn.Manager.ConnectionFailed += id => failed = true;
                standIn.Manager.CreateAndOpenNewConnection("localhost:" + StandIn.FreePort(), StandIn.User, StandIn.Password);
                StandIn.Until(() => failed, "ConnectionFailed");
            }
        }
    }
}

/*
 * Checks that OperationManager raises ConnectionFailed when it connects to a free local port where
 * nothing listens, using a StandIn created with false.
 */
using System.Collections.Generic;
using BelveNex.SMC.Managers;
using Xunit;

namespace BelveNex.SMC.Tests
{
    public class ConnectionTests
    {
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

using System;
using System.Globalization;
using System.Threading;
using Torpeedo.Habbo_Hotel.Sessions;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Net;
using Xunit;

namespace Torpeedo.Tests
{
    public class CoreTests
    {
        [Fact]
        public void CN_GetsTheSettings()
        {
            using (Client Client = new Client())
            {
                Assert.Equal("QBHHIIKHJIPAHQAdd-MM-yyyySA\x02PBhotel-co.ukQB", Client.Ask("CN", "", "DA"));
            }
        }
    }
}

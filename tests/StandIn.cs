using System;
using System.IO;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk;
using Xunit;

// KabalaBase holds one Access per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace kabala.tests
{
    /// <summary>
    /// The server stand-in on a free loopback port with a temporary root: space "docs" with
    /// readme.txt and sub/, and an empty space "photos".
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "kabala-root-" + KStringTools.randomId());
        public readonly KabalaServer.Server Server;

        public StandIn()
        {
            Directory.CreateDirectory(Root + "/docs/sub");
            Directory.CreateDirectory(Root + "/photos");
            File.WriteAllText(Root + "/docs/readme.txt", "hello docs");
            Server = new KabalaServer.Server(Loopback.FreePort(), Root, AppDomain.CurrentDomain.BaseDirectory + "/users.json");
        }

        /// <summary>Logs in and sets the returned Access, as an SDK caller does.</summary>
        public Access Login(string userid, string password)
        {
            Access access = ResponseJSON.toData<Access>(DriverManage.login(Server.Url, userid, password, null));
            KabalaConfig.setaccess(Server.Url, access);
            return access;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}

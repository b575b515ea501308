/*
 * Drives the SDK against a StandIn server on a loopback port and checks results both through the
 * API and directly on disk through Disk. xUnit builds a new instance per test, so each test gets a
 * fresh StandIn with its own temporary root and an admin login, disposed afterwards. SDK calls
 * here use the process-wide access that StandIn.Login sets. Some tests start their own Loopback
 * server to inspect the raw requests the SDK sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk;
using kabala.sdk.bean;
using kabala.sdk.upload;
using Newtonsoft.Json.Linq;
using Xunit;

namespace kabala.tests
{
    public class SdkTests : IDisposable
    {
        /// <summary>
        /// The StandIn constructor writes docs/readme.txt ("hello docs", 10 bytes), docs/sub and an
        /// empty photos folder under a temporary Root.
        /// </summary>
        private readonly StandIn standIn = new StandIn();

        public SdkTests()
        {
            // Sets the access the SDK calls below use. Tests needing another user log in again,
            // which replaces it.
            standIn.Login("admin", "admin123");
        }

        public void Dispose()
        {
            standIn.Dispose();
        }

        private string Disk(string spacepath)
        {
            return standIn.Root + "/" + spacepath.Substring(1);
        }

        private string LocalFile(byte[] content)
        {
            string file = Path.Combine(Path.GetTempPath(), "kabala-" + KStringTools.randomId());
            File.WriteAllBytes(file, content);
            return file;
        }

        /// <summary>Login gives an Access that the signed calls accept.</summary>
        [Fact]
        public void LoginSetsAccess()
        {
            Access access = standIn.Login("ann", "ann123");
            // username is the display name "Ann", while userid (checked below) is "ann".
            Assert.Equal("Ann", access.username);
            Assert.Equal(new[] { "@docs", "@photos" }, access.spaces.Select(s => s.spaceroot));
            KabalaConfig.testaccess();
            Assert.Null(KabalaConfig.getAccessExt("userapi"));
            // getmyinfo answering with userid ann shows that the access set by the second Login is
            // the one in use.
            Assert.Equal("ann", ResponseJSON.toData<UserInfo>(KabalaDriver.getmyinfo()).userid);

            // A wrong password falls back to the second endpoint and returns the server's errtip.
            string refused = DriverManage.loginbypasswd(standIn.Server.Url, "ann", "wrong", new[] { "00:11" });
            // loginbypasswd returns the raw answer text. Decoding it with toData is what throws,
            // giving errtip followed by the code in brackets.
            Exception e = Assert.Throws<Exception>(() => ResponseJSON.toData<Access>(refused));
            Assert.Equal("用户名或密码错误[ErrCode=1]", e.Message);
        }

        /// <summary>Login rules: an empty answer falls back to /web/open/loginpasswd, a redirect is followed once.</summary>
        [Fact]
        public void LoginFallsBackAndFollowsRedirect()
        {
            // Records each request as "path body" in arrival order, so the asserts can check which
            // endpoints login tried and what it posted.
            List<string> asked = new List<string>();
            using (Loopback server = new Loopback(c =>
            {
                string path = c.Request.Url.AbsolutePath;
                string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                asked.Add(path + " " + body);
                // At /klogin, userid=redirected gets a redirect to /auth/x, userid=refused gets
                // code 1 and anyone else an empty body. Every other path echoes its own path as
                // data, so the result tells which endpoint answered last.
                string answer = path == "/klogin" && body.Contains("userid=redirected") ? "{\"code\":0,\"data\":{\"redirect\":\"/auth/x\"}}"
                    : path == "/klogin" && body.Contains("userid=refused") ? "{\"code\":1,\"errtip\":\"no\"}"
                    : path == "/klogin" ? "" : "{\"code\":0,\"data\":\"" + path + "\"}";
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }))
            {
                // Url ends with a slash. Trimming it makes the request paths come out as /klogin
                // rather than //klogin.
                string baseUrl = server.Url.TrimEnd('/');
                // For u, the empty /klogin answer makes login ask /web/open/loginpasswd, whose
                // echoed path is the result. The password "p w" tests encoding.
                Assert.Equal("/web/open/loginpasswd", ResponseJSON.toDataString(DriverManage.login(baseUrl, "u", "p w", null)));
                Assert.Equal("/auth/x", ResponseJSON.toDataString(DriverManage.login(baseUrl, "redirected", "p", null)));
                // The space in the password is sent as %20, and a null mac list becomes an empty
                // mac value.
                Assert.Equal("/klogin userid=u&password=p%20w&mac=", asked[0]);
                // Each login here sends two requests: 0 and 1 for u, 2 for the redirected /klogin
                // and 3 for the followed /auth/x. Request 3 carries a body again starting with
                // userid=redirected.
                Assert.StartsWith("/auth/x userid=redirected", asked[3]);
                // An answer without data falls back as well.
                Assert.Equal("/web/open/loginpasswd", ResponseJSON.toDataString(DriverManage.login(baseUrl, "refused", "p", null)));
            }
        }

        /// <summary>A GET of the API client carries its parameters in the query string.</summary>
        [Fact]
        public void GetSendsParametersInQuery()
        {
            using (Loopback server = new Loopback(c =>
            {
                // Echoes the raw path and query, so the test sees exactly what DoGet sent.
                byte[] bytes = Encoding.UTF8.GetBytes(c.Request.RawUrl);
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }))
            {
                // The caller escapes the path value. The expected "%40a%20b" shows DoGet appends
                // it without escaping it a second time, which would turn % into %25.
                Dictionary<string, object> payload = new Dictionary<string, object> { { "op", "x" }, { "path", Uri.EscapeDataString("@a b") } };
                Assert.Equal("/q?op=x&path=%40a%20b", HttpTools.DoGet(server.Url + "q", payload, false));
            }
        }

        /// <summary>Signing rules: the canonical resource, and a call the server can't verify gets 401.</summary>
        [Fact]
        public void SignatureIsCheckedByTheServer()
        {
            Dictionary<string, object> payload = new Dictionary<string, object> { { "op", "copy" }, { "a", "" }, { "b", Uri.EscapeDataString("x y") } };
            // The expected resource keeps only the path and drops the empty a. It unescapes b to
            // "x y", merges z=2 from the URL and orders keys b, op, z.
            Assert.Equal("/api/space?b=x y&op=copy&z=2", KabalaSign.getCanonicalizedResource("http://h:1/api/space?z=2", payload));
            Assert.Equal(28, KabalaSign.toSignature("post", "d", "/r", "s").Length);

            // Corrupting the secret in the shared access makes the next signature wrong. The next
            // test's constructor logs in anew, so only this test is affected.
            KabalaBase.accessdata.accesskey.accesskeysecret = "not-the-secret";
            Exception e = Assert.Throws<Exception>(() => SpaceManage.mkdir("@docs/x"));
            Assert.Contains("(401)", e.Message);
            // The folder must be absent, showing the server refused before acting rather than only
            // reporting an error.
            Assert.False(Directory.Exists(Disk("@docs/x")));
        }

        /// <summary>ResponseJSON: code 0 gives data, any other code or none throws its errtip.</summary>
        [Fact]
        public void ResponseCodesDecideSuccess()
        {
            // Spaces and line breaks are stripped so only the JSON content is compared, whatever
            // indentation toDataString uses.
            Assert.Equal("{\"a\":1}", ResponseJSON.toDataString("{\"code\":0,\"data\":{\"a\":1}}").Replace("\r\n", "").Replace(" ", "").Replace("\n", ""));
            Assert.Equal("bad[ErrCode=7]", Assert.Throws<Exception>(() => ResponseJSON.toDataString("{\"code\":7,\"errtip\":\"bad\"}")).Message);
            // With no code, the error shows -1, and message takes the place of errtip.
            Assert.Equal("msg[ErrCode=-1]", Assert.Throws<Exception>(() => ResponseJSON.toData<Node>("{\"message\":\"msg\"}")).Message);
            // With neither errtip nor message, a fixed default text is used with the code.
            Assert.Equal("请求失败[ErrCode=2]", Assert.Throws<Exception>(() => ResponseJSON.toData<Node>("{\"code\":2}")).Message);
            // Code 0 whose data is not an object yields null rather than an exception.
            Assert.Null(ResponseJSON.toData<Node>("{\"code\":0,\"data\":\"not a node\"}"));
        }

        /// <summary>Spaces, nodes, folder listings and trees.</summary>
        [Fact]
        public void BrowseSpaces()
        {
            List<Space> spaces = SpaceManage.findincludappspaces();
            Assert.Equal("docs", SpaceManage.space2app(spaces[0]).appname);
            Assert.Equal("@docs", KblUtils.findSpaceroot("@docs/sub/a.txt"));
            // A path in an unknown space gives an empty root rather than an error.
            Assert.Equal("", KblUtils.findSpaceroot("@none/a"));

            List<Node> list = SpaceManage.listdir("@docs");
            // The folder sub is expected before readme.txt, although r sorts before s.
            Assert.Equal(new[] { "@docs/sub", "@docs/readme.txt" }, list.Select(n => n.path));
            Assert.False(list[0].isfile);
            Node readme = SpaceManage.getnode("@docs/readme.txt");
            // datahash is the MD5 of the file on disk, and datasize 10 is the length of "hello
            // docs".
            Assert.Equal(KFileTools.getMD5(Disk("@docs/readme.txt")), readme.datahash);
            Assert.Equal(10, readme.datasize);
            Assert.Equal("readme.txt", readme.getShowName());
            Assert.Equal(2, SpaceManage.getnodes(new List<string> { "@docs/sub", "@docs" }, true).Count);
            // A missing path gives null, not an exception.
            Assert.Null(SpaceManage.getnode("@docs/missing"));

            // treedir returns the raw answer text. Its data is an array whose first entry is sub,
            // with an empty children array since sub holds nothing.
            JArray tree = JArray.Parse(ResponseJSON.toDataString(SpaceManage.treedir("@docs")));
            Assert.Equal("@docs/sub", (string)tree[0]["path"]);
            Assert.Empty((JArray)tree[0]["children"]);
        }

        /// <summary>Changes show in listdir, getnodes and on disk.</summary>
        [Fact]
        public void ChangeNodes()
        {
            // One call creates both levels, a and a/b.
            Assert.True(SpaceManage.mkdir("@docs/a/b"));
            Assert.True(Directory.Exists(Disk("@docs/a/b")));
            // rename takes a new name, not a path: @docs/a becomes @docs/c, and b moves with it.
            Assert.True(SpaceManage.rename("@docs/a", "c"));
            Assert.True(Directory.Exists(Disk("@docs/c/b")));
            // copy and moves take lists of sources and target folders, and the file keeps its name
            // in the target.
            Assert.True(SpaceManage.copy(new List<string> { "@docs/readme.txt" }, new List<string> { "@docs/c" }));
            Assert.Equal("hello docs", File.ReadAllText(Disk("@docs/c/readme.txt")));
            Assert.True(SpaceManage.moves(new List<string> { "@docs/c/readme.txt" }, new List<string> { "@photos" }));
            Assert.True(File.Exists(Disk("@photos/readme.txt")));
            Assert.False(File.Exists(Disk("@docs/c/readme.txt")));

            // setmeta takes the meta as a JSON string and returns the updated node.
            Node withMeta = SpaceManage.setmeta("@photos/readme.txt", "{\"tag\":\"red\"}");
            Assert.Equal("red", withMeta.meta["tag"]);
            Assert.Equal("red", SpaceManage.listdir("@photos", true)[0].meta["tag"]);
            // A value holding &, = and a space comes back unchanged, so the request encoding
            // round-trips.
            Assert.Equal("a&b=c d", SpaceManage.setmeta("@photos/readme.txt", "{\"tag\":\"a&b=c d\"}").meta["tag"]);

            // One call removes a non-empty folder and a file. The listings then match the initial
            // tree again.
            Assert.True(SpaceManage.deletes(new List<string> { "@docs/c", "@photos/readme.txt" }));
            Assert.Equal(new[] { "@docs/sub", "@docs/readme.txt" }, SpaceManage.listdir("@docs").Select(n => n.path));
            Assert.Empty(SpaceManage.listdir("@photos"));
            // Renaming a missing node throws rather than returning false.
            Assert.Throws<Exception>(() => SpaceManage.rename("@docs/none", "x"));
        }

        /// <summary>A file downloads with progress; a partial .kabala file is resumed.</summary>
        [Fact]
        public void DownloadFileAndResume()
        {
            // The (byte) cast keeps the low 8 bits of i * 7, so the pattern repeats every 256
            // bytes over the 300000.
            byte[] content = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Disk("@docs/data.bin"), content);
            string url = SpaceManage.askdownload("@docs/data.bin", null, null, null, null, null);

            // The d folder does not exist yet, so the download has to create it.
            string local = Path.Combine(Path.GetTempPath(), "kabala-" + KStringTools.randomId()) + "/d/data.bin";
            long reported = 0;
            // The 100 ms report throttle is static and an earlier test's download may have just
            // reported; the tests run one at a time, so waiting past it lets this download report.
            Thread.Sleep(200);
            // The callback keeps the last dataread it was given.
            Assert.Equal(KabalaDownload.DOWNLOAD_DEFAULT, new KabalaDownload().download(local, url, content.Length, (s, e) => reported = e.dataread));
            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.True(reported > 0);
            // A second download to the same path finds the file in place and returns
            // DOWNLOAD_EXIST.
            Assert.Equal(KabalaDownload.DOWNLOAD_EXIST, new KabalaDownload().download(local, url, content.Length, null));

            // The first 100000 bytes are kept in .kabala; only the rest is asked for.
            string resumed = local + "2";
            // The prefix matches content, so a correct resume yields the whole array unchanged.
            File.WriteAllBytes(resumed + ".kabala", content.Take(100000).ToArray());
            new KabalaDownload().download(resumed, url, content.Length, null);
            Assert.Equal(content, File.ReadAllBytes(resumed));

            // A wrong size is reported, and the file is not put in place.
            Assert.Throws<Exception>(() => new KabalaDownload().download(local + "3", url, content.Length + 1, null));
            // The expected size is one byte more than what is served, so the download throws and
            // nothing appears under the final name.
            Assert.False(File.Exists(local + "3"));
        }

        /// <summary>KabalaUploader sends the parts by PUT and by form; a held content is instant.</summary>
        [Fact]
        public void UploadFileInParts()
        {
            // CHUNK_SIZE is static. It is saved here and restored in finally, so later tests see
            // the usual value even if an assert fails.
            long chunk = KabalaUploader.CHUNK_SIZE;
            KabalaUploader.CHUNK_SIZE = 100000;
            try
            {
                // 250000 bytes in parts of 100000 gives three parts: 100000, 100000 and 50000.
                byte[] content = Enumerable.Range(0, 250000).Select(i => (byte)(i * 13)).ToArray();
                string file = LocalFile(content);
                long reported = 0;
                // upload reports with the DOWNLOAD_ constants. DEFAULT here means the content was
                // sent.
                Assert.Equal(KabalaDownload.DOWNLOAD_DEFAULT, new KabalaUploader().upload(file, KFileTools.getMD5(file), "@docs/up.bin", (s, e) => reported = e.dataread));
                Assert.Equal(content, File.ReadAllBytes(Disk("@docs/up.bin")));
                // The last dataread reported equals the full 250000 bytes.
                Assert.Equal(250000, reported);

                // A new content becomes version 2; the old one can still be downloaded.
                string second = LocalFile(new byte[] { 1, 2, 3 });
                new KabalaUploader().QuickUpload(second, KFileTools.getMD5(second), "@docs/up.bin");
                Node node = SpaceManage.getnode("@docs/up.bin");
                // versions[0] is the newest (the 3-byte content), and versions[1] is the earlier
                // 250000-byte one.
                Assert.Equal(2, node.versions[0].version);
                Assert.Equal(3, node.datasize);
                string old = Path.Combine(Path.GetTempPath(), "kabala-" + KStringTools.randomId());
                // Passing the earlier version's datahash asks for that version's content.
                new KabalaDownload().download(old, SpaceManage.askdownload("@docs/up.bin", node.versions[1].datahash, null, null, null, null), content.Length, null);
                Assert.Equal(content, File.ReadAllBytes(old));

                // Content the server holds already is not sent again.
                Assert.Equal(KabalaDownload.DOWNLOAD_SKIP, new KabalaUploader().upload(file, KFileTools.getMD5(file), "@photos/same.bin", null));
                Assert.Equal(content, File.ReadAllBytes(Disk("@photos/same.bin")));
            }
            finally
            {
                KabalaUploader.CHUNK_SIZE = chunk;
            }
        }

        /// <summary>Upload rule: a missing or wrong part is refused on submit and changes nothing.</summary>
        [Fact]
        public void WrongPartIsRefused()
        {
            // A size of 10 in parts of 5 gives partnumber "2".
            UploadObject ask = SpaceManage.askupload("@docs/p.bin", "0123456789abcdef0123456789abcdef", 10, 5, 60, null, true, true, standIn.Server.Url);
            Assert.Equal("2", ask.partnumber);
            // Submitting with no part sent throws, carrying the server's errtip and code 1.
            Assert.Equal("分块缺失: 1[ErrCode=1]", Assert.Throws<Exception>(() => SpaceManage.submitupload("@docs/p.bin", ask.uptoken, true, true)).Message);

            // exchangeupload gives the URL and headers for part 1, which is then sent by a direct
            // PUT.
            UploadObject part = SpaceManage.exchangeupload("@docs/p.bin", ask.uptoken, 1, standIn.Server.Url);
            KHttpClient.doPutStream(part.httpurl, part.httpheaders, new MemoryStream(new byte[] { 1, 2, 3 })).getResponseString();
            // Only 3 bytes were sent for a 5-byte part, and queryuploaded reports that stored
            // size.
            Assert.Equal(3, SpaceManage.queryuploaded("@docs/p.bin", ask.uptoken)[0].partsize);
            // Submit still fails with part 1 short and part 2 missing, and no file is created.
            Assert.Throws<Exception>(() => SpaceManage.submitupload("@docs/p.bin", ask.uptoken, true, true));
            Assert.False(File.Exists(Disk("@docs/p.bin")));
        }

        /// <summary>The sync log lists the changes; lock paths and the explorer URL come back.</summary>
        [Fact]
        public void SyncLogLocksAndExplorer()
        {
            SpaceManage.mkdir("@photos/2024");
            SpaceManage.rename("@photos/2024", "2025");
            JArray logs = JArray.Parse(ResponseJSON.toDataString(SpaceManage.getServerSyncLog()));
            // The log holds exactly these two entries, since each test starts with a new StandIn.
            Assert.Equal(new[] { "mkdir", "rename" }, logs.Select(l => (string)l["op"]));
            // A rename is logged as "old -> new" path.
            Assert.Equal("@photos/2024 -> @photos/2025", (string)logs[1]["path"]);
            Assert.Empty(SpaceManage.getAllLockPath());
            Assert.Equal(standIn.Server.Url + "/explorer", SpaceManage.getKabalaExplorerUrl());
        }

        /// <summary>Users are listed once and named by uid.</summary>
        [Fact]
        public void UsersByUid()
        {
            // Clearing the cache first makes alluserdatas fetch the list anew instead of reusing
            // one from an earlier test.
            KCacheTools.removeCache("kabala.alluserdatas");
            Assert.Equal(2, KUser.alluserdatas().Count);
            Assert.Equal("Ann", KUser.getNameByUid("ann"));
            // An unknown uid gives back the uid itself.
            Assert.Equal("nobody", KUser.getNameByUid("nobody"));
        }

        /// <summary>Display time and a node's display JSON.</summary>
        [Fact]
        public void DisplayTimeAndNode()
        {
            // A 14-digit timestamp is shown to the minute, and the seconds are dropped.
            Assert.Equal("2024-01-02 03:04", KblUtils.formatShowTime("20240102030405"));
            // The expected text matches 1000 milliseconds after the epoch, shown at UTC+8 with
            // seconds.
            Assert.Equal("1970-01-01 08:00:01", KblUtils.formatShowTime("1000"));
            Assert.Equal("", KblUtils.formatShowTime(""));

            string local = Disk("@docs/readme.txt");
            // KSpacenode combines the node with its local file and renders display fields as JSON.
            JObject shown = JObject.Parse(new KSpacenode(SpaceManage.getnode("@docs/readme.txt"), local).toString());
            Assert.Equal("txt", (string)shown["showtype"]);
            // Size 10 is shown with two decimals and the unit bytes.
            Assert.Equal("10.00 bytes", (string)shown["showsize"]);
            Assert.Equal("1", (string)shown["showstatus"]);
            // versions is a JSON string holding an array of JSON strings, so it is parsed twice.
            // The first entry's hash is the MD5 of the local file.
            Assert.Equal(KFileTools.getMD5(local), (string)JObject.Parse((string)JArray.Parse((string)shown["versions"])[0])["datahash"]);
            // A folder has no versions, nor has a node made of a path and a name.
            Assert.Equal("[]", (string)JObject.Parse(new KSpacenode(SpaceManage.getnode("@docs/sub"), null).toString())["versions"]);
            // This constructor takes only a path and a name, with no node data.
            Assert.Equal("[]", (string)JObject.Parse(new KSpacenode("@docs/x", "x").toString())["versions"]);
        }
    }
}

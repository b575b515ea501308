using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using com.zalsalio.kabala.commons;
using kabala.sdk;
using kabala.sdk.bean;
using kabala.sdk.upload;
using kabalahelper;
using Xunit;

namespace kabala.tests
{
    public class HelperTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();
        /// <summary>
        /// A random id keeps every test's scratch folder separate. The helper's HOME is set to this
        /// folder, so its datas folder and the Mono registry files land here.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "kabala-helper-" + KStringTools.randomId());
        private readonly string app;

        /// <summary>
        /// The program's folder is a copy of the build output, so that its datas/ folder is the
        /// test's own; kabaladiff.exe (the stand-in) lies beside it.
        /// </summary>
        public HelperTests()
        {
            standIn.Login("admin", "admin123");
            app = work + "/app";
            Directory.CreateDirectory(app + "/config");
            // Only the files at the top of the base folder are copied, so config.xml, which sits
            // in a subfolder, is copied on its own afterwards.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, app + "/" + Path.GetFileName(file));
            File.Copy(AppDomain.CurrentDomain.BaseDirectory + "/config/config.xml", app + "/config/config.xml");
        }

        public void Dispose()
        {
            standIn.Dispose();
        }

        private string Link(string op, string paths)
        {
            // The server answers with the link for an op and its paths; toDataString keeps just
            // its data part, which is what the helper takes as its argument.
            Dictionary<string, object> form = new Dictionary<string, object> { { "userid", "admin" }, { "password", "admin123" }, { "op", op }, { "paths", paths } };
            return ResponseJSON.toDataString(KHttpClient.doPost(standIn.Server.Url + "/helper/task", form).getResponseString());
        }

        /// <summary>Starts the helper as its own process from its folder, with the stubs/ opener first on PATH.</summary>
        private Process Helper(params string[] args)
        {
            // Each argument is wrapped in double quotes so it reaches the helper as a single
            // argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "kabalahelper.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.WorkingDirectory = app;
            // The stubs folder lies three levels above the build output. It goes first on PATH,
            // with the Unix ':' separator, so its programs are found before any others with the
            // same name.
            string stubs = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../stubs");
            start.EnvironmentVariables["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            // The opener stub writes to this file; tests read it back as the path of the file that
            // was handed to the opener.
            start.EnvironmentVariables["KABALA_OPEN_LOG"] = work + "/open.log";
            start.EnvironmentVariables["HOME"] = work;
            return Process.Start(start);
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 600 times at 100 ms, about a minute in all. The final assert checks once
            // more, so a timeout fails the test.
            for (int i = 0; i < 600 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        private static string Read(string file)
        {
            // A missing file reads as an empty string, so polling before the helper writes a file
            // does not throw.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        private void Stop(Process helper)
        {
            // The helper is killed only if it is still running when the test ends.
            if (!helper.HasExited) helper.Kill();
        }

        /// <summary>The open op previews a read-only copy under datas/preview/md5 and hands it to the opener.</summary>
        [Fact]
        public void OpenPreviewsFile()
        {
            Process helper = Helper(Link("open", "[\"@docs/readme.txt\"]"));
            try
            {
                WaitFor(() => Read(work + "/open.log").Length > 0);
                string opened = Read(work + "/open.log").Trim();
                // The preview folder is named by the MD5 of the server's copy, and the opened path
                // is compared in full form.
                Assert.Equal(Path.GetFullPath(work + "/datas/preview/" + KFileTools.getMD5(standIn.Root + "/docs/readme.txt") + "/readme.txt"), opened);
                Assert.Equal("hello docs", File.ReadAllText(opened));
                Assert.True(new FileInfo(opened).IsReadOnly);
                Assert.Contains("文件(readme.txt)下载完成", Read(app + "/kabalahelper.log"));
            }
            finally
            {
                Stop(helper);
            }
        }

        /// <summary>A task without a datahash (a folder) stops with the program's own message.</summary>
        [Fact]
        public void OpenWithoutHashShowsMessage()
        {
            Process helper = Helper(Link("open", "[\"@docs/sub\"]"));
            try
            {
                // Besides the message in the log, the check that follows confirms that no preview
                // folder was created.
                WaitFor(() => Read(app + "/kabalahelper.log").Contains("message 文件MD5为空"));
                Assert.False(Directory.Exists(work + "/datas/preview"));
            }
            finally
            {
                Stop(helper);
            }
        }

        /// <summary>The modify op downloads, an edit reaches the server as a new version, the lock is released.</summary>
        [Fact]
        public void ModifyUploadsEdit()
        {
            Process helper = Helper(Link("modify", "[\"@docs/readme.txt\"]"));
            try
            {
                string copy = null;
                // The copy may sit in any folder under datas; it counts as ready once info.json
                // lies beside it. The lambda assigns copy, so the path is available after the
                // wait.
                WaitFor(() => Directory.Exists(work + "/datas") && (copy = Directory.GetFiles(work + "/datas", "readme.txt", SearchOption.AllDirectories).FirstOrDefault()) != null
                    && File.Exists(Path.GetDirectoryName(copy) + "/info.json"));
                // While the file is being modified, its space path is listed as locked.
                Assert.Equal(new[] { "@docs/readme.txt" }, SpaceManage.getAllLockPath());
                Thread.Sleep(1000);
                File.WriteAllText(copy, "edited");

                // The wait ends only when the server holds the edit and the lock is gone. The new
                // version, 2 by admin, then appears as versions[0].
                WaitFor(() => File.ReadAllText(standIn.Root + "/docs/readme.txt") == "edited" && SpaceManage.getAllLockPath().Length == 0);
                Node node = SpaceManage.getnode("@docs/readme.txt");
                Assert.Equal(2, node.versions[0].version);
                Assert.Equal("admin", node.versions[0].vuser);
            }
            finally
            {
                Stop(helper);
            }
        }

        /// <summary>The diff op hands both versions' URLs and sizes to kabaladiff.exe.</summary>
        [Fact]
        public void DiffStartsCompareTool()
        {
            string second = work + "/second.txt";
            File.WriteAllText(second, "second version");
            // A second upload gives the file two versions to compare: the newer one is 14 bytes
            // and the first is 10.
            new KabalaUploader().QuickUpload(second, KFileTools.getMD5(second), "@docs/readme.txt");

            Process helper = Helper(Link("diff", "[\"@docs/readme.txt\"]"));
            try
            {
                WaitFor(() => Read(app + "/kabaladiff.log").Contains("-twosize"));
                // The log holds one argument per line: -name, readme.txt, -onefile, URL, -onesize,
                // 14, -twofile, URL, -twosize, 10. So args[3] is the URL of the newer version and
                // args[7] the URL of the older.
                string[] args = File.ReadAllLines(app + "/kabaladiff.log");
                Assert.Equal(new[] { "-name", "readme.txt", "-onefile" }, args.Take(3));
                Assert.Equal(new[] { "-onesize", "14", "-twofile" }, args.Skip(4).Take(3));
                Assert.Equal(new[] { "-twosize", "10" }, args.Skip(8));
                Assert.Equal("hello docs", KHttpClient.doDownload(args[7]).getResponseString());
                Assert.Equal("second version", KHttpClient.doDownload(args[3]).getResponseString());
            }
            finally
            {
                Stop(helper);
            }
        }

        /// <summary>The registercloud argument registers .kcloud; a .kcloud file runs the link it holds.</summary>
        [Fact]
        public void KCloudFileRunsItsLink()
        {
            // The helper registers and then exits on its own. Under Mono the registry is kept as
            // files below HOME/.mono, which the checks read.
            Process register = Helper("registercloud");
            Assert.True(register.WaitForExit(60000));
            string classes = work + "/.mono/registry/CurrentUser/software/classes";
            Assert.Contains("kabala.kcloud", Read(classes + "/.kcloud/values.xml"));
            Assert.Contains("kabalahelper.exe", Read(classes + "/kabala.kcloud/shell/open/command/values.xml"));

            // An upper-case extension is still taken as a .kcloud file. The file holds the link
            // followed by a newline.
            string kcloud = work + "/readme.KCLOUD";
            File.WriteAllText(kcloud, Link("open", "[\"@docs/readme.txt\"]") + "\n");
            Process helper = Helper(kcloud);
            try
            {
                WaitFor(() => Read(work + "/open.log").Contains("readme.txt"));
            }
            finally
            {
                Stop(helper);
            }
        }

        /// <summary>The download window puts the paths under the picked folder, keeping the layout below folder.</summary>
        [Fact]
        public void DownloadWindowFetchesPaths()
        {
            // A nested file and an empty folder are added to test that both come down.
            File.WriteAllText(standIn.Root + "/docs/sub/inner.txt", "inner");
            Directory.CreateDirectory(standIn.Root + "/docs/sub/empty");
            string local = work + "/picked";
            Constant.errorInfo.Clear();
            // Application.Run blocks until the window finishes and closes itself. Paths are placed
            // relative to "@docs", so @docs/sub lands at picked/sub.
            Application.Run(new ProcessDownloadWindow(local, new[] { "@docs/sub", "@docs/readme.txt", "@docs/none" }, "@docs"));

            Assert.Equal("inner", File.ReadAllText(local + "/sub/inner.txt"));
            Assert.True(Directory.Exists(local + "/sub/empty"));
            Assert.Equal("hello docs", File.ReadAllText(local + "/readme.txt"));
            // The path that does not exist is recorded in Constant.errorInfo, with the path as its
            // first element.
            Assert.Equal("@docs/none", Constant.errorInfo.Single()[0]);
        }

        /// <summary>The upload window sends a folder with its tree, or the chosen files, under dirpath.</summary>
        [Fact]
        public void UploadWindowSendsFiles()
        {
            string folder = work + "/album";
            Directory.CreateDirectory(folder + "/2024");
            File.WriteAllText(folder + "/a.txt", "a");
            File.WriteAllText(folder + "/2024/b.txt", "bb");
            Constant.errorInfo.Clear();
            // Given the folder's parent, the folder and no file list, the folder is sent with its
            // tree under @photos, so 2024/b.txt keeps its subfolder.
            Application.Run(new ProcessUploadWindow(KFileTools.getParentPath(folder), folder, "@photos", null));
            Assert.Equal("a", File.ReadAllText(standIn.Root + "/photos/album/a.txt"));
            Assert.Equal("bb", File.ReadAllText(standIn.Root + "/photos/album/2024/b.txt"));

            // With empty folder arguments and a file list, each file lands directly under the
            // target.
            Application.Run(new ProcessUploadWindow("", "", "@docs/sub", new[] { folder + "/2024/b.txt" }));
            Assert.Equal("bb", File.ReadAllText(standIn.Root + "/docs/sub/b.txt"));
            Assert.Empty(Constant.errorInfo);
        }

        /// <summary>checkUpload sends a changed file only; an unchanged one is skipped.</summary>
        [Fact]
        public void CheckUploadSkipsUnchangedFile()
        {
            // The content matches the server's readme.txt, so the recorded MD5 equals the file's
            // and the first check sends nothing.
            string file = work + "/readme.txt";
            File.WriteAllText(file, "hello docs");
            // checkUpload reads its target path, the recorded MD5 and the isReleased flag from
            // these static fields.
            Constant.SpacePath = "@docs/readme.txt";
            Constant.Md5 = KFileTools.getMD5(file);
            Constant.isReleased = true;
            Assert.False(Util.checkUpload(file));
            Assert.Single(SpaceManage.getnode("@docs/readme.txt").versions);

            File.WriteAllText(file, "changed");
            Assert.True(Util.checkUpload(file));
            Assert.Equal("changed", File.ReadAllText(standIn.Root + "/docs/readme.txt"));
            // The MD5 recorded in the file's folder now matches the changed content, so a repeat
            // check sends nothing.
            Assert.Equal(KFileTools.getMD5(file), Util.getUploadMd5(work));
            Assert.False(Util.checkUpload(file));
        }

        /// <summary>getParameter: the first matching pair, as written; the base URL for an empty name.</summary>
        [Fact]
        public void ParametersFromUrl()
        {
            // Only the first "id" counts, and values are returned undecoded. "i" does not match
            // "id", and a URL without a query gives "". A null or empty name returns the URL
            // without its query, keeping the scheme.
            Assert.Equal("5", Util.getParameter("http://h/p?id=5&id=6&x=%20", "id"));
            Assert.Equal("%20", Util.getParameter("http://h/p?id=5&x=%20", "x"));
            Assert.Equal("", Util.getParameter("http://h/p?id=5", "i"));
            Assert.Equal("", Util.getParameter("http://h/p", "id"));
            Assert.Equal("https://h/p", Util.getParameter("https://h/p?id=5", null));
            Assert.Equal("http://h/p", Util.getParameter("http://h/p?id=5", ""));
        }

        /// <summary>Files past maxclearday days are deleted, then the empty folders that hold nothing.</summary>
        [Fact]
        public void ClearFileRemovesOldFilesAndEmptyFolders()
        {
            // This datas folder sits beside the parent of the running exe's folder; finally
            // removes it again.
            string datas = KFileTools.getParentPath(KCommonTools.getExeParentPath()) + "/datas";
            Directory.CreateDirectory(datas + "/preview/old");
            Directory.CreateDirectory(datas + "/preview/new");
            Directory.CreateDirectory(datas + "/modify/empty/inner");
            File.WriteAllText(datas + "/preview/old/a.txt", "a");
            // An 8-day-old file is removed and a 6-day-old one is kept, so the configured
            // maxclearday lies between those ages. The old file is read-only and is still deleted.
            File.SetLastWriteTime(datas + "/preview/old/a.txt", DateTime.Now.AddDays(-8));
            Util.setFileOnlyRead(datas + "/preview/old/a.txt");
            File.WriteAllText(datas + "/preview/new/b.txt", "b");
            File.SetLastWriteTime(datas + "/preview/new/b.txt", DateTime.Now.AddDays(-6));
            try
            {
                ClearFile.execute();
                Assert.False(Directory.Exists(datas + "/preview/old"));
                // The folders that held nothing are removed as well.
                Assert.False(Directory.Exists(datas + "/modify/empty/inner"));
                Assert.True(File.Exists(datas + "/preview/new/b.txt"));
            }
            finally
            {
                Directory.Delete(datas, true);
            }
        }
    }
}

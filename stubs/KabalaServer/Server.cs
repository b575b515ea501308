// Stand-in for the KabalaESS server, which can't be had here. It is not the real server: a small
// HttpListener program on 127.0.0.1 that does the work the SDK asks for on a root folder, where
// each subfolder is a space. Users come from users.json; node history, metadata, the sync log and
// edit locks are kept in <root>/.kabala/. It also plays the web page's part for the helper program:
// POST /helper/task makes a helper task and answers its kabala:// link.
// Start: mono KabalaServer.exe <port> <root> [users.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk.bean;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using KVersion = kabala.sdk.bean.Version;

namespace KabalaServer
{
    public class User
    {
        public string userid { get; set; }
        public string password { get; set; }
        public string name { get; set; }
    }

    /// <summary>What the server keeps of a node beside its content on disk.</summary>
    public class NodeState
    {
        public string cuser { get; set; }
        public long ctime { get; set; }
        public long cnum { get; set; }
        public Dictionary<string, string> meta { get; set; }
        /// <summary>Newest first.</summary>
        public List<KVersion> versions { get; set; }
    }

    public class State
    {
        public Dictionary<string, NodeState> nodes = new Dictionary<string, NodeState>();
        public List<Dictionary<string, object>> synclogs = new List<Dictionary<string, object>>();
        /// <summary>Edit locks: space path -> lock token.</summary>
        public Dictionary<string, string> locks = new Dictionary<string, string>();
    }

    class HelperTask
    {
        public string userid, op, folder, isfile;
        public List<string> paths;
    }

    class UploadSession
    {
        public string token, filepath, md5, userid, baseurl;
        public long filesize, partsize;
        public int count;
        public bool iscreatefile;
    }

    public class Server
    {
        public const string SPACE_API = "/zalsalio/api/web/api/space";
        public const string HELPER_CALLBACK = "/zalsalio/api/web/api/kabalahelper";

        private readonly HttpListener listener = new HttpListener();
        private readonly string root, dataDir;
        private readonly List<User> users;
        private readonly object sync = new object();
        private State state = new State();
        private readonly Dictionary<string, string[]> keys = new Dictionary<string, string[]>(); // id -> {secret, userid}
        private readonly Dictionary<string, string> downloads = new Dictionary<string, string>(); // token -> file
        private readonly Dictionary<string, UploadSession> uploads = new Dictionary<string, UploadSession>();
        private readonly Dictionary<string, HelperTask> tasks = new Dictionary<string, HelperTask>();
        public readonly string Url;

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: KabalaServer.exe <port> <root> [users.json]");
                return;
            }
            Server server = new Server(int.Parse(args[0]), args[1],
                args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json"));
            Console.WriteLine("KabalaServer listening on " + server.Url + " serving " + server.root);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port, string root, string usersFile)
        {
            this.root = Path.GetFullPath(root).TrimEnd('/');
            dataDir = this.root + "/.kabala";
            Directory.CreateDirectory(dataDir + "/blobs");
            users = JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(usersFile));
            if (File.Exists(dataDir + "/state.json"))
            {
                state = JsonConvert.DeserializeObject<State>(File.ReadAllText(dataDir + "/state.json"));
            }
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        // ===================== requests

        private void Handle(HttpListenerContext c)
        {
            try
            {
                string path = c.Request.Url.AbsolutePath;
                byte[] body = ReadAll(c.Request.InputStream);
                if (path.StartsWith("/kdata/"))
                {
                    ServeData(c, path.Substring("/kdata/".Length));
                    return;
                }
                if (path.StartsWith("/kpart/"))
                {
                    Reply(c, ReceivePart(c, path.Substring("/kpart/".Length).Split('/'), body));
                    return;
                }
                Dictionary<string, string> form = ParseForm(body);
                if (path == "/klogin" || path == "/web/open/loginpasswd")
                {
                    Reply(c, Login(form));
                    return;
                }
                if (path == "/helper/task")
                {
                    Reply(c, NewTask(form, "http://" + c.Request.Url.Authority));
                    return;
                }
                if (path.StartsWith("/helper/login/"))
                {
                    Reply(c, TaskLogin(path.Substring("/helper/login/".Length), "http://" + c.Request.Url.Authority));
                    return;
                }
                string userid = Verify(c, form);
                if (userid == null)
                {
                    c.Response.StatusCode = 401;
                    Reply(c, Error("签名无效"));
                    return;
                }
                Reply(c, Signed(c, path, form, userid));
            }
            catch (Exception e)
            {
                try { Reply(c, Error(e.Message)); } catch (Exception) { }
            }
            finally
            {
                try { c.Response.Close(); } catch (Exception) { }
            }
        }

        private object Signed(HttpListenerContext c, string path, Dictionary<string, string> form, string userid)
        {
            string baseUrl = "http://" + c.Request.Url.Authority;
            switch (path)
            {
                case "/webapi/my/getmyinfo":
                    User u = users.First(x => x.userid == userid);
                    return Ok(new UserInfo { tenantid = "t1", tenantname = "stand-in", userid = u.userid, username = u.name, userspace = "" });
                case "/kabala":
                    if (Arg(form, "op") != "alluserdatas") throw new Exception("未知操作");
                    return Ok(users.Select(x => new Uid { uid = x.userid, name = x.name, loginid = x.userid }).ToList());
                case "/zalsalio/api/web/api/kabalaexplorer":
                    return Ok(baseUrl + "/explorer");
                case SPACE_API:
                    lock (sync)
                    {
                        return Ok(SpaceOp(Arg(form, "op"), form, userid, baseUrl));
                    }
                case HELPER_CALLBACK:
                    lock (sync)
                    {
                        string filepath = Arg(form, "filepath"), token;
                        if (Arg(form, "op") != "relaseModify") throw new Exception("未知操作");
                        if (state.locks.TryGetValue(filepath, out token) && token == Arg(form, "uptoken"))
                        {
                            state.locks.Remove(filepath);
                            Log("unlock", filepath, userid);
                        }
                        return Ok("");
                    }
            }
            if (path.StartsWith("/helper/token/"))
            {
                lock (sync)
                {
                    return Ok(TaskData(path.Substring("/helper/token/".Length), userid, baseUrl));
                }
            }
            throw new Exception("请求的地址不存在: " + path);
        }

        private JObject Login(Dictionary<string, string> form)
        {
            User u = users.FirstOrDefault(x => x.userid == Arg(form, "userid"));
            if (u == null || u.password != Arg(form, "password"))
            {
                return Error("用户名或密码错误");
            }
            return Ok(NewAccess(u));
        }

        /// <summary>An Access with a key made for this login.</summary>
        private Access NewAccess(User u)
        {
            string id = KStringTools.randomId(), secret = KStringTools.randomId();
            lock (sync)
            {
                keys[id] = new[] { secret, u.userid };
            }
            List<App> apps = new List<App>();
            List<Space> spaces = new List<Space>();
            foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d))
            {
                string name = Path.GetFileName(dir);
                if (name.StartsWith(".")) continue;
                apps.Add(new App { appid = name, appname = name, appimg = "", appindex = "1" });
                spaces.Add(new Space { spaceid = name, spacename = name, spaceapi = SPACE_API, spaceroot = "@" + name, appid = name, registerdriver = "nativefs" });
            }
            return new Access
            {
                accesskey = new Accesskey { accesskeyid = id, accesskeysecret = secret, accesskeydomain = "KABALA", accesskeytime = KTimeTools.getJavaLongTime() },
                userid = u.userid,
                username = u.name,
                tenantid = "t1",
                timezone = "8",
                apps = apps,
                spaces = spaces
            };
        }

        /// <summary>The caller's userid when x-date and x-authorization verify, else null.</summary>
        private string Verify(HttpListenerContext c, Dictionary<string, string> form)
        {
            string date = c.Request.Headers["x-date"];
            string auth = c.Request.Headers["x-authorization"];
            if (date == null || auth == null) return null;
            string idsig = auth.Substring(auth.LastIndexOf(' ') + 1);
            int colon = idsig.IndexOf(':');
            string[] key;
            if (colon <= 0) return null;
            lock (sync)
            {
                if (!keys.TryGetValue(idsig.Substring(0, colon), out key)) return null;
            }
            Dictionary<string, object> payload = form.Count == 0 ? null : form.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
            string resource = KabalaSign.getCanonicalizedResource(c.Request.Url.ToString(), payload);
            return KabalaSign.toSignature(c.Request.HttpMethod, date, resource, key[0]) == idsig.Substring(colon + 1) ? key[1] : null;
        }

        // ===================== helper tasks

        /// <summary>
        /// The web page's part: a task for the helper (op open, modify, download, diff or upload, and
        /// the space paths it is about), answered with its kabala:// link.
        /// </summary>
        private JObject NewTask(Dictionary<string, string> form, string baseUrl)
        {
            User u = users.FirstOrDefault(x => x.userid == Arg(form, "userid"));
            if (u == null || u.password != Arg(form, "password"))
            {
                return Error("用户名或密码错误");
            }
            HelperTask task = new HelperTask { userid = u.userid, op = Arg(form, "op"), paths = Paths(form, "paths"), folder = Arg(form, "folder"), isfile = Arg(form, "isfile") ?? "true" };
            string id = KStringTools.randomId();
            lock (sync)
            {
                tasks[id] = task;
            }
            return Ok("kabala://op/" + Convert.ToBase64String(Encoding.UTF8.GetBytes(baseUrl + "/helper/login/" + id)));
        }

        /// <summary>The link's URL: the login data of the task's user, with the helper's servers.</summary>
        private JObject TaskLogin(string id, string baseUrl)
        {
            HelperTask task;
            lock (sync)
            {
                if (!tasks.TryGetValue(id, out task)) return Error("任务不存在");
            }
            JObject data = JObject.FromObject(NewAccess(users.First(x => x.userid == task.userid)));
            data["ctrlsrv"] = baseUrl;
            data["tokensrv"] = "/helper/token/" + id;
            data["callback"] = HELPER_CALLBACK;
            return Ok(data);
        }

        /// <summary>The task as the helper reads it: {op, token, data}.</summary>
        private JObject TaskData(string id, string userid, string baseUrl)
        {
            HelperTask task;
            if (!tasks.TryGetValue(id, out task) || task.userid != userid) throw new Exception("任务不存在");
            string path = task.paths[0];
            JObject reply = new JObject { { "op", task.op }, { "token", "" } };
            switch (task.op)
            {
                case "open":
                case "modify":
                    {
                        Node node = NodeOf(path, false) ?? throw new Exception("节点不存在: " + path);
                        reply["data"] = new JObject { { "spacepath", path }, { "datadownload", node.isfile ? AskDownload(path, null, baseUrl) : "" }, { "datasize", node.datasize }, { "datahash", node.datahash } };
                        if (task.op == "modify")
                        {
                            // The edit lock, released by the callback with this token.
                            string token;
                            if (state.locks.TryGetValue(path, out token)) throw new Exception("文件已被锁定: " + path);
                            token = KStringTools.randomId();
                            state.locks[path] = token;
                            reply["token"] = token;
                            Log("lock", path, userid);
                        }
                        return reply;
                    }
                case "download":
                    reply["data"] = new JObject { { "folder", task.folder ?? KFileTools.getParentPath(path) }, { "paths", new JArray(task.paths) } };
                    return reply;
                case "diff":
                    {
                        Node node = NodeOf(path, false) ?? throw new Exception("节点不存在: " + path);
                        if (node.versions.Count < 2) throw new Exception("没有历史版本: " + path);
                        KVersion one = node.versions[0], two = node.versions[1];
                        reply["data"] = new JObject {
                            { "file1", new JObject { { "spacepath", path }, { "datadownload", AskDownload(path, one.datahash, baseUrl) }, { "datasize", one.datasize } } },
                            { "file2", new JObject { { "datadownload", AskDownload(path, two.datahash, baseUrl) }, { "datasize", two.datasize } } } };
                        return reply;
                    }
                case "upload":
                    reply["data"] = new JObject { { "dirpath", path }, { "isfile", task.isfile } };
                    return reply;
            }
            throw new Exception("未知操作: " + task.op);
        }

        // ===================== space operations

        private object SpaceOp(string op, Dictionary<string, string> form, string userid, string baseUrl)
        {
            bool hasmeta = !"false".Equals(Arg(form, "hasmeta"), StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "kgetnodes":
                    return Paths(form, "paths").Select(p => NodeOf(p, hasmeta) ?? throw new Exception("节点不存在: " + p)).ToList();
                case "klistdir":
                    return List(Arg(form, "dirpath"), Flag(form, "hasdir"), Flag(form, "hasfile"), Math.Max(1, int.Parse(Arg(form, "depth") ?? "1")), hasmeta);
                case "ktreedir":
                    return Tree(Arg(form, "dirpath"));
                case "domkdirs":
                    {
                        string dirpath = Arg(form, "dirpath");
                        Directory.CreateDirectory(Physical(dirpath));
                        Touch(dirpath, userid);
                        Log("mkdir", dirpath, userid);
                        return NodeOf(dirpath, true);
                    }
                case "dorename":
                    {
                        string src = Arg(form, "path");
                        string dest = KFileTools.getParentPath(src) + "/" + Arg(form, "rename");
                        Move(src, dest);
                        Log("rename", src + " -> " + dest, userid);
                        return NodeOf(dest, true);
                    }
                case "dodeletes":
                    foreach (string p in Paths(form, "paths"))
                    {
                        string full = Existing(p);
                        if (File.Exists(full)) File.Delete(full); else Directory.Delete(full, true);
                        foreach (string k in Under(p)) state.nodes.Remove(k);
                        Log("delete", p, userid);
                    }
                    return "";
                case "domoves":
                    {
                        List<string> srcs = Paths(form, "srcpaths"), dests = Paths(form, "destpaths");
                        for (int i = 0; i < srcs.Count; i++)
                        {
                            // A destination that is a folder takes the source inside it.
                            string dest = Directory.Exists(Physical(dests[i])) ? dests[i] + "/" + KFileTools.getName(srcs[i]) : dests[i];
                            Move(srcs[i], dest);
                            Log("move", srcs[i] + " -> " + dest, userid);
                        }
                        return "";
                    }
                case "copy":
                    {
                        string destdir = Arg(form, "destdir");
                        if (!Directory.Exists(Physical(destdir))) throw new Exception("目标目录不存在: " + destdir);
                        foreach (string src in Paths(form, "srcpaths"))
                        {
                            string dest = destdir + "/" + KFileTools.getName(src);
                            if (Exists(dest)) throw new Exception("目标已存在: " + dest);
                            Copy(Existing(src), Physical(dest));
                            foreach (string k in Under(src))
                                state.nodes[dest + k.Substring(src.Length)] = JsonConvert.DeserializeObject<NodeState>(JsonConvert.SerializeObject(state.nodes[k]));
                            Log("copy", src + " -> " + dest, userid);
                        }
                        return "";
                    }
                case "dosetmetas":
                    {
                        string p = Arg(form, "paths");
                        Existing(p);
                        NodeState st = Touch(p, userid);
                        if (st.meta == null) st.meta = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, string> kv in JsonConvert.DeserializeObject<Dictionary<string, string>>(Arg(form, "meta")))
                            st.meta[kv.Key] = kv.Value;
                        Log("setmeta", p, userid);
                        return NodeOf(p, true);
                    }
                case "kaskdownload":
                    return new Download { url = AskDownload(Arg(form, "filepath"), Arg(form, "datahash"), baseUrl) };
                case "kaskupload":
                    return AskUpload(form, userid, baseUrl);
                case "kexchangeupload":
                    {
                        UploadSession s = Session(Arg(form, "uptoken"));
                        int n = int.Parse(Arg(form, "partnumber"));
                        if (n < 1 || n > s.count) throw new Exception("分块号错误: " + n);
                        // Two storage servers take the parts in turn: odd parts by PUT, even parts
                        // as a multipart form.
                        bool asForm = n % 2 == 0;
                        return new UploadObject
                        {
                            uptoken = s.token,
                            partnumber = n.ToString(),
                            upmethod = asForm ? "POST" : "PUT",
                            httpurl = s.baseurl + "/kpart/" + s.token + "/" + n,
                            httpheaders = new Dictionary<string, string> { { "x-kabala-uptoken", s.token } },
                            httpmultiforms = asForm ? new Dictionary<string, string> { { "partnumber", n.ToString() } } : null
                        };
                    }
                case "kqueryuploaded":
                    {
                        UploadSession s = Session(Arg(form, "uptoken"));
                        List<Update> parts = new List<Update>();
                        for (int n = 1; n <= s.count; n++)
                        {
                            string part = PartFile(s, n);
                            if (File.Exists(part))
                                parts.Add(new Update { uptoken = s.token, partnumber = n, partmd5 = KFileTools.getMD5(part), partsize = new FileInfo(part).Length });
                        }
                        return parts;
                    }
                case "ksubmitupload":
                    return Submit(Session(Arg(form, "uptoken")), Arg(form, "filepath"), userid);
                case "kgetserversynclogs":
                    return state.synclogs;
                case "kgetlockpaths":
                    return state.locks.Keys.ToArray();
            }
            throw new Exception("未知操作: " + op);
        }

        private string AskDownload(string filepath, string datahash, string baseUrl)
        {
            string full = Existing(filepath);
            string file = full;
            if (datahash != null && datahash.Length > 0 && KFileTools.getMD5(full) != datahash)
            {
                file = dataDir + "/blobs/" + datahash;
                if (!File.Exists(file)) throw new Exception("版本不存在: " + datahash);
            }
            string token = KStringTools.randomId();
            downloads[token] = file;
            return baseUrl + "/kdata/" + token;
        }

        private UploadObject AskUpload(Dictionary<string, string> form, string userid, string baseUrl)
        {
            string filepath = Arg(form, "filepath"), md5 = Arg(form, "filemd5");
            long filesize = long.Parse(Arg(form, "filesize")), chunksize = long.Parse(Arg(form, "chunksize"));
            Physical(filepath);
            UploadSession s = new UploadSession
            {
                token = KStringTools.randomId(),
                filepath = filepath,
                md5 = md5,
                userid = userid,
                filesize = filesize,
                partsize = chunksize > 0 ? chunksize : 4 * 1024 * 1024,
                iscreatefile = !"false".Equals(Arg(form, "iscreatefile")),
                baseurl = (Arg(form, "baseurl") ?? "").Length > 0 ? Arg(form, "baseurl") : baseUrl
            };
            s.count = (int)Math.Max(1, (filesize + s.partsize - 1) / s.partsize);
            string held = md5 == null || md5.Length == 0 ? null : FindContent(md5);
            UploadObject reply = new UploadObject
            {
                uptoken = s.token,
                partminsize = "1",
                partmaxsize = s.partsize.ToString(),
                datasrv = "stand-in",
                expiredtime = (KTimeTools.getJavaLongTime() + 1000L * int.Parse(Arg(form, "expiredsecond") ?? "3600")).ToString()
            };
            if (held != null && "true".Equals(Arg(form, "iscreateversion")))
            {
                // The content is held already: the version is made at once and no part is asked.
                WriteVersion(filepath, held, userid, s.iscreatefile);
                reply.partnumber = "0";
                return reply;
            }
            uploads[s.token] = s;
            Directory.CreateDirectory(dataDir + "/parts/" + s.token);
            reply.partnumber = s.count.ToString();
            return reply;
        }

        private object ReceivePart(HttpListenerContext c, string[] tokenAndPart, byte[] body)
        {
            UploadSession s;
            lock (sync)
            {
                s = Session(tokenAndPart[0]);
            }
            if (c.Request.Headers["x-kabala-uptoken"] != s.token) throw new Exception("上传令牌错误");
            int n = int.Parse(tokenAndPart[1]);
            if (n < 1 || n > s.count) throw new Exception("分块号错误: " + n);
            byte[] data = (c.Request.ContentType ?? "").StartsWith("multipart/form-data") ? FormFile(c.Request.ContentType, body) : body;
            File.WriteAllBytes(PartFile(s, n), data);
            return Ok("");
        }

        private Node Submit(UploadSession s, string filepath, string userid)
        {
            if (s.filepath != filepath) throw new Exception("上传路径不符: " + filepath);
            string joined = dataDir + "/parts/" + s.token + "/joined";
            using (FileStream output = File.Create(joined))
            {
                for (int n = 1; n <= s.count; n++)
                {
                    string part = PartFile(s, n);
                    if (!File.Exists(part)) throw new Exception("分块缺失: " + n);
                    long expected = n < s.count ? s.partsize : s.filesize - s.partsize * (s.count - 1);
                    if (new FileInfo(part).Length != expected) throw new Exception("分块大小错误: " + n);
                    byte[] data = File.ReadAllBytes(part);
                    output.Write(data, 0, data.Length);
                }
            }
            if (KFileTools.getMD5(joined) != s.md5) throw new Exception("文件校验失败");
            WriteVersion(filepath, joined, userid, s.iscreatefile);
            uploads.Remove(s.token);
            Directory.Delete(dataDir + "/parts/" + s.token, true);
            return NodeOf(filepath, true);
        }

        /// <summary>Makes the content of source the new current version of spacepath.</summary>
        private void WriteVersion(string spacepath, string source, string userid, bool iscreatefile)
        {
            string full = Physical(spacepath);
            if (!File.Exists(full) && !iscreatefile) throw new Exception("文件不存在: " + spacepath);
            NodeState st = Touch(spacepath, userid);
            List<KVersion> versions = File.Exists(full) ? Versions(full, st) : new List<KVersion>();
            if (versions.Count > 0 && !File.Exists(dataDir + "/blobs/" + versions[0].datahash))
            {
                File.Copy(full, dataDir + "/blobs/" + versions[0].datahash);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            if (source != full) File.Copy(source, full, true);
            versions.Insert(0, new KVersion
            {
                version = versions.Count + 1,
                datahash = KFileTools.getMD5(full),
                datasize = new FileInfo(full).Length,
                vtime = KTimeTools.getJavaLongTime(),
                vuser = userid
            });
            st.versions = versions;
            Log("upload", spacepath, userid);
        }

        private void ServeData(HttpListenerContext c, string token)
        {
            string file;
            lock (sync)
            {
                if (!downloads.TryGetValue(token, out file)) throw new Exception("下载地址无效");
            }
            byte[] data = File.ReadAllBytes(file);
            long from = 0, to = data.Length - 1;
            string range = c.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                string[] fromTo = range.Substring(6).Split('-');
                from = long.Parse(fromTo[0]);
                if (fromTo[1].Length > 0) to = Math.Min(to, long.Parse(fromTo[1]));
                c.Response.StatusCode = 206;
                c.Response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + data.Length);
            }
            c.Response.ContentType = "application/octet-stream";
            c.Response.ContentLength64 = Math.Max(0, to - from + 1);
            c.Response.OutputStream.Write(data, (int)from, (int)Math.Max(0, to - from + 1));
        }

        // ===================== nodes on disk

        /// <summary>The file or folder under root for a space path "@space/...".</summary>
        private string Physical(string spacepath)
        {
            if (spacepath == null || !spacepath.StartsWith("@") || spacepath.Length < 2) throw new Exception("路径不在空间内: " + spacepath);
            string full = Path.GetFullPath(root + "/" + spacepath.Substring(1)).TrimEnd('/');
            string space = spacepath.Substring(1).Split('/')[0];
            if (!full.StartsWith(root + "/") || space.StartsWith(".") || !Directory.Exists(root + "/" + space))
                throw new Exception("路径不在空间内: " + spacepath);
            return full;
        }

        private bool Exists(string spacepath)
        {
            string full = Physical(spacepath);
            return File.Exists(full) || Directory.Exists(full);
        }

        private string Existing(string spacepath)
        {
            if (!Exists(spacepath)) throw new Exception("节点不存在: " + spacepath);
            return Physical(spacepath);
        }

        private Node NodeOf(string spacepath, bool hasmeta)
        {
            string full = Physical(spacepath);
            bool isfile = File.Exists(full);
            if (!isfile && !Directory.Exists(full)) return null;
            NodeState st;
            state.nodes.TryGetValue(spacepath, out st);
            return new Node
            {
                path = spacepath,
                showpath = spacepath.IndexOf('/') < 0 ? spacepath.Substring(1) : KFileTools.getName(spacepath),
                isfile = isfile,
                cuser = st != null ? st.cuser : "system",
                ctime = st != null ? st.ctime : KTimeTools.dateTime2JavaTime(isfile ? File.GetLastWriteTime(full) : Directory.GetLastWriteTime(full)),
                cnum = st != null ? st.cnum : 0,
                meta = hasmeta && st != null ? st.meta : null,
                versions = isfile ? Versions(full, st) : new List<KVersion>()
            };
        }

        /// <summary>The kept versions, with the content on disk as versions[0].</summary>
        private List<KVersion> Versions(string full, NodeState st)
        {
            List<KVersion> versions = st != null && st.versions != null ? new List<KVersion>(st.versions) : new List<KVersion>();
            string md5 = KFileTools.getMD5(full);
            if (versions.Count == 0 || versions[0].datahash != md5)
            {
                versions.Insert(0, new KVersion
                {
                    version = versions.Count + 1,
                    datahash = md5,
                    datasize = new FileInfo(full).Length,
                    vtime = KTimeTools.dateTime2JavaTime(File.GetLastWriteTime(full)),
                    vuser = "system"
                });
            }
            return versions;
        }

        private List<Node> List(string dirpath, bool hasdir, bool hasfile, int depth, bool hasmeta)
        {
            string full = Existing(dirpath);
            List<Node> nodes = new List<Node>();
            foreach (string dir in Directory.GetDirectories(full).OrderBy(d => d))
            {
                string child = dirpath + "/" + Path.GetFileName(dir);
                if (hasdir) nodes.Add(NodeOf(child, hasmeta));
                if (depth > 1) nodes.AddRange(List(child, hasdir, hasfile, depth - 1, hasmeta));
            }
            if (hasfile)
            {
                foreach (string file in Directory.GetFiles(full).OrderBy(f => f))
                    nodes.Add(NodeOf(dirpath + "/" + Path.GetFileName(file), hasmeta));
            }
            return nodes;
        }

        private JArray Tree(string dirpath)
        {
            JArray tree = new JArray();
            foreach (Node node in List(dirpath, true, true, 1, true))
            {
                JObject item = JObject.FromObject(node);
                if (!node.isfile) item["children"] = Tree(node.path);
                tree.Add(item);
            }
            return tree;
        }

        private void Move(string src, string dest)
        {
            string from = Existing(src), to = Physical(dest);
            if (Exists(dest)) throw new Exception("目标已存在: " + dest);
            if (File.Exists(from)) File.Move(from, to); else Directory.Move(from, to);
            foreach (string k in Under(src))
            {
                state.nodes[dest + k.Substring(src.Length)] = state.nodes[k];
                state.nodes.Remove(k);
            }
        }

        private static void Copy(string from, string to)
        {
            if (File.Exists(from))
            {
                File.Copy(from, to);
                return;
            }
            Directory.CreateDirectory(to);
            foreach (string entry in Directory.GetFileSystemEntries(from))
                Copy(entry, to + "/" + Path.GetFileName(entry));
        }

        /// <summary>The kept nodes at spacepath and below it.</summary>
        private List<string> Under(string spacepath)
        {
            return state.nodes.Keys.Where(k => k == spacepath || k.StartsWith(spacepath + "/")).ToList();
        }

        private NodeState Touch(string spacepath, string userid)
        {
            NodeState st;
            if (!state.nodes.TryGetValue(spacepath, out st))
            {
                st = new NodeState { cuser = userid, ctime = KTimeTools.getJavaLongTime() };
                state.nodes[spacepath] = st;
            }
            st.cnum++;
            return st;
        }

        /// <summary>Records a change in the sync log and saves the state.</summary>
        private void Log(string op, string path, string userid)
        {
            state.synclogs.Add(new Dictionary<string, object> { { "op", op }, { "path", path }, { "userid", userid }, { "time", KTimeTools.getJavaLongTime() } });
            File.WriteAllText(dataDir + "/state.json", JsonConvert.SerializeObject(state));
        }

        /// <summary>A stored copy of the content with this md5: a kept version or a file in a space.</summary>
        private string FindContent(string md5)
        {
            if (File.Exists(dataDir + "/blobs/" + md5)) return dataDir + "/blobs/" + md5;
            foreach (string dir in Directory.GetDirectories(root).Where(d => !Path.GetFileName(d).StartsWith(".")))
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    if (KFileTools.getMD5(file) == md5) return file;
            return null;
        }

        private UploadSession Session(string token)
        {
            UploadSession s;
            if (token == null || !uploads.TryGetValue(token, out s)) throw new Exception("上传令牌无效");
            return s;
        }

        private string PartFile(UploadSession s, int n)
        {
            return dataDir + "/parts/" + s.token + "/" + n;
        }

        // ===================== wire format

        public static JObject Ok(object data)
        {
            return new JObject { { "code", 0 }, { "data", data == null ? null : JToken.FromObject(data) }, { "errtip", "" } };
        }

        public static JObject Error(string errtip)
        {
            return new JObject { { "code", 1 }, { "data", "" }, { "errtip", errtip } };
        }

        private static void Reply(HttpListenerContext c, object reply)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
            c.Response.ContentType = "application/json;charset=utf-8";
            c.Response.ContentLength64 = bytes.Length;
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] ReadAll(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }

        /// <summary>Form fields as sent: values stay escaped, as the signature covers them so.</summary>
        private static Dictionary<string, string> ParseForm(byte[] body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) form[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            return form;
        }

        private static string Arg(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? Uri.UnescapeDataString(value) : null;
        }

        private static bool Flag(Dictionary<string, string> form, string name)
        {
            return "true".Equals(Arg(form, name), StringComparison.OrdinalIgnoreCase);
        }

        private static List<string> Paths(Dictionary<string, string> form, string name)
        {
            return JsonConvert.DeserializeObject<List<string>>(Arg(form, name));
        }

        /// <summary>The bytes of the "file" field of a multipart form.</summary>
        private static byte[] FormFile(string contentType, byte[] body)
        {
            byte[] end = Encoding.ASCII.GetBytes("\r\n--" + contentType.Substring(contentType.IndexOf("boundary=") + 9));
            int name = IndexOf(body, Encoding.ASCII.GetBytes("name=\"file\""), 0);
            int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), name) + 4;
            return body.Skip(start).Take(IndexOf(body, end, start) - start).ToArray();
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            throw new Exception("表单格式错误");
        }
    }
}

/*
 * Tests for the commons helpers, each working on its own scratch data. KHttpClient calls go to a
 * loopback listener whose handler serves byte ranges from /file, answers 404 on /missing, and
 * otherwise echoes the method, the x-k header, the body and the query. KSQLiteTools runs against a
 * database file in a fresh temp folder. KCacheTools is tried on a library with a random name and
 * on the default cache. KFileTools, KStringTools and KTimeTools are checked against a real folder
 * and fixed inputs.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using com.zalsalio.kabala.commons;
using Xunit;

namespace kabala.tests
{
    public class CommonsTests
    {
        /// <summary>
        /// Each call makes a new folder named with a random id, so tests never see each other's
        /// files. It exists before it is returned, so callers can write into it at once.
        /// </summary>
        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "kabala-" + KStringTools.randomId());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The status is set before any body byte is written, because HttpListenerResponse sends
        /// its headers on the first write and cannot change the status after that.
        /// </summary>
        private static void Answer(HttpListenerContext c, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            c.Response.StatusCode = status;
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Every KHttpClient call reaches the server and returns its answer.</summary>
        [Fact]
        public void HttpClientCallsReachTheServer()
        {
            // Ten ASCII digits, so each byte offset equals the digit stored there: a range from 4
            // reads back as "456789".
            byte[] content = Encoding.ASCII.GetBytes("0123456789");
            using (Loopback server = new Loopback(c =>
            {
                // The body is read on every request, so GETs give an empty string here.
                string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                if (c.Request.Url.AbsolutePath == "/file")
                {
                    string range = c.Request.Headers["Range"];
                    // Only the open-ended range form is handled. For "bytes=4-", Substring(6)
                    // gives "4-", and trimming '-' leaves 4.
                    int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                    c.Response.StatusCode = range == null ? 200 : 206;
                    c.Response.OutputStream.Write(content, from, content.Length - from);
                    return;
                }
                if (c.Request.Url.AbsolutePath == "/missing")
                {
                    Answer(c, 404, "gone");
                    return;
                }
                Answer(c, 200, c.Request.HttpMethod + " " + c.Request.Headers["x-k"] + " " + body + c.Request.Url.Query);
            }))
            {
                // The value "x&y=z" shows the encoding rules. GET and POST percent-encode it as
                // x%26y%3Dz, while DELETE sends the whole form as a JSON body with the raw value.
                Dictionary<string, object> form = new Dictionary<string, object> { { "a", "1" }, { "b", "x&y=z" } };
                Dictionary<string, string> headers = new Dictionary<string, string> { { "x-k", "v" } };
                Assert.Equal("GET v", KHttpClient.doGet(server.Url + "echo", null, headers).getResponseString());
                Assert.Equal("GET v ?a=1&b=x%26y%3Dz", KHttpClient.doGet(server.Url + "echo", form, headers).getResponseString());
                Assert.Equal("POST v a=1&b=x%26y%3Dz", KHttpClient.doPost(server.Url + "echo", form, headers).getResponseString());
                Assert.Equal("DELETE v {\"a\":\"1\",\"b\":\"x&y=z\"}", KHttpClient.doDelete(server.Url + "echo", form, headers).getResponseString());
                // doPutStream sends the stream as the raw body, so the echo ends with the ten
                // digits as they are.
                Assert.Equal("PUT v 0123456789", KHttpClient.doPutStream(server.Url + "echo", headers, new MemoryStream(content)).getResponseString());

                // The upload body is multipart, so the echo contains a part named "file" that
                // holds the stream's bytes.
                string upload = KHttpClient.doUpload(server.Url + "echo", "POST", headers, null, new MemoryStream(content)).getResponseString();
                Assert.StartsWith("POST v", upload);
                Assert.Contains("name=\"file\"", upload);
                Assert.Contains("0123456789", upload);
                // Each text field of the dictionary becomes its own part, with its name, a blank
                // CRLF line, and then the value.
                string form2 = KHttpClient.doUploadMutilform(server.Url + "echo", "POST", headers,
                    new Dictionary<string, string> { { "key", "k1" } }, new MemoryStream(content)).getResponseString();
                Assert.Contains("name=\"key\"\r\n\r\nk1", form2);
                Assert.Contains("0123456789", form2);

                // An offset of 4 makes the client ask for a range, so the handler answers 206 with
                // only the bytes from index 4.
                KHttpResponse ranged = KHttpClient.doDownload(server.Url + "file", 4);
                Assert.Equal(206, ranged.getStatusCode());
                Assert.Equal("456789", new StreamReader(ranged.getResponseStream()).ReadToEnd());
                Assert.Equal("0123456789", KHttpClient.doDownload(server.Url + "file").getResponseString());

                // An error status throws its message with the body.
                Exception e = Assert.Throws<Exception>(() => KHttpClient.doGet(server.Url + "missing").getResponseString());
                // The thrown message carries the status code in parentheses and also the response
                // body.
                Assert.Contains("(404)", e.Message);
                Assert.Contains("gone", e.Message);
            }
            // With no server to answer, the call itself fails.
            Assert.Throws<WebException>(() => KHttpClient.doGet("http://127.0.0.1:" + Loopback.FreePort() + "/"));
        }

        /// <summary>KSQLiteTools on a temporary database under Mono.</summary>
        [Fact]
        public void SQLiteCreatesInsertsAndReadsBack()
        {
            // A name that is not a file yet is taken from the working folder.
            string db = Path.Combine(TempDir(), "t.db");
            // A zero-byte file is a valid empty SQLite database, which SQLite fills on its first
            // write.
            File.WriteAllBytes(db, new byte[0]);
            // Each column is given as name, type and size, with the size left empty where the type
            // takes none.
            KSQLiteTools.createTable(db, "person", new string[][] { new[] { "id", "integer", "" }, new[] { "name", "varchar", "50" } });
            Assert.True(KSQLiteTools.existTable(db, "person"));
            // An empty table reads as null, like a failed query.
            Assert.Null(KSQLiteTools.execuQuery(db, "select * from person"));

            // Values are bound to @1 and @2 in array order. The quote and the drop statement are
            // stored as plain text, which the read-back of row 0 and the later existTable check
            // confirm.
            KSQLiteTools.execute(db, "insert into person (id, name) values (@1, @2)", new object[] { 1, "Ann'; drop table person;--" });
            KSQLiteTools.execute(db, "insert into person (id, name) values (@1, @2)", new object[] { 2, "Bob" });

            // Every column comes back as a string, so the integer id reads "1".
            string[][] rows = KSQLiteTools.execuQuery(db, "select id, name from person order by id");
            Assert.Equal(new[] { "1", "Ann'; drop table person;--" }, rows[0]);
            Assert.Equal(new[] { "2", "Bob" }, rows[1]);
            // The JSON form keys each row's values by column name.
            List<Dictionary<string, object>> json = KSQLiteTools.execuQueryJSON(db, "select name from person where id = 2");
            Assert.Equal("Bob", json[0]["name"]);
            // countQuery gives the scalar as a number, here 2 rows.
            Assert.Equal(2, KSQLiteTools.countQuery(db, "select count(*) from person"));

            // Failures are logged and give null, not an exception.
            Assert.False(KSQLiteTools.existTable(db, "nothing"));
            // After the table is dropped, existTable reports false for it.
            KSQLiteTools.deleteTable(db, "person");
            Assert.False(KSQLiteTools.existTable(db, "person"));
        }

        /// <summary>Named caches keep their entries until cleared; unknown ones refuse.</summary>
        [Fact]
        public void CacheKeepsNamedLibraries()
        {
            // A random name ensures the library was never registered. On such a name, setMyCache
            // throws and getMyCache gives null.
            string lib = "lib-" + KStringTools.randomId();
            Assert.Throws<Exception>(() => KCacheTools.setMyCache(lib, "k", 1));
            Assert.Null(KCacheTools.getMyCache(lib, "k"));

            // Once the library is registered, its entries can be set. removeMyCacheKeys then
            // empties it but keeps it registered, so getMyCacheKeys returns an empty list instead
            // of throwing.
            KCacheTools.registerCache(lib, 60);
            KCacheTools.setMyCache(lib, "k", "v");
            KCacheTools.setMyCache(lib, "k2", "v2");
            Assert.True(KCacheTools.containsMyCache(lib, "k"));
            Assert.Equal("v", KCacheTools.getMyCache(lib, "k"));
            KCacheTools.removeMyCacheKeys(lib);
            Assert.Empty(KCacheTools.getMyCacheKeys(lib));

            // The default cache takes a lifetime with each entry. An entry given -1 is already
            // expired, so containsCache reports false.
            KCacheTools.setCache("default-k", "d", 60);
            Assert.Equal("d", KCacheTools.getCache("default-k"));
            KCacheTools.setCache("expired-k", "d", -1);
            Assert.False(KCacheTools.containsCache("expired-k"));
        }

        /// <summary>Files and folders through KFileTools, with the string and time rules.</summary>
        [Fact]
        public void FileToolsWorkOnDisk()
        {
            // The folder does not exist yet; createDirs makes it and its sub folder in one call.
            string dir = TempDir() + "/a";
            Assert.True(KFileTools.createDirs(dir + "/sub"));
            Assert.True(KFileTools.createFile(dir + "/f.txt", new MemoryStream(Encoding.ASCII.GetBytes("hello"))));
            // getMD5 gives the lowercase hex digest of the file's bytes.
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", KFileTools.getMD5(dir + "/f.txt"));
            Assert.Equal(5, KFileTools.getFileSize(dir + "/f.txt"));
            // renameFile takes only the new name, so the file stays in the same folder.
            Assert.True(KFileTools.renameFile(dir + "/f.txt", "g.txt"));
            Assert.False(KFileTools.isFile(dir + "/f.txt"));
            Assert.True(KFileTools.copyFile(dir + "/g.txt", dir + "/sub/h.txt"));
            // Copying onto an existing target throws instead of overwriting.
            Assert.Throws<Exception>(() => KFileTools.copyFile(dir + "/g.txt", dir + "/sub/h.txt"));

            // Folders first, then files.
            string[][] list = KFileTools.getDirList(dir, true, true);
            // Each entry is the name plus "true" for a folder or "false" for a file. With both
            // flags false the result is null.
            Assert.Equal(new[] { "sub", "true" }, list[0]);
            Assert.Equal(new[] { "g.txt", "false" }, list[1]);
            Assert.Null(KFileTools.getDirList(dir, false, false));
            // Here 10 is g.txt (5 bytes) plus sub/h.txt (5 bytes). GetDirectoryLength counts only
            // the top-level files, which gives 5.
            Assert.Equal(10, KFileTools.GetAllDirectoryLength(dir));
            Assert.Equal(5, KFileTools.GetDirectoryLength(dir));

            // deleteDirs empties the folder but leaves it in place; deleteDir then removes the
            // folder itself.
            Assert.True(KFileTools.deleteDirs(dir));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Assert.True(KFileTools.deleteDir(dir));
            Assert.False(KFileTools.isDir(dir));

            // Backslashes become slashes and a trailing separator is ignored, so "a\b\c\" has
            // parent "a/b". A child of the root gives "/", and a bare name gives "".
            Assert.Equal("a/b", KFileTools.getParentPath("a\\b\\c\\"));
            Assert.Equal("/", KFileTools.getParentPath("/x"));
            Assert.Equal("", KFileTools.getParentPath("x"));
            // getName skips doubled and trailing slashes. getFileExt takes the text after the last
            // dot. For ".cfg", getPureName is empty because nothing comes before the dot.
            Assert.Equal("c", KFileTools.getName("a//b/c/"));
            Assert.Equal("mp4", KFileTools.getFileExt("a/hello.world.mp4"));
            Assert.Equal("", KFileTools.getPureName(".cfg"));

            // Mixed and repeated separators collapse into single forward slashes.
            Assert.Equal("C:/a/b/c", KStringTools.ParsePath("C:\\a\\\\b//c"));
            // 1536 / 1024 = 1.5, shown with two decimals as "1.50 KB". A negative size gives "0".
            Assert.Equal("1.50 KB", KStringTools.formatSize(1536));
            Assert.Equal("0", KStringTools.formatSize(-1));
            // Unparsable text gives -1. stringExit matches without regard to case and passes over
            // null entries.
            Assert.Equal(-1, KStringTools.toLong("x"));
            Assert.True(KStringTools.stringExit(new[] { null, "ABC" }, "abc"));

            DateTime t = new DateTime(2024, 1, 2, 3, 4, 5);
            // A gap of 26 hours shows as "02:00:00": the whole day is not part of the result.
            Assert.Equal("02:00:00", KTimeTools.DateDiff(t, t.AddHours(26)));
            // With the later time first, 47 hours counts as 1 day, because the fraction of a day
            // is dropped.
            Assert.Equal(1, KTimeTools.DayDiff(t.AddHours(47), t));
            // Java time is shown at a fixed UTC+8.
            long java = KTimeTools.dateTime2JavaTime(DateTime.SpecifyKind(t, DateTimeKind.Utc));
            // The UTC input turned into a Java long and back comes out eight hours ahead of the
            // input.
            Assert.Equal(t.AddHours(8), KTimeTools.javaLongTime2DateTime(java));
        }
    }
}

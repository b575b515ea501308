/*
 * Main logs in with the server, user id and password from the command line and passes the returned
 * access to KabalaConfig.setaccess, then either opens a picker or runs a round trip through the
 * first space. The round trip lists the spaces and that space's root, makes an example folder,
 * uploads the local file under its own name with its MD5, and reads the node back for its version
 * and hash. It then downloads the file beside the original and compares the MD5s. showDialog reads
 * arguments from index 4 on.
 */
using System;
using System.Collections.Generic;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk;
using kabala.sdk.bean;
using kabala.sdk.components;
using kabala.sdk.upload;
using System.Windows.Forms;

namespace KabalaExample
{
    /// <summary>
    /// SDK example: log in, list the spaces and a folder, make a folder, upload a local file into
    /// it and download it back.
    /// Start: mono KabalaExample.exe &lt;server&gt; &lt;userid&gt; &lt;password&gt; &lt;local file&gt;
    /// Or, after logging in, show a picker and print what it returns:
    /// ... dialog cloud|top &lt;includeFile&gt; &lt;singleModel&gt; [space], or ... dialog local
    /// </summary>
    class Example
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Four arguments are needed, because args[3] is read next whether it names a file or
            // "dialog".
            string server = args[0], userid = args[1], password = args[2];

            string login = DriverManage.login(server, userid, password, null);
            Access access = ResponseJSON.toData<Access>(login);
            KabalaConfig.setaccess(server, access);
            Console.WriteLine("logged in as " + access.username);
            if (args[3] == "dialog")
            {
                Console.WriteLine("chosen: " + showDialog(args));
                return;
            }
            string file = System.IO.Path.GetFullPath(args[3]);

            List<Space> spaces = SpaceManage.findincludappspaces();
            foreach (Space space in spaces)
                Console.WriteLine("space " + space.spaceroot + " (" + SpaceManage.space2app(space).appname + ")");
            // This throws when no space is returned.
            string root = spaces[0].spaceroot;
            foreach (Node node in SpaceManage.listdir(root))
                Console.WriteLine((node.isfile ? "file   " : "folder ") + node.path + " " + node.datasize);

            string dir = root + "/example";
            SpaceManage.mkdir(dir);
            string cloudfile = dir + "/" + KFileTools.getName(file);
            // The status is only printed, not checked.
            int status = new KabalaUploader().upload(file, KFileTools.getMD5(file), cloudfile, null);
            Node uploaded = SpaceManage.getnode(cloudfile);
            Console.WriteLine("uploaded " + cloudfile + " status " + status + " version " + uploaded.versions[0].version + " md5 " + uploaded.datahash);

            string local = file + ".download";
            KFileTools.deleteFile(local);
            string url = SpaceManage.askdownload(cloudfile, null, null, null, null, null);
            new KabalaDownload().download(local, url, uploaded.datasize, null);
            // Both MD5s are compared, so the output shows whether the round trip kept the bytes.
            Console.WriteLine("downloaded " + local + " md5 " + KFileTools.getMD5(local)
                + (KFileTools.getMD5(local) == KFileTools.getMD5(file) ? " (same bytes)" : " (DIFFERENT)"));
        }

        /// <summary>
        /// cloud: KabalaBrowserDialog; top: the same hosted by TopForm; local: LocalBrowserDialog.
        /// </summary>
        static string showDialog(string[] args)
        {
            // "local" needs no more arguments; the other modes read args[5] and args[6] with
            // bool.Parse, which throws on anything but true or false.
            if (args[4] == "local")
            {
                LocalBrowserDialog local = new LocalBrowserDialog();
                local.ShowDialog();
                return local.SelectPath();
            }
            bool includeFile = bool.Parse(args[5]), singleModel = bool.Parse(args[6]);
            // An eighth argument limits the tree to that one space path.
            KabalaBrowserDialog dialog = args.Length > 7 ? new KabalaBrowserDialog(includeFile, singleModel, args[7])
                : new KabalaBrowserDialog(includeFile, singleModel);
            if (args[4] == "top")
                Application.Run(new TopForm(dialog));
            else
                dialog.ShowDialog();
            return dialog.SelectPath();
        }
    }
}

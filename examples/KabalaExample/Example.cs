using System;
using System.Collections.Generic;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk;
using kabala.sdk.bean;
using kabala.sdk.upload;

namespace KabalaExample
{
    /// <summary>
    /// SDK example: log in, list the spaces and a folder, make a folder, upload a local file into
    /// it and download it back.
    /// Start: mono KabalaExample.exe &lt;server&gt; &lt;userid&gt; &lt;password&gt; &lt;local file&gt;
    /// </summary>
    class Example
    {
        static void Main(string[] args)
        {
            string server = args[0], userid = args[1], password = args[2], file = System.IO.Path.GetFullPath(args[3]);

            string login = DriverManage.login(server, userid, password, null);
            Access access = ResponseJSON.toData<Access>(login);
            KabalaConfig.setaccess(server, access);
            Console.WriteLine("logged in as " + access.username);

            List<Space> spaces = SpaceManage.findincludappspaces();
            foreach (Space space in spaces)
                Console.WriteLine("space " + space.spaceroot + " (" + SpaceManage.space2app(space).appname + ")");
            string root = spaces[0].spaceroot;
            foreach (Node node in SpaceManage.listdir(root))
                Console.WriteLine((node.isfile ? "file   " : "folder ") + node.path + " " + node.datasize);

            string dir = root + "/example";
            SpaceManage.mkdir(dir);
            string cloudfile = dir + "/" + KFileTools.getName(file);
            int status = new KabalaUploader().upload(file, KFileTools.getMD5(file), cloudfile, null);
            Node uploaded = SpaceManage.getnode(cloudfile);
            Console.WriteLine("uploaded " + cloudfile + " status " + status + " version " + uploaded.versions[0].version + " md5 " + uploaded.datahash);

            string local = file + ".download";
            KFileTools.deleteFile(local);
            string url = SpaceManage.askdownload(cloudfile, null, null, null, null, null);
            new KabalaDownload().download(local, url, uploaded.datasize, null);
            Console.WriteLine("downloaded " + local + " md5 " + KFileTools.getMD5(local)
                + (KFileTools.getMD5(local) == KFileTools.getMD5(file) ? " (same bytes)" : " (DIFFERENT)"));
        }
    }
}

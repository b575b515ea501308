/*
 * Downloads a URL into a side file named localpath plus .kabala, resuming from that file's current
 * length. The side file is renamed to the target name only after its size equals datasize.
 * Progress flows from ProgressStream's BytesRead through onProgress to the _reportDelegate event,
 * throttled by lastReportTime. That field is static and so shared by every instance. setStop
 * pauses and resumes the copy loop.
 */
using System;
using System.IO;
using System.Threading;
using com.zalsalio.kabala.commons;

namespace kabala.sdk.upload
{
    public class KabalaDownload
    {
        public delegate void DownloadProgressEventReportDelegate(object sender, UploadProgressEventArgs args);

        /// <summary>
        /// Holds the time of the last progress report. Because it is shared by all instances,
        /// concurrent downloads also throttle each other's reports.
        /// </summary>
        static long lastReportTime = 0;

        /**下载状态返回码, 有相同时期 */
        public static int DOWNLOAD_EXIST = 10; //文件已经存在
        public static int DOWNLOAD_SKIP = 20; //急速上传命中
        public static int DOWNLOAD_HIT = 30; //无法命中急速上传,一切OK, 且采用了续传
        public static int DOWNLOAD_DEFAULT = 40; //无法命中急速上传,一切OK

        /// <summary>
        /// 进度输出延迟处理
        /// </summary>
        /// <param name="dataread"></param>
        protected virtual void onProgress(long startTime, String speed, long dataread, long datasize)
        {
            if (_reportDelegate != null)
            {
                UploadProgressEventArgs e = new UploadProgressEventArgs(startTime, speed, dataread, datasize);
                _reportDelegate(this, e);
            }
        }


        /// <summary>
        /// 进度和提示设置
        /// </summary>
        public event DownloadProgressEventReportDelegate _reportDelegate;

        /// <summary>
        /// While this is true, the copy loop sleeps in 2000 ms steps after each written chunk. A
        /// pause therefore takes effect after at most one 1 MiB buffer, and clearing it resumes the
        /// copy.
        /// </summary>
        bool isStop = false;

        public void setStop(bool isStop)
        {
            this.isStop = isStop;
        }


        /**
       * 提供KabalaSpace和KabalaHttpClient 分流之后的本地文件读取流. <br/>
       */
        public void pStream_BytesRead(object sender, ProgressStreamReportEventArgs args)
        {
        }

        /**
          * 根据SpaceManage.askdownload返回值下载对应文档 
          * @param localpath
          *            保存的全路径
          * @param downloadUrl
          *            SpaceManage.askdownload返回值
          * @throws Exception
          */
        public int download(String localpath, String downloadUrl, long datasize,
            DownloadProgressEventReportDelegate reportDelegate)
        {
            // An existing target returns at once without any request, so a finished file is not
            // written again.
            if (KFileTools.isFile(localpath))
            {
                return DOWNLOAD_EXIST;
            }

            // Assigning here replaces any earlier subscribers with this one, and a null delegate
            // turns progress reports off.
            this._reportDelegate = reportDelegate;

            String file = KFileTools.getName(localpath);
            String filedir = KFileTools.getParentPath(localpath);
            if (!KFileTools.isDir(filedir))
            {
                KFileTools.createDirs(filedir);
            }

            // A zero size creates the empty file directly without contacting the server.
            if (datasize == 0)
            {
                KFileTools.createEmptyFile(localpath);
                return DOWNLOAD_DEFAULT;
            }

            //获取文件断点续传位置
            long start = 0;
            // The partial file's length is the resume offset. With datasize 1000 and a 400-byte
            // partial file, start is 400 and 600 more bytes are expected.
            if (KFileTools.isFile(localpath + ".kabala"))
            {
                start = KFileTools.getFileSize(localpath + ".kabala");
            }

            //开始下载
            KHttpResponse resp = null;
            int timeout = 10000;

            try
            {
                resp = KHttpClient.doDownload(downloadUrl, start, timeout);

                long startTime = KTimeTools.getJavaLongTime();
                long currentRead = 0;

                // The stream's expected length covers only the remaining bytes. Reports add start
                // back, so the reported progress runs up to datasize.
                using (ProgressStream pStream = new ProgressStream(resp.getResponseStream(), 0, datasize - start))
                {
                    ProgressStreamReportDelegate myDelegate = delegate(object sender, ProgressStreamReportEventArgs args)
                    {
                        currentRead = currentRead + args.BytesMoved;
                        long nowTime = KTimeTools.getJavaLongTime();
                        if (nowTime - lastReportTime > 100)
                        {
                            long elapsedms = nowTime - startTime;
                            // Elapsed time of zero counts as 1 so the division below can't fail.
                            // Example: 2,000,000 bytes read after 500 gives 4,000,000 per second
                            // before formatSize.
                            if (!(elapsedms > 0))
                                elapsedms = 1;
                            long speed = currentRead * 1000 / elapsedms;
                            onProgress(startTime, KStringTools.formatSize(speed) + "/s", start + currentRead, datasize);
                            lastReportTime = nowTime;
                        }
                    };
                    pStream.BytesRead += myDelegate;
                    // Create truncates the file when there is nothing to resume. Append keeps the
                    // partial bytes so the new data follows them.
                    using (FileStream writeStream = new FileStream(localpath + ".kabala",
                                                                   start <= 0 ? FileMode.Create : FileMode.Append))
                    {
                        byte[] buffer = new byte[1024 * 1024];
                        int size = 0;
                        while ((size = pStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            writeStream.Write(buffer, 0, size);
                            while (isStop)
                            {
                                Thread.Sleep(2000);
                            }
                        }
                    } // end using
                } // end using
            }
            catch (Exception e)
            {
                // Any failure in the request or the copy is rethrown with the original as the
                // inner exception. The partial file stays in place for a later resume.
                throw new Exception("无法连接到服务器!", e);
            }

            // A size mismatch is reported before the rename, so a wrong-sized file never takes
            // localpath.
            if (KFileTools.getFileSize(localpath + ".kabala") != datasize)
            {
                throw new Exception("文件下载异常! 实际为=" + KFileTools.getFileSize(localpath + ".kabala") + " 理应为=" + datasize);
            }
            // The rename gets only the file name taken from localpath earlier, not the full path.
            KFileTools.renameFile(localpath + ".kabala", file);
            return DOWNLOAD_DEFAULT;
        }
    }
}

/*
 * Sends a local file to the cloud in parts. send reads the file front to back, one part at a time,
 * and keeps each part's MD5 keyed by its number. It checks those MD5s and sizes against the
 * server's list before it submits. The askupload reply supplies the uptoken used by every later
 * call and the part size used for slicing. upload and QuickUpload differ only in the chunk size
 * they request. A progress delegate, when given, gets bytes done across the whole file and the
 * average speed since the start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk.bean;

namespace kabala.sdk.upload
{
    /// <summary>
    /// Uploads a local file as the new version of a cloud file: askupload, then for each part
    /// exchangeupload and the part's bytes sent as the reply says, queryuploaded to check the
    /// parts, and submitupload. Returns KabalaDownload's status codes and throws on failure.
    /// </summary>
    public class KabalaUploader
    {
        /// <summary>
        /// 分块大小
        /// </summary>
        public static long CHUNK_SIZE = 4 * 1024 * 1024;

        public int upload(String file, String md5, String spacepath, ProgressUploadStreamReportDelegate progress)
        {
            // Asks for parts of CHUNK_SIZE (4 MiB). The slicing below uses the server's
            // partmaxsize, not this request.
            return send(file, md5, spacepath, CHUNK_SIZE, progress);
        }

        /// <summary>
        /// The whole file as one part.
        /// </summary>
        public int QuickUpload(String file, String md5, String spacepath)
        {
            // Requests one chunk the size of the whole file, kept at least 1 so that an empty file
            // does not request a chunk size of 0.
            return send(file, md5, spacepath, Math.Max(1, KFileTools.getFileSize(file)), null);
        }

        private int send(String file, String md5, String spacepath, long chunksize, ProgressUploadStreamReportDelegate progress)
        {
            long filesize = KFileTools.getFileSize(file);
            // A negative size stands for a file that can't be read, so nothing is asked of the
            // server.
            if (filesize < 0)
            {
                throw new Exception("文件不存在: " + file);
            }
            UploadObject ask = SpaceManage.askupload(spacepath, md5, filesize, chunksize, 3600, null, true, true, KabalaBase.baseServer);
            int parts = KStringTools.toInt(ask.partnumber);
            // No part asked: the server holds this content and made the version at once.
            if (parts == 0)
            {
                return KabalaDownload.DOWNLOAD_SKIP;
            }
            // The part size comes from the reply. A size of 0 would give empty parts that never
            // advance through the file, so it is rejected with negative part counts.
            long partsize = KStringTools.toLong(ask.partmaxsize);
            if (parts < 0 || partsize <= 0)
            {
                throw new Exception("上传申请无效: " + spacepath);
            }

            long startTime = KTimeTools.getJavaLongTime();
            long sent = 0;
            Dictionary<long, String> partmd5s = new Dictionary<long, String>();
            using (Stream input = KFileTools.getFileInputOnlyReadStream(file))
            {
                for (int n = 1; n <= parts; n++)
                {
                    // Part n covers bytes partsize*(n-1) onward and the last part takes the
                    // remainder: a 10 MiB file with 4 MiB parts gives 4, 4 and 2 MiB.
                    byte[] data = new byte[Math.Min(partsize, filesize - partsize * (n - 1))];
                    int read = 0;
                    // Stream.Read may return fewer bytes than asked, so it loops until the part is
                    // full; an early end of file throws instead of sending a short part.
                    while (read < data.Length)
                    {
                        int size = input.Read(data, read, data.Length - read);
                        if (size <= 0) throw new Exception("文件读取失败: " + file);
                        read += size;
                    }
                    partmd5s[n] = md5Of(data);

                    UploadObject target = SpaceManage.exchangeupload(spacepath, ask.uptoken, n, KabalaBase.baseServer);
                    // The stream starts at sent with the file size as its length, so its Position
                    // is the byte count for the whole file, not for this part.
                    using (ProgressStream pStream = new ProgressStream(new MemoryStream(data), sent, filesize))
                    {
                        if (progress != null)
                        {
                            pStream.BytesRead += delegate(object sender, ProgressStreamReportEventArgs args)
                            {
                                // Average speed since startTime, with elapsed time at least 1 ms
                                // to avoid dividing by zero: 8 MiB done after 2000 ms reports 4
                                // MiB/s.
                                long elapsedms = Math.Max(1, KTimeTools.getJavaLongTime() - startTime);
                                long done = ((ProgressStream)sender).Position;
                                progress(this, new ProgressUploadStreamReportEventArgs(startTime,
                                    KStringTools.formatSize(done * 1000 / elapsedms) + "/s", done, filesize));
                            };
                        }
                        // A reply with multipart fields is sent as a form using upmethod;
                        // otherwise the part is PUT as a raw stream.
                        KHttpResponse resp = target.httpmultiforms != null && target.httpmultiforms.Count > 0
                            ? KHttpClient.doUploadMutilform(target.httpurl, target.upmethod, target.httpheaders, target.httpmultiforms, pStream)
                            : KHttpClient.doPutStream(target.httpurl, target.httpheaders, pStream);
                        ResponseJSON.toDataString(resp.getResponseString());
                    }
                    sent += data.Length;
                }
            }

            // Every part must be held with the md5 and size that were sent.
            List<Update> uploaded = SpaceManage.queryuploaded(spacepath, ask.uptoken);
            foreach (KeyValuePair<long, String> part in partmd5s)
            {
                // If the query returns null, no part is found, so the check throws.
                Update held = uploaded == null ? null : uploaded.Find(u => u.partnumber == part.Key);
                // Same size rule as when the part was read, so a held part of the wrong length
                // fails too.
                long expected = Math.Min(partsize, filesize - partsize * (part.Key - 1));
                // Compared without case, as md5Of gives lowercase hex.
                if (held == null || !part.Value.Equals(held.partmd5, StringComparison.OrdinalIgnoreCase) || held.partsize != expected)
                {
                    throw new Exception("分块上传校验失败: " + part.Key);
                }
            }
            SpaceManage.submitupload(spacepath, ask.uptoken, true, true);
            return KabalaDownload.DOWNLOAD_DEFAULT;
        }

        private static String md5Of(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                // 32 lowercase hex digits, with the separators that BitConverter puts between
                // bytes removed.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
            }
        }
    }
}

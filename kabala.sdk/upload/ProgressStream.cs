using System;
using System.IO;

namespace kabala.sdk.upload
{
    public delegate void ProgressStreamReportDelegate(object sender, ProgressStreamReportEventArgs args);

    /// <summary>
    /// The bytes one read or write moved through a ProgressStream.
    /// </summary>
    public class ProgressStreamReportEventArgs : EventArgs
    {
        public long BytesMoved { get; private set; }

        public ProgressStreamReportEventArgs(long bytesMoved)
        {
            BytesMoved = bytesMoved;
        }
    }

    /// <summary>
    /// Progress of a transfer: when it started, its speed as text, the bytes done and the total.
    /// </summary>
    public class UploadProgressEventArgs : EventArgs
    {
        public long startTime { get; private set; }
        public String speed { get; private set; }
        public long dataread { get; private set; }
        public long datasize { get; private set; }

        public UploadProgressEventArgs(long startTime, String speed, long dataread, long datasize)
        {
            this.startTime = startTime;
            this.speed = speed;
            this.dataread = dataread;
            this.datasize = datasize;
        }
    }

    /// <summary>
    /// Progress of an upload, reported to a ProgressUploadStreamReportDelegate.
    /// </summary>
    public class ProgressUploadStreamReportEventArgs : UploadProgressEventArgs
    {
        public ProgressUploadStreamReportEventArgs(long startTime, String speed, long dataread, long datasize)
            : base(startTime, speed, dataread, datasize)
        {
        }
    }

    /// <summary>
    /// Wraps a stream and raises BytesRead for every block read through it. position
    /// and length describe the part of the whole data that the inner stream carries, as a network
    /// stream can't tell them itself.
    /// </summary>
    public class ProgressStream : Stream
    {
        private Stream stream;
        private long position;
        private long length;

        public event ProgressStreamReportDelegate BytesRead;

        public ProgressStream(Stream stream, long position, long length)
        {
            this.stream = stream;
            this.position = position;
            this.length = length;
        }

        public override bool CanRead { get { return stream.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return stream.CanWrite; } }
        public override long Length { get { return length; } }

        public override long Position
        {
            get { return position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int size = stream.Read(buffer, offset, count);
            position += size;
            if (size > 0 && BytesRead != null)
            {
                BytesRead(this, new ProgressStreamReportEventArgs(size));
            }
            return size;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
            position += count;
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            stream.Close();
            base.Close();
        }
    }
}

/*
 * Accumulates file paths together with the running sum of their sizes; add with another FileObject
 * merges its paths and total into this one.
 */
using System.Collections.Generic;
namespace kabalahelper
{
    public class FileObject
    {
        private List<string> list = new List<string>();
        private long totalSize = 0;
        public FileObject(){}
        public FileObject(string filepath, long filesize)
        {
            this.list.Add(filepath);
            this.totalSize += filesize;
        }
        public void add(FileObject info)
        {
            this.list.AddRange(info.list);
            this.totalSize += info.totalSize;
        }
        public void add(string filepath, long filesize)
        {
            this.list.Add(filepath);
            this.totalSize += filesize;
        }
        /// <summary>
        /// Counts paths, not size; the summed sizes come from getTotalSize. A path added twice is
        /// counted twice.
        /// </summary>
        public int getSize()
        {
            return this.list.Count;
        }
        public string[] toArray()
        {
            return this.list.ToArray();
        }
        public long getTotalSize()
        {
            return this.totalSize;
        }
    }

}

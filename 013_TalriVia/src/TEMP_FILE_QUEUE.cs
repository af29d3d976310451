namespace TalriVia 
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    /// <summary>
    /// TMP_STREAM - a structure describing temp file resources for a request or response.
    /// </summary>
    internal struct TMP_STREAM
    {
        /// <summary>
        /// Path and name of the file, if temps are on the hard disk, otherwise null.
        /// </summary>
        public string file_name;
        /// <summary>
        /// System.IO.Stream to the MemoryStream or the FileStream.
        /// </summary>
        public Stream stream;
        /// <summary>
        /// True if the stream is a MemoryStream.
        /// </summary>
        public bool is_MemoryStream;

        /// <summary>
        /// new_MemoryStream - use a System.IO.MemoryStream for temp storage.
        /// </summary>
        /// <param name="size">Size of the MemoryStream.</param>
        public void new_MemoryStream(int size)
        {
            // size is only the starting capacity; the MemoryStream grows past it when the reply is
            // larger.
            this.stream = new MemoryStream(size);
            this.is_MemoryStream = true;
        }

        /// <summary>
        /// new_FileStream - use a System.IO.FileStream for temp storage.
        /// </summary>
        /// <param name="file_name">Name of the file to create.</param>
        public void new_FileStream(string file_name)
        {
            // FileMode.CreateNew throws if the file exists, so a name collision fails the
            // allocation instead of overwriting another request's temp.
            this.stream = new FileStream(
                                this.file_name = file_name,
                                FileMode.CreateNew);
            
        }

        /// <summary>
        /// close - called to close the stream when done.
        /// </summary>
        public void close()
        {
            // Safe when the stream was never created, which happens when allocation failed part
            // way.
            if (stream != null) stream.Close();
        }
    }

    /// <summary>
    /// TMP_FILE_INFO - temp file resources for a request or response.
    /// </summary>
    internal struct TMP_FILE_INFO
    {
        /// <summary>
        /// Resource for request data.
        /// </summary>
        public TMP_STREAM request;
        /// <summary>
        /// Resource for response data.
        /// </summary>
        public TMP_STREAM response;
        /// <summary>
        /// True if the TMP_FILE_INFO is actively being used.
        /// </summary>
        public bool opened;

        /// <summary>
        /// close - called to close the stream when done.
        /// </summary>
        public void close()
        {
            // Both streams are closed even if only the response was allocated, because
            // TMP_STREAM.close skips a null stream.
            this.request.close();
            this.response.close();
            this.opened = false;
        }
    }

    /// <summary>
    /// TEMP_FILE_QUEUE - alloc and recycle temp file streams for requests
    /// and responses.
    /// </summary>
    internal class TEMP_FILE_QUEUE
    {
        /// <summary>
        /// Controls name generation so that there are no collisions.
        /// </summary>
        static int id_random = 0;

        /// <summary>
        /// Actively recycled files.
        /// </summary>
        Queue<string> temp_file_queue;

        /// <summary>
        /// Path to the directory for the temp files.
        /// </summary>
        string m_temp_path;

        /// <summary>
        /// True if the temp files are being passed in memory call streams.
        /// </summary>
        bool m_temp_in_memory;

        /// <summary>
        /// temp_in_memory chooses MemoryStream buffers over files in TempPath for every allocation
        /// this queue makes.
        /// </summary>
        public TEMP_FILE_QUEUE(string TempPath, bool temp_in_memory)
        {
            this.m_temp_path = TempPath;
            this.m_temp_in_memory = temp_in_memory;
        }

        /// <summary>
        /// create_tmps - create temporary file resources.
        /// </summary>
        /// <param name="assumed_content_length">Set the size of the request file to be what the Content length
        /// header said would be needed (think V1.04 upload normally).</param>
        /// <param name="alloc_for_request">True if a file should be allocated for the request that is being read.</param>
        /// <param name="tfi">TMP_FILE_INFO structure describing the temp file(s) created.</param>
        /// <returns>True if resources were successfully allocated.</returns>
        public bool create_tmp_files(
                                int assumed_content_length,
                                bool alloc_for_request,
                                out TMP_FILE_INFO tfi)
        {
            // tfi starts empty, with opened false, so a failed allocation leaves nothing for close
            // to clean up.
            tfi = new TMP_FILE_INFO();

            try
            {
                if (this.m_temp_in_memory)
                {
                    // Zero means no size hint and falls back to 8192 bytes; any other value, even
                    // a small one, is used as given.
                    if (assumed_content_length == 0)
                        assumed_content_length = 8192;
                        
                    if (alloc_for_request)
                        tfi.request.new_MemoryStream(assumed_content_length);
                    tfi.response.new_MemoryStream(assumed_content_length);
                }
                else
                {
                    // One base name serves the request and the response, so the pair shares a
                    // prefix and differs only by -Req.xml and -Rsp.xml.
                    string base_name = get_unique_base_name();
                    if (alloc_for_request)
                        tfi.request.new_FileStream(base_name+"-Req.xml");
                    tfi.response.new_FileStream(base_name+"-Rsp.xml");
                }
                // Only set after every stream was created, so a partly built tfi is never marked
                // in use.
                tfi.opened = true;
            }
            catch
            {
                // Closes whatever streams opened before the failure. Files already created on disk
                // stay there, since file_name is not deleted here.
                tfi.request.close();
                tfi.response.close();
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// get_unique_base_name - called to compute a unique name for
        /// part of file name.
        /// </summary>
        /// <returns>Unique name for part of a file name.</returns>
        public string get_unique_base_name()
        {
            // The counter is increased atomically so threads never read the same value; only the
            // low 16 bits are kept, so it repeats every 65536 calls.
            ushort ran_val = (ushort)(System.Threading.Interlocked.Increment(
                                    ref id_random) & 0xFFFF);

            // Example: ticks 0x08D1A2B3C4D5E6F7 and counter 5 give "08D1A2B3C4D5E6F7-0005" inside
            // the temp path.
            return Path.Combine(
                    this.m_temp_path,
                    DateTime.Now.Ticks.ToString("X16") + "-" + ran_val.ToString("X4"));
        }

        /// <summary>
        /// close_temp_files - called to close and possibly delete temp files.
        /// </summary>
        /// <param name="tfi">TMP_FILE_INFO structure describing the temp file(s) created.</param>
        /// <param name="keep_temp_files">True if we shouldn't delete the temp files when done.</param>
        public void close_temp_files(ref TMP_FILE_INFO tfi, bool keep_temp_files)
        {
            // Streams are closed first, because File.Delete on Windows fails for a file that is
            // still open.
            tfi.close();

            // Memory temps need no cleanup beyond closing.
            if (!m_temp_in_memory)
            {
                if (!keep_temp_files)
                {
                    // A failed delete is ignored so that cleanup never throws back into request
                    // handling.
                    try
                    {
                        if (tfi.request.file_name != null)
                            File.Delete(tfi.request.file_name);
                        File.Delete(tfi.response.file_name);
                    }
                    catch { }
                }
                else
                {
                    //  Keep temp files - manage a queue of them for debug.
                    lock (this)
                    {
                        // On first use the queue is filled from files already in the temp folder,
                        // so leftovers from earlier runs also count toward the limit. The current
                        // request's files are among them, so they are not added again.
                        if (this.temp_file_queue == null)
                        {
                            // Capacity 102 allows the limit of 100 plus the two files one request
                            // adds before trimming.
                            this.temp_file_queue = new Queue<string>(100 + 2);

                            //  Catch some extra files in the queue.
                            DirectoryInfo di = new DirectoryInfo(this.m_temp_path);
                            // GetFiles throws if the temp folder is missing; this runs inside the
                            // lock and is not caught here.
                            foreach (FileInfo fi in di.GetFiles("*.*"))
                            {
                                //  skip the copy-8.3 files (not TalriVia temp file name pattern)
                                if (!fi.Name.ToUpper().StartsWith("COPY"))
                                    this.temp_file_queue.Enqueue(fi.FullName);
                            }
                        }
                        else
                        {
                            // Files are queued oldest first, so trimming removes the oldest kept
                            // files.
                            if (tfi.request.file_name != null)
                                this.temp_file_queue.Enqueue(tfi.request.file_name);
                            this.temp_file_queue.Enqueue(tfi.response.file_name);
                        }

                        // The queue is held at 100 files at most; delete failures are ignored but
                        // the name is still removed from the queue.
                        while (this.temp_file_queue.Count > 100)
                        {
                            try { File.Delete(this.temp_file_queue.Dequeue()); }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// get_create_temp_failure_exception - this return Exceptions gets thrown
        /// by the HttpServlets when they fail (because create_tmp_files may return false above),
        /// and then get converted into a HTTP 500 response.
        /// </summary>
        /// <returns>The Exception to throw.</returns>
        public static System.Exception get_create_temp_failure_exception()
        {
            return new System.Exception("HttpService: Can't create temps");
        }
    }
}

/*
 * Maintains a rolling set of daily, size-capped XML activity log files and serves paged reads over
 * them. write_event serializes each event as one Event element plus CRLF into a reused memory
 * buffer. It switches files when none is open, the day changes or the size cap would be reached,
 * appends the buffer, and can also forward the event to a UniversalLogWriter. query decodes a
 * "file:begin,end" key, picks a file and offset, and has the nested LogQuery walk that file
 * forward or backward through BYTE_READER, returning whole event lines and a new key for the next
 * page. Writing, flushing and querying all lock on the instance, so this object never reads a file
 * while it is appending to it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;

using TalriVia;

namespace TalriVia
{
   public class ACTIVITY_LOG_FILE
   {
      /// <summary>
      /// Prefix of every file name this instance writes and of the search pattern used to list
      /// them; the query-only constructor leaves it empty, so listing then matches every .log file
      /// in the folder.
      /// </summary>
      private string m_base_name;
      /// <summary>
      /// Open output file; null until the first write and again after close or a failed rollover,
      /// which makes the next write select a file again.
      /// </summary>
      private FileStream m_fs;
      /// <summary>
      /// Holds one serialized event at a time; it is cleared before each event and copied to m_fs
      /// in a single write, so one event is never split across files.
      /// </summary>
      private MemoryStream m_ms;
      private XmlTextWriter m_xml_tw;
      private string m_log_path;
      private int m_last_log_day; // used to determine day rollover with no file size change
      /// <summary>
      /// Date string (yyyy-MM-dd) of the last generated file name; compared ordinally in
      /// new_log_file_name to restart the index when the date moves forward.
      /// </summary>
      private string m_last_log_now_str;
      /// <summary>
      /// Byte cap per file, checked against current length plus the pending event.
      /// </summary>
      private int m_max_file_size;
      /// <summary>
      /// Number of log files kept; older sorted entries beyond it are deleted when a new name is
      /// chosen.
      /// </summary>
      private int m_max_file_count;

      /// <summary>
      /// Query helper; every fresh query replaces it, and while it is null even a keyed request
      /// starts over.
      /// </summary>
      private LogQuery m_query;

      /// <summary>
      /// Optional second sink, set only by the internal constructor; when null, events go to files
      /// only.
      /// </summary>
      LogServices.UniversalLogWriter ulw;

      internal ACTIVITY_LOG_FILE(string log_path, string name, int max_file_size, int max_file_count, LogServices.UniversalLogWriter ulw)
         : this(log_path, name, max_file_size, max_file_count)
      {
         this.ulw = ulw;
      }


      // used for limited object construction for command line utilities supporting file logging
      public ACTIVITY_LOG_FILE(string log_path, string name, int max_file_size, int max_file_count)
      {
         m_log_path = log_path;
         m_base_name = name;
         m_fs = null;
         m_ms = new MemoryStream(256);
         m_xml_tw = new XmlTextWriter(m_ms, System.Text.Encoding.UTF8);
         m_last_log_day = -1;
         m_last_log_now_str = string.Empty;
         m_query = null;
         // Flushing and then truncating drops whatever the writer has emitted so far, such as an
         // encoding preamble, so each buffered event holds only its markup; the file preamble is
         // written separately when a file is created.
         m_xml_tw.Flush();
         m_ms.SetLength(0);
         set_log_info(max_file_size, max_file_count);
      }

      // used for query objects
      public ACTIVITY_LOG_FILE(string log_path)
      {
         // No buffer, writer or size limits are set up, so this instance provides only the query
         // and listing paths.
         m_log_path = log_path;
         m_base_name = string.Empty;
         m_fs = null;
         m_ms = null;
         m_xml_tw = null;
         m_query = null;
      }

      // sizes can be changed through config manager, may not be set at construction
      public void set_log_info(int max_file_size, int max_file_count)
      {
         // Values are stored as given and read at the next write_event, so a change applies from
         // the next rollover check.
         m_max_file_size = max_file_size;
         m_max_file_count = max_file_count;
      }

      public void close()
      {
         // close takes no lock itself; write_event calls it while already holding the instance
         // lock.
         if (null != m_fs)
         {
            m_fs.Close();
            m_fs = null;
         }
      }

      public void flush()
      {
         // Shares the instance lock with write_event and query so a flush never interleaves with
         // an append.
         lock (this)
         {
            if (null != m_fs)
            {
               m_fs.Flush();
            }
         }
      }


      /// <summary>
      /// CRLF appended after every event; both LogQuery readers split events on the 0x0A byte.
      /// </summary>
      private byte[] eol = { 0x0d, 0x0a };

      /// <summary>
      /// Written only at the start of a file that did not exist before opening, which is why the
      /// readers skip matching bytes at offsets 0 to 2.
      /// </summary>
      private byte[] utf8_preamble = Encoding.UTF8.GetPreamble();

      /// <summary>
      /// The payload comes from the first non-null of xml_input, xml_stream_input and xml_str;
      /// ReadOuterXml consumes the reader's current node, and the using block disposes the
      /// StreamReader, which also closes xml_stream_input. Exceptions from the file part are caught
      /// so forwarding to ulw still runs.
      /// </summary>
      public bool write_event(DateTime now, string process, string brief_message, XmlTextReader xml_input, Stream xml_stream_input, string xml_str)
      {
         bool bReturn = true;
         try
         {
            if (null != xml_input)
            {
               xml_str = xml_input.ReadOuterXml();
            }
            else if (null != xml_stream_input)
            {
               using (StreamReader sr = new StreamReader(xml_stream_input, Encoding.UTF8))
               {
                  xml_str = sr.ReadToEnd();
               }
            }

            lock (this)
            {
               // Truncation also pulls the position back to zero, because MemoryStream clamps the
               // position to the new length, so each event starts at offset 0 of the buffer.
               m_ms.SetLength(0);
               m_xml_tw.WriteStartElement("Event");
               // The "s" format has no fraction, so three-digit milliseconds are appended to keep
               // events within one second ordered.
               m_xml_tw.WriteAttributeString("Time", now.ToString("s") + '.' + now.Millisecond.ToString("D3"));
               m_xml_tw.WriteAttributeString("Process", process);
               m_xml_tw.WriteAttributeString("Message", brief_message);
               if (null != xml_str)
               {
                  // Written unescaped, so xml_str must already be well-formed markup for the
                  // stored line to parse as XML later.
                  m_xml_tw.WriteRaw(xml_str);
               }
               m_xml_tw.WriteEndElement();
               m_xml_tw.Flush();

               // Force a \r\n
               m_ms.Write(eol, 0, 2);

               // Do we need a new output file?
               if (null == m_fs || now.Day != m_last_log_day || (m_fs.Seek(0, SeekOrigin.End) + m_ms.Length) >= m_max_file_size)
               {
                  close();
                  try
                  {
                     // The pending length lets new_log_file_name decide whether the newest
                     // existing file can still take this event.
                     string file_name = new_log_file_name(now, (int)m_ms.Length);
                     // Checked before opening because Append creates missing files; only a brand
                     // new file gets the preamble. ReadWrite sharing lets query open the same file
                     // while it is held here.
                     bool exists = File.Exists(file_name);
                     m_fs = new FileStream(file_name, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                     if (!exists)
                     {
                        m_fs.Write(utf8_preamble, 0, utf8_preamble.Length);
                     }
                  }
                  catch (Exception ex)
                  {
                     Trace.WriteLine("Log create: " + ex.Message);
                     // Resets m_fs to null so the next event retries file selection; the rethrow
                     // lands in the outer catch.
                     close(); // so we can take care of our book keeping
                     throw;
                  }
               }

               // The whole event, CRLF included, goes out in one call once the target file is
               // settled.
               m_ms.WriteTo(m_fs);
            }
         }
         catch { }

         if (ulw != null)
         {
            try
            {
               // Plain messages are sent as TRACE_INFO without data; events with a payload are
               // sent as TRACE_ERROR with the payload as data, and the last argument tells whether
               // it starts with '<'.
               if (string.IsNullOrEmpty(xml_str))
               {
                  ulw.Write(
                      LogServices.LogEventType.TRACE_INFO,
                      brief_message,
                      string.Empty,
                      m_base_name,
                      process);
               }
               else
               {
                  // Write XML logs as BLOBs
                  ulw.WriteWithData(
                      LogServices.LogEventType.TRACE_ERROR,
                      brief_message,
                      string.Empty,
                      m_base_name,
                      process,
                      xml_str,
                      xml_str[0] == '<');
               }
            }
            catch { }
         }

         return bReturn;
      }

      /// <summary>
      /// Decoded continuation key in the "file:begin,end" form produced by emit_query_response.
      /// </summary>
      private struct PARSED_KEY
      {
         static char[] comma_array = new char[] { ',' };

         public int block_begin_offset;
         public int block_end_offset;
         public string log_file_base_name;

         /// <summary>
         /// A null or empty key yields a null name and zero offsets, which query treats as a fresh
         /// query. Any other key needs a colon, a bare file name before it and two integers after
         /// it, else "Bad key". Example: "a.log:100,250" gives begin 100 and end 250.
         /// </summary>
         public PARSED_KEY(string key)
         {
            if (!string.IsNullOrEmpty(key))
            {
               try
               {
                  int colon_pos = key.IndexOf(":");
                  if (colon_pos != -1)
                  {
                     log_file_base_name = key.Substring(0, colon_pos);
                     // Rejects an empty name, "." and "..", and any name that Path.GetFileName
                     // would shorten, i.e. one carrying directory parts, so it is combined with
                     // m_log_path as a plain file name.
                     if (log_file_base_name.Length == 0
                        || log_file_base_name == "." || log_file_base_name == ".."
                        || !string.Equals(log_file_base_name, Path.GetFileName(log_file_base_name), StringComparison.Ordinal))
                     {
                        throw new Exception("Bad key");
                     }
                     // A missing second number throws IndexOutOfRange and a non-number throws from
                     // Convert; both end in "Bad key". Extra numbers are ignored.
                     string[] nums = key.Substring(colon_pos + 1).Split(comma_array);
                     block_begin_offset = Convert.ToInt32(nums[0]);
                     block_end_offset = Convert.ToInt32(nums[1]);
                     return;
                  }
               }
               catch { }

               throw new Exception("Bad key");
            }

            block_begin_offset = block_end_offset = 0;
            log_file_base_name = null;
         }

         /// <summary>
         /// Scans from the end with a case-insensitive compare; returns the index, or -1 when the
         /// file is no longer listed, for example after rotation deleted it.
         /// </summary>
         public int log_index_in_sorted_list(SortedList<string, FileInfo> sorted_files)
         {
            int found_at = sorted_files.Count;

            while(--found_at >= 0)
            {
               if (log_file_base_name.Equals(sorted_files.Values[found_at].Name, StringComparison.OrdinalIgnoreCase))
               {
                  break;
               }
            }

            return found_at;
         }

      };

      /// <summary>
      /// Returns false and adds nothing to response when no log file exists; exceptions, including
      /// a bad key, become status -1 on response. A successful page carries a Key that, sent back
      /// with the same direction, continues where this page stopped.
      /// </summary>
      public bool query(string key, bool forward_query,
         int max_line_count,
         DISPATCH_RESPONSE response)
      {
         bool ret_value = false;
         try
         {
            FileInfo fi = null;
            PARSED_KEY pk = new PARSED_KEY(key);

            lock (this)
            {
               FileStream fs = null;
               try
               {
                  // A keyed request is also handled as fresh while m_query is null, as on the
                  // first query of this instance.
                  if (pk.log_file_base_name == null || m_query == null)
                  {
                     // not a continuation query

                     // create a new query object
                     m_query = new LogQuery();

                     // grab current logs, might be non NULL if none of the logs exist
                     SortedList<string, FileInfo> current_logs = get_current_sorted_logs();
                     if (null == current_logs)
                     {
                        goto END;
                     }

                     // grab the oldest or newest log, depending on direction
                     fi = current_logs.Values[forward_query ? 0 : (current_logs.Count - 1)];
                  }
                  else
                  {
                     // get base file name
                     fs = m_query.open_file(Path.Combine(m_log_path, pk.log_file_base_name));

                     // Forward keys resume at block_end_offset in the same file; once that reaches
                     // the file length, the next entry in the sorted list is opened at offset 0,
                     // or, if there is none, the old offsets are echoed back.
                     if (forward_query)
                     {
                        // file can't be deleted out from under us, must greater or equal
                        if (pk.block_end_offset >= fs.Length)
                        {

                           // reached EOF, grab current logs
                           SortedList<string, FileInfo> current_logs = get_current_sorted_logs();
                           int found_at;
                           if (current_logs != null && current_logs.Count > 1 && ((found_at = pk.log_index_in_sorted_list(current_logs)) >= 0)
                              && (found_at < current_logs.Count - 1))
                           {
                              // found the requested file, if its not the last file
                              // grab the next older file
                              fi = current_logs.Values[found_at + 1];
                              pk.block_end_offset = 0;
                           }
                           else
                           {
                              // no more forward, so return what we got
                              ret_value = m_query.emit_query_response(fs, pk.block_begin_offset, pk.block_end_offset, null, response);
                              // Null events produce the same key and no Events section, so sending
                              // it again re-checks the same end offset.
                              goto END;
                           }
                        }
                     }
                     else
                     {
                        // Backward keys resume at block_begin_offset; at 0 the file is exhausted
                        // and the previous entry in the sorted list is opened, or, if there is
                        // none, the old offsets are echoed back.
                        if (0 == pk.block_begin_offset)
                        {
                           // grab current logs
                           SortedList<string, FileInfo> current_logs = get_current_sorted_logs();
                           int found_at;
                           if (current_logs != null && current_logs.Count > 1 && (found_at = pk.log_index_in_sorted_list(current_logs)) > 0)
                           {
                              // belongs in the logs containing this file and its not the first file in the logs,
                              // grab the next younger file
                              fi = current_logs.Values[found_at - 1];
                           }
                           else
                           {
                              // no more backwards, so return what we got
                              ret_value = m_query.emit_query_response(fs, pk.block_begin_offset, pk.block_end_offset, null, response);
                              goto END;
                           }
                        }
                     }
                  }

                  if (fi != null)
                  {
                     if (fs != null)
                     {
                        fs.Close();
                     }

                     fs = m_query.open_file(fi.FullName);

                     if (!forward_query)
                     {
                        // Backward reading starts on the file's last byte, normally the LF ending
                        // its final event; an empty file keeps 0.
                        if ((pk.block_begin_offset = (int)fs.Length) > 0)
                        {
                           pk.block_begin_offset--;
                        }
                     }
                  }


                  // Forward reads take block_end_offset as the first unread byte; backward reads
                  // take block_begin_offset as an inclusive start.
                  if (forward_query)
                  {
                     ret_value = m_query.read_forward(fs, pk.block_end_offset, max_line_count, response);
                  }
                  else
                  {
                     ret_value = m_query.read_backward(fs, pk.block_begin_offset, max_line_count, response);
                  }

                  END:
                  ;
               }
               finally
               {
                  // Closes whichever file ended up open, including on the goto END paths.
                  if (null != fs)
                  {
                     fs.Close();
                  }
               }
            }
         }
         catch (Exception e)
         {
            response.set_status(-1, e.Message, e.StackTrace);
         }

         return ret_value;
      }

      /// <summary>
      /// Builds "&lt;base&gt;[yyyy-MM-dd#index].log" and prunes old files. The index comes from the
      /// last sorted entry and grows by one only when that file has today's date and cannot take
      /// the pending bytes. Example with cap 1000: a "#2" file of today at 990 bytes plus 20
      /// pending gives 1010, so index 3; with a max count of 5 and five files listed, the count
      /// becomes 6 and the first listed entry is deleted.
      /// </summary>
      private string new_log_file_name(DateTime now, int additional_bytes_pending_write)
      {
         string date_str = now.ToString("yyyy-MM-dd");
         int index = 0;

         try
         {
            SortedList<string, FileInfo> current_logs = get_current_sorted_logs();
            if (null != current_logs)
            {
               int file_count = current_logs.Count;
               // If the last name has a non-numeric index, Int32.Parse throws and the outer catch
               // leaves index 0 with no pruning.
               FileInfo last_log_fi = current_logs.Values[file_count - 1];
               PARSE_LOG_FILE_NAME last_log = new PARSE_LOG_FILE_NAME(last_log_fi.Name);

               index = last_log.log_index;

               // don't split a log entry across the files
               if (last_log.log_date_str == date_str && ((last_log_fi.Length + additional_bytes_pending_write) >= m_max_file_size))
               {
                  index++;
                  file_count++;
               }

               // Deletes from the front of the sorted list; a failure on one file is ignored and
               // the loop goes on.
               if (file_count > m_max_file_count)
               {
                  int file_remove_count = file_count - m_max_file_count;

                  for (int i = 0; i < file_remove_count; i++)
                  {
                     try
                     {
                        current_logs.Values[i].Delete();
                     }
                     catch { }
                  }
               }
            }
         }
         catch { }

         // A later date than the previous call restarts numbering at 0. On the first call after
         // construction m_last_log_day is -1, so this step is skipped and the index comes from the
         // listed file.
         if (-1 != m_last_log_day && String.Compare(date_str, m_last_log_now_str) > 0)
         {
            index = 0;
         }

         // write_event compares now.Day with this value to force a file change at a new day.
         m_last_log_day = now.Day;
         m_last_log_now_str = date_str;

         return Path.Combine(
            m_log_path,
            m_base_name + "[" + date_str + '#' + index + "].log");
      }

      /// <summary>
      /// Lists files matching base*.log, which includes any name that merely starts with the base;
      /// returns null when none exist or listing throws. Ordering comes from
      /// EVENT_LOG_SERVICE_FILE.LOG_FILE_SORTER.lfs, so "first" and "last" in callers mean that
      /// comparer's order.
      /// </summary>
      public SortedList<string, FileInfo> get_current_sorted_logs()
      {
         try
         {
            DirectoryInfo di = new DirectoryInfo(m_log_path);
            FileInfo[] files = di.GetFiles(m_base_name + "*.log");

            if (files.Length > 0)
            {
               SortedList<string, FileInfo> slfi = new SortedList<string, FileInfo>(files.Length, EVENT_LOG_SERVICE_FILE.LOG_FILE_SORTER.lfs);

               foreach (FileInfo fi in files)
               {
                  slfi.Add(fi.Name, fi);
               }

               return slfi;
            }
         }
         catch { }

         return null;
      }

      /// <summary>
      /// Splits "name[date#index]"; without brackets every field keeps its default, without '#' the
      /// whole bracket text is the date and the index stays 0, and a non-numeric index throws.
      /// </summary>
      class PARSE_LOG_FILE_NAME
      {
         public string log_name;
         public string log_date_str;
         public int log_index;

         public PARSE_LOG_FILE_NAME(string log_file_name)
         {
            int open_bracket;
            if ((open_bracket = log_file_name.IndexOf("[")) != -1)
            {
               int close_bracket;
               if ((close_bracket = log_file_name.IndexOf("]", open_bracket + 1)) != -1)
               {
                  log_name = log_file_name.Substring(0, open_bracket);

                  int pound;
                  if ((pound = log_file_name.IndexOf('#', open_bracket + 1)) > 0)
                  {
                     log_date_str = log_file_name.Substring(open_bracket + 1, pound - open_bracket - 1);
                     log_index = Int32.Parse(log_file_name.Substring(pound + 1, close_bracket - pound - 1));
                  }
                  else
                  {
                     log_date_str = log_file_name.Substring(open_bracket + 1, close_bracket - open_bracket - 1);
                  }
               }
            }
         }
      }

      class LogQuery
      {
         /// <summary>
         /// Upper bound on bytes gathered into one returned event; longer events come back in
         /// chunks of this size.
         /// </summary>
         const int MAX_EVENT_SIZE = 16 * 1024;

         private static byte[] utf8_preamble = Encoding.UTF8.GetPreamble();

         /// <summary>
         /// Gathers bytes until a LF whose line, ignoring CR, LF and spaces, ends with '&gt;'; that
         /// marks a full Event line. A LF after other text means the event continues on the next
         /// line, so bytes keep accumulating. Stops after max_line_count events or at end of file,
         /// where leftover text is returned as one more event.
         /// </summary>
         public bool read_forward(FileStream fs, long start_offset, int max_line_count,
            DISPATCH_RESPONSE response)
         {
            try
            {
               List<string> events = new List<string>();

               byte[] line_buffer = new byte[MAX_EVENT_SIZE];
               int line_buffer_bytes = 0;


               BYTE_READER br = new BYTE_READER(fs, start_offset);
               int is_complete_event = 0;

               while (true)
               {
                  byte one_byte;
                  if (!br.read_forward(out one_byte))
                  {
                     is_complete_event = -1;
                  }
                  else
                  {
                     // file_offset is the offset of the byte just returned, so this matches
                     // preamble bytes only when reading from the very start of the file.
                     if (br.file_offset <= 2 && utf8_preamble[br.file_offset] == one_byte)
                     {
                        continue; // skip BOM
                     }

                     // A full buffer is emitted as one event, though the line has not ended.
                     if (line_buffer_bytes == MAX_EVENT_SIZE)
                     {
                        is_complete_event = 1;
                        // not complete, but break to take what we have
                     }
                     else
                     {
                        line_buffer[line_buffer_bytes++] = one_byte;

                        if (one_byte == 10)   // new line found
                        {
                           is_complete_event = 1;

                           // scan backwards for a '>'
                           for (int i = line_buffer_bytes; --i >= 0; )
                           {
                              switch (line_buffer[i])
                              {
                                 case (byte)'\n': case (byte)'\r':
                                 case (byte)' ':
                                    continue;
                                 case (byte)'>':  // found closing XML entity
                                    goto FOUND_XML_END;
                              }

                              is_complete_event = 0;  // not complete entry
                              break;
                           }

                           FOUND_XML_END:
                           if (is_complete_event != 0)  // leave white space behind
                           {
                              // Drops the trailing LF and a CR before it, so "...>\r\n" is
                              // returned as "...>".
                              if (--line_buffer_bytes > 0 && line_buffer[line_buffer_bytes - 1] == (byte)'\r')
                              {
                                 line_buffer_bytes--;
                              }
                           }
                        }
                     }
                  }

                  if (is_complete_event != 0)
                  {
                     // At end of file (-1) an empty buffer adds nothing.
                     if (is_complete_event > 0 || line_buffer_bytes > 0)
                        events.Add(Encoding.UTF8.GetString(line_buffer, 0, line_buffer_bytes));

                     if (events.Count >= max_line_count || is_complete_event < 0)
                     {
                        break;
                     }
                     is_complete_event = line_buffer_bytes = 0;
                  }
               }

               // file_offset ends on the last byte consumed, so +1 is the next unread byte.
               // Example: start 100 and 50 bytes read leave file_offset at 149 and End at 150.
               return emit_query_response(fs, start_offset, br.file_offset + 1, events,
                  response);
            }
            catch (Exception e)
            {
               response.set_status(-1, e.Message, e.StackTrace);
            }

            return false;
         }

         /// <summary>
         /// Walks from start_offset toward offset 0. Bytes read before the first LF lie on a line
         /// that runs past start_offset and are skipped; normally the start is a LF and nothing is
         /// lost. Each later LF triggers a check of the text after it: a first non-space '&lt;' not
         /// followed by '/' marks an event start, while a closing tag or other text means the event
         /// continues upward. Events are collected newest first.
         /// </summary>
         public bool read_backward(FileStream fs, long start_offset,
            int max_line_count,
            DISPATCH_RESPONSE response)
         {
            try
            {
               List<string> events = new List<string>();
               byte[] line_buffer = new byte[MAX_EVENT_SIZE];
               int line_buffer_index = MAX_EVENT_SIZE;

               BYTE_READER br = new BYTE_READER(fs, start_offset);
               int is_complete_event = 0;
               bool found_new_line = false;

               while (true)
               {
                  byte one_byte;
                  if (!br.read_backward(out one_byte))
                  {
                     is_complete_event = -1;
                  }
                  else
                  {
                     if (br.file_offset <= 2 && utf8_preamble[br.file_offset] == one_byte)
                     {
                        continue; // skip BOM
                     }

                     if (line_buffer_index == 0)
                     {
                        is_complete_event = 1;
                        // not complete, but break to take what we have
                     }
                     else
                     {
                        if (found_new_line)
                        {
                           // Bytes are stored from the end of the buffer toward its front, only
                           // once the first LF has been seen.
                           line_buffer[--line_buffer_index] = one_byte;
                        }

                        if (one_byte == 10)   // new line found
                        {
                           if (found_new_line)
                           {
                              is_complete_event = 1;
                              int i = line_buffer_index;
                              while(i < MAX_EVENT_SIZE)
                              {
                                 byte b = line_buffer[i++];
                                 switch(b)
                                 {
                                    case (byte)'\n': case (byte)'\r':
                                    case (byte)' ':
                                       continue;
                                    case (byte)'<':  // found opening XML entity
                                       if (line_buffer[i] != (byte)'/')
                                       {
                                          goto FOUND_XML_TO_UP;
                                       }
                                       break;
                                 }
                                 is_complete_event = 0;  // not complete entry
                                 break;
                              }

                              FOUND_XML_TO_UP:
                              if (is_complete_event != 0)  // leave white space behind
                              {
                                 // Drops the leading LF from the event; file_offset still points
                                 // at it, so the next backward page starts on that LF and treats
                                 // it as its first newline.
                                 line_buffer_index++;
                              }
                           }
                           else
                           {
                              found_new_line = true;
                           }
                        }
                     }
                  }

                  if (is_complete_event != 0)
                  {
                     if (found_new_line) // new lines will remain at beginning of next event
                     {
                        // The event's own LF was never stored or was dropped from the previous
                        // event's front, so only a trailing CR remains to strip.
                        int len = MAX_EVENT_SIZE - line_buffer_index;

                        if (len > 1 && line_buffer[line_buffer_index + len - 1] == (byte)'\r')
                           len -= 1;

                        events.Add(System.Text.Encoding.UTF8.GetString(line_buffer, line_buffer_index, len));
                     }
                     if (events.Count >= max_line_count || is_complete_event < 0)
                     {
                        break;
                     }
                     is_complete_event = 0;
                     line_buffer_index = MAX_EVENT_SIZE;
                  }
               }

               // Restores file order for the response.
               events.Reverse();

               // file_offset is the lowest byte read: the LF before the earliest returned event,
               // or 0 at the file start.
               return emit_query_response(fs, br.file_offset, start_offset, events,
                  response);
            }
            catch (Exception e)
            {
               response.set_status(-1, e.Message, e.StackTrace);
            }

            return false;
         }

         public bool emit_query_response(FileStream m_fs,
               long block_begin_offset,
               long block_end_offset,
               List<string> events,
               DISPATCH_RESPONSE response
               )
         {
            // Only the bare name goes into the key, matching the check in PARSED_KEY.
            string file_name = Path.GetFileName(m_fs.Name); // strip path
            string bb = block_begin_offset.ToString();
            string be = block_end_offset.ToString();

            response.AddTag("Count", events != null ? events.Count : 0);
            response.AddTag("LogSize", (int)m_fs.Length);
            response.AddTag("LogFile", file_name);
            response.AddTag("Begin", bb);
            response.AddTag("End", be);
            // Same "file:begin,end" form that PARSED_KEY decodes for the next page.
            response.AddTag("Key",
               file_name + ':' + bb + ',' + be);

            if (null != events)
            {
               response.BeginSection("Events");

               XmlTextWriter xtw = response.xml_text_writer;
               foreach (string one_event in events)
               {
                  // Each event is already XML text from the file and is written unescaped.
                  xtw.WriteRaw(one_event);
               }

               response.EndSection();
            }

            return true;
         }

         public FileStream open_file(string full_file_name)
         {
            // Read-only with ReadWrite sharing so the writer's open handle does not block it and
            // appends can continue.
            return new FileStream(full_file_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
         }

         /// <summary>
         /// Buffered single-byte reader over 8 KiB blocks, in one direction per instance.
         /// file_offset is the offset of the last byte returned: bytes_output leaves it unchanged
         /// for the first byte and moves it by one for each later byte.
         /// </summary>
         private class BYTE_READER
         {
            const int READ_BLOCK_SIZE = 8 * 1024;

            FileStream fs;
            long start_offset;
            public long file_offset;
            private long bytes_remaining;

            private byte[] buffer;
            private int bytes_in_buffer;
            private int index;
            private int bytes_output; // used to note when we'll see the BOM

            public BYTE_READER(FileStream fs, long start_offset)
            {
               this.fs = fs;
               this.start_offset = file_offset = start_offset;
            }

            public bool read_forward(out byte the_byte)
            {
               if (null == buffer)
               {
                  buffer = new byte[READ_BLOCK_SIZE];
                  // Length is captured once, so bytes appended after the first read are not seen
                  // by this instance.
                  bytes_remaining = fs.Length - start_offset;

                  fs.Seek(start_offset, SeekOrigin.Begin);
               }

               if (index >= bytes_in_buffer)
               {
                  if (0 == bytes_remaining)
                  {
                     the_byte = 0;
                     return false;
                  }

                  bytes_in_buffer = bytes_remaining >= READ_BLOCK_SIZE ? READ_BLOCK_SIZE : (int)bytes_remaining;
                  bytes_remaining -= bytes_in_buffer;

                  fs.Read(buffer, 0, bytes_in_buffer);
                  index = 0;
               }

               the_byte = buffer[index++];

               if (bytes_output++ > 0)
               {
                  file_offset++;
               }

               return true;
            }

            public bool read_backward(out byte the_byte)
            {
               if (null == buffer)
               {
                  buffer = new byte[READ_BLOCK_SIZE];
                  // start_offset + 1 bytes, offsets 0 through start, remain to be read. Example:
                  // start 20000 gives 20001; blocks then come from 11809 (8192 bytes), 3617 (8192
                  // bytes) and 0 (3617 bytes).
                  bytes_remaining = start_offset + 1;
               }

               if (index <= 0)
               {
                  if (0 == bytes_remaining)
                  {
                     the_byte = 0;
                     return false;
                  }

                  bytes_in_buffer = bytes_remaining >= READ_BLOCK_SIZE ? READ_BLOCK_SIZE : (int)bytes_remaining;
                  bytes_remaining -= bytes_in_buffer;

                  fs.Seek(bytes_remaining, SeekOrigin.Begin);
                  
                  fs.Read(buffer, 0, bytes_in_buffer);
                  index = bytes_in_buffer;
               }

               // Each block is consumed from its end, so bytes come out in descending file order.
               the_byte = buffer[--index];

               if (bytes_output++ > 0)
               {
                  file_offset--;
               }

               return true;
            }
         }
      }

   }
}

/*
 * Decodes a multipart form body read from an HTTP stream and turns it into an XML request
 * document. The first line of the body is taken as the boundary. Each part's headers are parsed
 * into a MIMEDecodedFile. Part data is copied byte by byte until the next boundary, into a temp
 * file when the part has a filename and into memory otherwise. In-memory fields fill ServiceName,
 * Function, SuccessUrl, ErrorUrl and a list of name/value pairs, which decode finally writes out,
 * with one entry for each saved file. Dispose deletes those temp files unless dont_delete_files is
 * set.
 */
namespace TalriVia {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.IO;

	/// <summary>
	/// decode does not clear names, values or decoded_files, so a second call on one instance
	/// appends to the results of the first.
	/// </summary>
	internal class MIMEPostDecode : IDisposable {

		// constructor
		public MIMEPostDecode(){
			m_read_buf = new byte[MAX_READ_BUF_SIZE];
			m_read_buf_size = m_read_buf_index  =  0;
		}

		/// <summary>
		/// Closes any part stream that an exception left open in decode, and deletes each saved
		/// temp file. Setting decoded_files to null makes a repeated Dispose do nothing.
		/// </summary>
		public void Dispose(){
			if (output_stream != null) {
				output_stream.Close();
				output_stream = null;
			}
			if (decoded_files != null) {
				if ( ! dont_delete_files){
					foreach (MIMEDecodedFile mime_tl in decoded_files) {
						File.Delete(mime_tl.saved_as);
					}
				}
				decoded_files = null;
			}
		}

		public void decode(FB_HTTP_STREAM_READER input_stream, long content_length, TEMP_FILE_QUEUE tfq, MemoryStream output_ms) {

			// separator_bytes_passed counts how many separator bytes the data loop has matched so
			// far. just_passed_separator marks that the previous byte completed a boundary.
			byte[] separator_bytes_or_null = null;
			int separator_bytes_passed = 0;
			bool just_passed_separator = false;
			bool finished = false;
			bool end_flag = false;
			StringBuilder header_line_sb = new StringBuilder(1024);

			m_stream_bytes_remaining = (int) content_length;

			do {
				List<string> raw_header_strs = new List<string>();
				MIMEDecodedFile file_or_null = null;

				byte b;

				while (true) {
					if (m_read_buf_index >= m_read_buf_size) {
						if ( ! fill_read_buf(input_stream)) {
							// This happens only once all content_length bytes are consumed, and it
							// ends both the header loop and the outer part loop.
							end_flag = true;
							break;
						}
					}
					b = m_read_buf[m_read_buf_index++];
					
					// Carriage returns are dropped in the header phase, so lines, including the
					// blank end-of-header line, are recognised by '\n' alone.
					if (b != '\r') {
						// is not carriage return

						if (finished) {    // drain the rest of the input
							continue;
						}

						if ( ! just_passed_separator) {
							if (b == '\n') {
								//
								//  have complete header line, now parse
								//
								if (separator_bytes_or_null == null) {
									if (header_line_sb.Length > 0) {
										// The CRLF prefix lets the data loop swallow the line
										// break before each later boundary, so it is not stored as
										// data. For example, a first line "--xyz" gives the 7
										// bytes CR LF - - x y z.
										separator_bytes_or_null = UTF8Encoding.UTF8.GetBytes("\r\n" + header_line_sb.ToString());
									} else {
										finished = true;
									}
								} else if (header_line_sb.Length == 0) {

									//
									// end of header, now parse data
									//
									if (file_or_null != null) {
										file_or_null.header_strs = raw_header_strs.ToArray();
										if (file_or_null.filename.Length > 0) {
											// CreateNew throws if the generated name already
											// exists, rather than overwriting it.
											file_or_null.saved_as = tfq.get_unique_base_name() + ".dat";
											output_stream = new FileStream(file_or_null.saved_as, FileMode.CreateNew);
										} else {
											output_stream = new MemoryStream();
										}
										break;
									} else {
										// A blank line with no colon-bearing header before it ends
										// decoding, and the rest of the input is drained.
										finished = true;
									}
								} else {

									string line = header_line_sb.ToString();
									raw_header_strs.Add(line);

									int first_colon = line.IndexOf(":");
									// Lines without a colon are kept only in raw_header_strs.
									if (first_colon != -1) {

										if (file_or_null == null) {
											file_or_null = new MIMEDecodedFile();
										}

										//
										// Apparently jMac does Content-Disposition after
										// Content-Type, so extract all as we see them
										// and throw into the file
										//
										switch (line.Substring(0, first_colon).ToUpper()) {

											case "CONTENT-DISPOSITION":

												string[] parameters = line.Substring(first_colon + 1).Split(new char[] { ';' });
												if (parameters != null) {
													foreach (string param in parameters) {
														string param_trimmed = param.Trim();
														int equals = param_trimmed.IndexOf("=");
														if (equals != -1) {
															// For example, ` filename="a b.txt"` gives name
															// FILENAME and value `a b.txt`. Parameter names are
															// matched case-insensitively.
															string value = param_trimmed.Substring(equals + 1).Trim(new char[] { '\"' });
															switch (param_trimmed.Substring(0, equals).ToUpper()) {
																case "NAME":
																	file_or_null.name = value;
																	break;
																case "FILENAME":
																	file_or_null.filename = value;
																	break;
															}
														}
													}
												}
												break;

											case "CONTENT-TYPE":
												file_or_null.type = line.Substring(first_colon + 1).Trim();
												break;
										}
									}
								}

								header_line_sb.Length = 0;
							} else {
								header_line_sb.Append((char)b);
							}
						} else {
							// The '\r' after a boundary was skipped above. A '-' here marks the
							// closing "--" marker, and any other byte, normally '\n', is consumed
							// and header parsing resumes.
							if (b == '-') {
								//
								// our boundary was the end tag
								//
								finished = true;

							} else {

								// have only seen '\r' not '\r\n' so just ignore
								just_passed_separator = false;

							}
						}
					}
				}
								
				if (end_flag)	{
					break;
				}

				//
				// if we are here we have seen "\r\n" and the next byte is the first "\r"
				//
				bool compare = false;

				while (true) {

					if (m_read_buf_index >= m_read_buf_size) {
						if ( ! fill_read_buf(input_stream)) {
							end_flag = true;
							break;
						}
					}
					b = m_read_buf[m_read_buf_index++];
					
					while (true) {
						// For separator CR LF - - x y z, data "ab\r\n--x" followed by 'q' writes
						// "ab". The six matched bytes are then written, and 'q' is retried against
						// the first separator byte.
						if (separator_bytes_or_null[separator_bytes_passed] == b) {
							if (++separator_bytes_passed == separator_bytes_or_null.Length){
								just_passed_separator = true;
								separator_bytes_passed  =  0;
								compare = true;
								break;
							}
							break;
						} else if (separator_bytes_passed > 0) {
							// The inner loop does not break here, so the same byte is compared
							// again from the start of the separator.
							output_stream.Write(separator_bytes_or_null, 0, separator_bytes_passed);
							separator_bytes_passed  =  0;
						} else {
							output_stream.WriteByte(b);
							break;
						}
					}
					
					if (compare)
						break;
				}
				

				//
				// done with a part
				//
				if (file_or_null.filename.Length > 0) {
					file_or_null.length = (int) output_stream.Length;
					decoded_files.Add(file_or_null);
				} else {
					string val = UTF8Encoding.UTF8.GetString(((MemoryStream) output_stream).ToArray());

					switch (file_or_null.name) {
					case "ServiceName":
						ServiceName = val;
						break;
					case "Function":
						Function = val;
						break;
					case "SuccessUrl":
						SuccessUrl = val;
						break;
					case "ErrorUrl":
						ErrorUrl = val;
						break;
					}

					// SuccessUrl and ErrorUrl stay in the tag list, while ServiceName and Function
					// become the section names instead.
					if (file_or_null.name != "ServiceName" && file_or_null.name != "Function") {
						names.Add(file_or_null.name);
						values.Add(val);
					}
				}

				output_stream.Close();
				output_stream = null;
				file_or_null = null;
			} while ( ! end_flag);

			// The whole body has been read by now, and any saved files are still listed for
			// Dispose to delete.
			if (ServiceName == null || ServiceName.Length == 0 || Function == null || Function.Length == 0) {
				throw new Exception("Unknown ServiceName/Function");
			}

			//
			// construct fake xml
			//
			XML_TEXT_TAGLIST tl = new XML_TEXT_TAGLIST(output_ms, Encoding.Default);

			// Output nests the name/value tags and one UploadedFile section per saved file inside
			// the Function section, inside the ServiceName section.
			tl.BeginSection(ServiceName);
			tl.BeginSection(Function);

			for (int j = names.Count, i = 0; i < j; i++) {
				tl.AddTag(names[i], values[i]);
			}
			
			foreach (MIMEDecodedFile mime_tl in decoded_files) {
				tl.BeginSection("UploadedFile");
				tl.AddTag("SavedAs", mime_tl.saved_as);
				mime_tl.emit_xml(tl);
				tl.EndSection();
			}

			tl.EndSection();
			tl.EndSection();
			tl.xml_text_writer.Flush();
		}

		public bool compare_variable(string name, string value) {
			for (int j = names.Count, i = 0; i < j; i++) {
				if (name.Equals(names[i], StringComparison.OrdinalIgnoreCase)) {
					return value.Equals(values[i], StringComparison.OrdinalIgnoreCase);
				}
			}
			return false;
		}

		public List<MIMEDecodedFile> decoded_files = new List<MIMEDecodedFile>();
		private List<string> names = new List<string>();
		private List<string> values = new List<string>();

		// output variables
		public string SuccessUrl;
		public string ErrorUrl;
		public string ServiceName;
		public string Function;

		public bool dont_delete_files;

		// read decoding
		private bool fill_read_buf(FB_HTTP_STREAM_READER iStream) {

			// With 20000 bytes remaining, the first call asks for 16384 bytes. The stream may
			// return fewer, and only the bytes actually read are subtracted.
			int count = (m_stream_bytes_remaining >= MAX_READ_BUF_SIZE) ? MAX_READ_BUF_SIZE : m_stream_bytes_remaining;
			if (count == 0) {
				return false;
			}

			FB_ACTIVE_READ_TIMEOUT at;

			at = new FB_ACTIVE_READ_TIMEOUT();
			do {
				// Reads that return zero bytes are retried, and each result is passed to
				// at.timeout. That check decides when to throw the read-timeout exception.
				if (at.timeout(m_read_buf_size = iStream.br.Read(m_read_buf, 0, count))) {
					throw FB_ACTIVE_READ_TIMEOUT.get_read_timeout_exception();
				}
			} while (m_read_buf_size == 0);

			m_stream_bytes_remaining -= m_read_buf_size;
			m_read_buf_index = 0;
			return true;
		}

		// message reading
		private const int MAX_READ_BUF_SIZE = 16384;
		private System.IO.Stream output_stream;

		private byte[] m_read_buf;
		private int m_read_buf_size;
		private int m_read_buf_index;
		private int m_stream_bytes_remaining;

		/// <summary>
		/// Holds the parsed header values of one part. name stays null unless Content-Disposition
		/// supplies it.
		/// </summary>
		public class MIMEDecodedFile {

			public MIMEDecodedFile() {
				saved_as = type = filename = String.Empty;
				length = 0;
				header_strs = null;
			}

			public void emit_xml(XML_TEXT_TAGLIST tl) {
				tl.AddTag("FileName", filename);
				tl.AddTag("Type", type);
				tl.AddTag("Length", length);
			}

			public string saved_as;
			public int length;
			public string type, name, filename;
			public string[] header_strs;
		}

	} // END CLASS MIMEPostDecode
} // END NAMESPACE

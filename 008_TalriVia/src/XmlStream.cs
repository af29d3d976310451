/*
 * Copies XML between readers, writers, files and HTTP endpoints, optionally passing each node
 * through an ElementFilter, and buffers payloads in a stream that starts in memory and moves to a
 * temp file once it grows. XmlStream posts a filtered request and copies the filtered reply;
 * XmlSmartStream holds a body that is written first and then read back, rewinding at each switch
 * between writing and reading. XmlTextWriterEx and XmlTextReaderEx share one base stream, so a
 * reply can be written over the request's storage. Elements carrying format="BASE64" are copied as
 * raw text or decoded into temp files, and XmlTextReaderEx turns a document into nested Hashtables
 * or XmlNodes.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TalriVia
{
    /// <summary>
    /// Each instance holds one HttpWebRequest, and such a request can be sent only once, so Send is
    /// meant to run once per instance.
    /// </summary>
    public class XmlStream {
        public HttpWebRequest http = null;

        /// <summary>
        /// Only sets up the POST; nothing is sent until Send asks for the request stream.
        /// </summary>
        public XmlStream(string ProxyURL) {
            http = (HttpWebRequest) WebRequest.Create(ProxyURL);
            http.Method = "POST";
            http.KeepAlive = false;
            http.ContentType = "text/xml";
        }

        /// <summary>
        /// The node's inner markup is parsed as a document of its own, so its first child element
        /// becomes the copied top element and the node's own tag is not written.
        /// </summary>
        public static void WriteNode(XmlNode NodeIn, XmlTextWriter XmlOut, ElementFilter ef) {
            XmlTextReader Request=new XmlTextReader(new StringReader(NodeIn.InnerXml));
            CopyXmlStream(Request,XmlOut, ef);
       }
        /// <summary>
        /// Read runs before any test, so the node the reader starts on is never checked. The loop
        /// stops on the first end tag with this name at any depth, or at the end of input.
        /// </summary>
        public static void SkipToEndElement(XmlTextReader Request, string EndElement) {
            do {
            } while(Request.Read() && 
              (Request.NodeType!=XmlNodeType.EndElement || Request.Name!=EndElement)); 
        }

        /// <summary>
        /// The XML declaration is written before the copy, and Close finishes the file once the top
        /// element is closed.
        /// </summary>
        public static void WriteElementToFile(XmlTextReader Request, string FileName, ElementFilter ef) {
            XmlTextWriter Add=new XmlTextWriter(FileName,Encoding.UTF8);
            Add.WriteStartDocument();
            CopyXmlStream(Request,Add, ef);
            Add.Close();
        }

        /// <summary>
        /// The break needs a non-null filter that accepts the node, so with ef null the loop reads
        /// to the end of the input. The top name is taken from wherever the reader stands on entry.
        /// </summary>
        public static void ReadAllElements(XmlTextReader Request, ElementFilter ef) {
            string topLevelElement=Request.Name;
            do {
                if(ef!=null && ef.Filter(Request,null)==true && Request.NodeType==XmlNodeType.EndElement && Request.Name==topLevelElement)
                    break;
            } while(Request.Read());
        }
        
        /// <summary>
        /// Only nodes the filter accepts are checked. A node named EndName stops the loop whether
        /// it is a start or an end tag.
        /// </summary>
        public static void ReadUpToElement(XmlTextReader Request, string EndName, ElementFilter ef) {
            string topLevelElement=Request.Name;
            while(Request.Read()) {
                if(ef!=null && ef.Filter(Request,null)==true) {
                    if(Request.NodeType==XmlNodeType.EndElement && Request.Name==topLevelElement)
                        break;
                    else if(Request.Name==EndName)
                        break;
                }
            }
        }
        
        /// <summary>
        /// The returned count is the one from CopyXmlStream: characters copied from BASE64
        /// elements.
        /// </summary>
        public static int CopyXmlFile(XmlTextWriter Response, string FileName, ElementFilter ef) {
            XmlTextReader Request = new XmlTextReader(FileName);
            return CopyXmlStream(Request, Response, ef);
        }

        /* just copy from one xml stream to another xml stream */
        public static int CopyXmlStream(XmlTextReader XmlIn, XmlTextWriter XmlOut, ElementFilter ef)
        {
            // Counts every character copied out of BASE64 elements and is the return value; it
            // stays 0 when there are none. For example, a 2500-character body is read as 1024,
            // 1024 and 452, giving 2500.
            int nChars = 0;
            int lastRead;
            char[] buffer = new char[1024];
            string myElement="";

            // This moves the reader to the root element, so the filter's first look and the copied
            // top tag both use the root.
            XmlIn.MoveToContent();
            if(ef!=null)
                ef.Filter(XmlIn, XmlOut);
            string topLevelString=XmlIn.Name;
            XmlOut.WriteStartElement(topLevelString);

            // Nodes the filter rejects are not copied, but the loop goes on to the next node.
            while(XmlIn.Read())
            {
                if(ef==null || ef.Filter(XmlIn, XmlOut)) {
                    // The depth test ends the copy only on the root's own end tag, not on a nested
                    // element with the same name.
                    if (XmlIn.NodeType == XmlNodeType.EndElement && XmlIn.Name==topLevelString && XmlIn.Depth==0) 
                        break;
                    // Set when a BASE64 copy has already moved the reader onto the next node. That
                    // node then goes through the switch again without a further Read or filter
                    // call.
                    bool reprocess;
                    do {
                        reprocess=false;
                        switch (XmlIn.NodeType)
                        {
                            case XmlNodeType.Element:
                                myElement=XmlIn.Name;
                                XmlOut.WriteStartElement(myElement);
                                // Attributes are copied without a namespace, so only local names
                                // reach the output.
                                if(XmlIn.IsEmptyElement || XmlIn.AttributeCount>0)
                                {
                                    bool base64Encoded=false;
                                    for(int i=0; i<XmlIn.AttributeCount; i++)
                                    {
                                        XmlIn.MoveToAttribute(i);
                                        XmlOut.WriteStartAttribute("",XmlIn.Name,"");
                                        XmlOut.WriteString(XmlIn.Value);
                                        XmlOut.WriteEndAttribute();
                                        // The attribute value must be exactly "BASE64", the same
                                        // value that XmlTextWriterEx.WriteFileToElement writes.
                                        if(XmlIn.Name=="format" && XmlIn.Value=="BASE64")
                                            base64Encoded=true;
                                    }
                                    XmlIn.MoveToContent();
                                    // ReadChars hands back the element's text unchanged, so the
                                    // BASE64 data passes through without being decoded.
                                    if(!XmlIn.IsEmptyElement && base64Encoded) {
                                        do
                                        {
                                            // The loop keeps reading while a full 1024-character
                                            // buffer comes back. A shorter read, including 0,
                                            // means the text is finished and the reader has moved
                                            // past this element.
                                            if((lastRead=XmlIn.ReadChars(buffer, 0, buffer.Length))>0)
                                            {
                                                XmlOut.WriteChars(buffer, 0, lastRead);
                                                nChars+=lastRead;
                                            }
                                        } while(lastRead==buffer.Length);
                                        XmlOut.WriteEndElement();
                                        // the reader already stands on the node after this element,
                                        // unless that node is the root's end tag
                                        reprocess=!(XmlIn.NodeType == XmlNodeType.EndElement && XmlIn.Name==topLevelString && XmlIn.Depth==0);
                                        break;
                                    }
                                }
                                if(XmlIn.IsEmptyElement)
                                    XmlOut.WriteEndElement();
                                break;
                            case XmlNodeType.EndElement:
                                XmlOut.WriteEndElement();
                                break;
                            case XmlNodeType.CDATA:
                                XmlOut.WriteCData(XmlIn.Value);
                                break;
                            case XmlNodeType.Text:
                                XmlOut.WriteString(XmlIn.Value);
                                break;
                            case XmlNodeType.Whitespace:
                                XmlOut.WriteWhitespace(XmlIn.Value);
                                break;
                            case XmlNodeType.Attribute:     
                            case XmlNodeType.SignificantWhitespace:
                                break;
                        }
                    } while(reprocess);
                    // Catches the case where the BASE64 branch left the reader on the root's end
                    // tag, which the test inside the loop cannot see.
                    if (XmlIn.NodeType == XmlNodeType.EndElement && XmlIn.Name==topLevelString && XmlIn.Depth==0)
                        break;
                }
            }
            // Closes the root element opened before the loop, so the output stays balanced even
            // when input ends early.
            XmlOut.WriteEndElement();
            return(nChars);
        }
        
        /// <summary>
        /// The request body has to be complete and its stream closed before GetResponse, because
        /// the request is sent when the response is asked for.
        /// </summary>
        public void Send(XmlTextReader Request, ElementFilter ReqFilter, XmlTextWriter Response, ElementFilter RspFilter) {
            using(XmlTextWriter XmlOut = new XmlTextWriter(http.GetRequestStream(), Encoding.UTF8)) {
                CopyXmlStream(Request, XmlOut, ReqFilter);
                XmlOut.Close();
            }
                
            // The reply is copied into the caller's writer through RspFilter, just as the request
            // went through ReqFilter.
            using (WebResponse result = http.GetResponse()) {
                using (XmlTextReader XmlIn = new XmlTextReader(result.GetResponseStream())) {
                    // With no resolver, DTDs or entities the reply refers to are not fetched.
                    XmlIn.XmlResolver = null;
                    CopyXmlStream(XmlIn, Response, RspFilter);
                    XmlIn.Close();
                }
            }
        }
    }


    /// <summary>
    /// Works as a buffer that is written whole, then read back. Data is held in memory until a
    /// write would push it past ConvertToFileSize bytes; after that it lives in a temp file.
    /// </summary>
    public class XmlSmartStream : Stream {
        Stream Storage = null;
        /// <summary>
        /// Direction flag. Changing direction (write to read, or read to write) seeks back to
        /// offset 0, so a body can be written and then read from the start without an explicit
        /// rewind.
        /// </summary>
        bool Writing=true;
        bool IsFileStorage = false;
        /// <summary>
        /// Threshold in bytes for moving from memory to a temp file. It is checked before each
        /// write against the stored length plus the new count.
        /// </summary>
        private int ConvertToFileSize = 4096;
        /// <summary>
        /// "MEMORY" marks that there is no file to delete on Close. The FileName-only constructor
        /// leaves it at that value, so its file is kept.
        /// </summary>
        public string FileName = "MEMORY";
        private bool DeleteOnClose = true;
        /// <summary>
        /// Lets the finalizer skip a second Close.
        /// </summary>
        private bool Closed=false;

        public XmlSmartStream() {
            Storage = new MemoryStream();
        }

        public XmlSmartStream(string FileName) {
            IsFileStorage = true;
            Storage = new FileStream(FileName, FileMode.Create);
        }

        public XmlSmartStream(string FileName, bool DeleteOnClose) {
            this.DeleteOnClose = DeleteOnClose;
            this.FileName = FileName;
            IsFileStorage = true;
            Storage = new FileStream(FileName, FileMode.Create);
        }
        
        public XmlSmartStream(int ConvertSize) {
            ConvertToFileSize=ConvertSize;
            Storage = new MemoryStream();
        }

        /// <summary>
        /// Runs Close only if the owner did not already do so, so a temp file still gets removed
        /// when the stream is dropped.
        /// </summary>
        ~XmlSmartStream() {
            if(Closed==false)
                Close();
        }

        public override bool CanRead {
            get { return true; }
        }
        public override bool CanWrite {
            get { return true; }
        }
        public override bool CanSeek {
            get { return false; }
        }
        public override long Length {
            get { return Storage.Length; }
        }
        public override long Position {
            get { return Storage.Position; }
            set { Storage.Position = value; }
        }
        public override void Flush() {
            Storage.Flush();
        }
        /// <summary>
        /// Errors from flushing, closing or deleting are swallowed so they do not leave Close, and
        /// Closed is set in every case.
        /// </summary>
        public override void Close() {
            try {
                Storage.Flush();
                Storage.Close();
                if(FileName!="MEMORY" && DeleteOnClose==true)
                    File.Delete(FileName);
            } catch {
            }
            Closed=true;
        }
        public override long Seek(long Offset, SeekOrigin SeekType) {
            return Storage.Seek(Offset, SeekType);
        }
        public override void SetLength(long Length) {
            Storage.SetLength(Length);
        }
        /// <summary>
        /// The first Read after writing rewinds to 0. Seek and Position do not change the flag, so
        /// this rewind happens even after an explicit seek.
        /// </summary>
        public override int Read(byte[] Buffer, int Offset, int Count) {
            if(Writing==true) {
                Storage.Seek(0, SeekOrigin.Begin);
                Writing=false;
            }
            int ReadCount = Storage.Read(Buffer, Offset, Count);
            return ReadCount;
        }
        /// <summary>
        /// Writing after reading starts over at offset 0 without truncating, so bytes past the new
        /// end stay in place. GetXmlTextWriterEx calls SetLength(0) before reuse.
        /// </summary>
        public override void Write(byte[] Buffer, int Offset, int Count) {
            if(Writing==false) {
                Storage.Seek(0, SeekOrigin.Begin);
                Writing=true;
            }
            // With the default of 4096, holding 3500 bytes and writing 1000 more gives 4500 >
            // 4096. The memory contents are copied into a new temp file before this write lands
            // there. Because IsFileStorage is then set, the switch happens once at most.
            if(IsFileStorage==false && (Storage.Length+Count) > ConvertToFileSize) {
                // FileName now names the temp file, so Close deletes it unless DeleteOnClose was
                // turned off.
                FileName=Path.GetTempFileName();
                Stream S=new FileStream(FileName, FileMode.Create);
                Storage.Seek(0, SeekOrigin.Begin);
                byte[] data=new byte[(int) Storage.Length];
                Storage.Read(data, 0, data.Length);
                S.Write(data, 0, data.Length);
                Storage.Close();
                Storage=S;
                IsFileStorage=true;
            }   
            Storage.Write(Buffer, Offset, Count);
        }

        /// <summary>
        /// Sends without setting a user agent.
        /// </summary>
        public XmlSmartStream Send(string URL) {
            return Send(URL, null);
        }

        /// <summary>
        /// Posts the stored bytes as text/xml and returns the reply in a new XmlSmartStream. The
        /// caller has to close that stream; a reply over 4096 bytes lands in a temp file.
        /// </summary>
        public XmlSmartStream Send(string URL, string UserAgent) {
            XmlSmartStream Results = new XmlSmartStream();
            byte [] buffer = new byte[Storage.Length];
            int size;

            HttpWebRequest http = (HttpWebRequest) WebRequest.Create(URL);
            http.Method = "POST";
            http.KeepAlive = false;
            http.ContentType = "text/xml";
            if(UserAgent!=null)
                http.UserAgent=UserAgent;
            // Storage is rewound directly rather than through Read, and the buffer is sized to the
            // stored length, so the whole body usually goes out in one write.
            using(Stream outStream = http.GetRequestStream()) {
                    Storage.Seek(0, SeekOrigin.Begin);
                    while((size=Storage.Read(buffer, 0, buffer.Length))>0)
                        outStream.Write(buffer, 0, size);           
                    outStream.Close();
            }
                
            // The same buffer is reused for the reply. Results.Write moves to a temp file once the
            // reply passes its threshold.
            using (WebResponse result = http.GetResponse()) {
                using(Stream inStream=result.GetResponseStream()) {
                    while((size = inStream.Read(buffer, 0, buffer.Length))>0)
                        Results.Write(buffer, 0, size);
                    inStream.Close();
                }
            }
            // Results is still in writing mode, so its first Read would rewind anyway. The Seek
            // only makes the position clear to callers.
            Results.Seek(0, SeekOrigin.Begin);
            return(Results);
        }

        // Turns Content/ContentData into files and dumps to a big XmlDoc
        public System.Xml.XmlDocument ReadXml() {
            // Each ContentData element's BASE64 body is decoded into a temp file and replaced by a
            // TempFileName child holding the path. All other nodes are copied as they are. The
            // result is loaded into an XmlDocument, and the temp files are left for the caller.
            Storage.Seek(0, SeekOrigin.Begin);
            XmlTextReader Resp=new XmlTextReader(Storage);
            // External DTDs and entities in the stored body are not fetched.
            Resp.XmlResolver=null;
            // Output goes to another XmlSmartStream, so a large rewritten document can spill to a
            // temp file before it is loaded.
            XmlTextWriter Xml=new XmlTextWriter(new XmlSmartStream(), Encoding.UTF8);
            Resp.MoveToContent();
            // The root tag is written here because the loop's first Read moves past it. The root's
            // end tag is then closed by the EndElement case.
            Xml.WriteStartElement(Resp.Name);

            // Set after a ContentData decode, which leaves the reader already on the following
            // node. That node is then handled without another Read.
            bool skipRead=false;
            while(skipRead || Resp.Read()) {
                skipRead=false;
                switch (Resp.NodeType) {
                case XmlNodeType.Element :
                    Xml.WriteStartElement(Resp.Name);
                    if(Resp.AttributeCount > 0) {
                        for (int ix = 0; ix < Resp.AttributeCount; ix++) {
                            Resp.MoveToAttribute(ix);
                            Xml.WriteStartAttribute("", Resp.Name, "");
                            Xml.WriteString(Resp.Value);
                            Xml.WriteEndAttribute();
                        }
                        Resp.MoveToContent();
                    }
                    if(Resp.IsEmptyElement) {
                        Xml.WriteEndElement();
                    } else {
                        // ContentData gets this treatment only when it is not empty. An empty
                        // ContentData is copied as an empty element.
                        if (Resp.Name=="ContentData") {
                            const int bufferSize=4096;
                            byte[] buffer=new byte[bufferSize];
                            int nRead;
                            string FileName=System.IO.Path.GetTempFileName();
                            FileStream AFile=new FileStream(FileName, FileMode.Create);
                                        
                            while((nRead=Resp.ReadBase64(buffer,0,bufferSize))>0) {
                                AFile.Write(buffer, 0, nRead);
                            }
                            AFile.Close();
                            Xml.WriteElementString("TempFileName", FileName);
                            Xml.WriteEndElement();
                            // the reader already stands on the next node - so we handle it without Resp.Read()
                            skipRead=true;
                        }
                    }
                    break;
                case XmlNodeType.EndElement:
                    Xml.WriteEndElement();
                    break;
                case XmlNodeType.CDATA:
                    Xml.WriteCData(Resp.Value);
                    break;
                case XmlNodeType.Text:
                    Xml.WriteString(Resp.Value);
                    break;
                case XmlNodeType.Whitespace:
                    Xml.WriteWhitespace(Resp.Value);
                    break;
                case XmlNodeType.Attribute:
                case XmlNodeType.SignificantWhitespace:
                    break;
                }
            }
            // The output stream is still in writing mode, so the reader's first Read on it rewinds
            // to offset 0 and the document is parsed from the start.
            Xml.Flush();
            XmlDocument Results=new XmlDocument();
            Results.Load(new XmlTextReader(Xml.BaseStream));
            return Results;
        }
    }

    // The .BaseStream of this enhanced XmlTextWriter is fed
    // to the Xml Request Processor Callbacks
    // This class uses the Stream class of XmlSmartStream so
    // that it can keep its contents memory or file based so
    // large files (images, etc) can be processed.
    public class XmlTextWriterEx : XmlTextWriter {
        /// <summary>
        /// The same stream passed to the base writer, kept so a reader can be opened on what was
        /// written.
        /// </summary>
        Stream   baseStream=null;
        
        public XmlTextWriterEx(Stream writer, Encoding encoding) : base(writer, encoding) {
            baseStream=writer;
        }

        /// <summary>
        /// When true, Close does nothing, so code that closes the writer leaves the shared stream
        /// open for GetXmlTextReaderEx.
        /// </summary>
        public bool IgnoreClose=false;
        public override void Close() {
            if(IgnoreClose==false) base.Close();
        }

        /// <summary>
        /// Flushes the writer before handing the stream to a reader, so everything written so far
        /// can be read.
        /// </summary>
        public XmlTextReaderEx GetXmlTextReaderEx() {
            Flush();
            // XmlSmartStream reports CanSeek as false, so no seek happens here; its first Read
            // after writing rewinds it instead.
            if(baseStream.CanSeek)
                baseStream.Seek(0, SeekOrigin.Begin);
            return new XmlTextReaderEx(baseStream);
        }


        /// <summary>
        /// Each key becomes an element and each value its content. Hashtable order is not defined,
        /// so sibling order in the output is not fixed.
        /// </summary>
        public void WriteHashtable(Hashtable fieldList) {
            foreach(DictionaryEntry elem in fieldList) {
                // Each list item becomes a repeated element with the same key, for example {"a":
                // ["x","y"]} gives <a>x</a><a>y</a>. Items that are neither string nor Hashtable,
                // null included, give an empty element.
                if(elem.Value is ArrayList) {
                    foreach(object s in ((ArrayList)elem.Value)) {
                        // Resurse - but is not the way XML normally NESTS - BUT it is
                        // easier for programmers to make multiple value into arrays
                        WriteStartElement(elem.Key.ToString());
                        if(s is string && s!=null)
                            this.WriteString(s.ToString());
                        else if(s is Hashtable && s!=null)
                            WriteHashtable((Hashtable)s);
                        WriteEndElement();
                    }
                } else if(elem.Value is Hashtable[]) {
                    foreach(Hashtable arrayElement in (Hashtable[])elem.Value) {
                        // Resurse - but is not the way XML normally NESTS - BUT it is
                        // easier for programmers to make multiple value into arrays
                        WriteStartElement(elem.Key.ToString());
                        WriteHashtable(arrayElement);
                        WriteEndElement();
                    }
                } else if(elem.Value is List<Hashtable>) {
                    foreach(Hashtable arrayElement in (List<Hashtable>)elem.Value) {
                        // Recursion - but is not the way XML normally NESTS - BUT it is
                        // easier for programmers to make multiple value into arrays
                        WriteStartElement(elem.Key.ToString());
                        WriteHashtable(arrayElement);
                        WriteEndElement();
                    }
                } else {
                    // A null value gives an empty element. Any other value that is not a Hashtable
                    // is written as the text of its ToString().
                    WriteStartElement(elem.Key.ToString());
                    if(elem.Value is Hashtable)
                        WriteHashtable((Hashtable)elem.Value);
                    else if(elem.Value!=null)
                        this.WriteString(elem.Value.ToString());
                    WriteEndElement();
                }
            }
        }

        /// <summary>
        /// The format="BASE64" attribute is what CopyXmlStream and XmlTextReaderEx look for. It
        /// makes them copy the body raw or decode it into a temp file.
        /// </summary>
        public void WriteFileToElement(string fileName, string elementName) {
            FileStream AFile=new FileStream(fileName, FileMode.Open);
            try {
                WriteStartElement(elementName);
                    WriteAttributeString("file", fileName);
                    WriteAttributeString("size", AFile.Length.ToString());
                    WriteAttributeString("format", "BASE64");
                    // The inner finally still closes the element if the copy throws, and the outer
                    // finally closes the file.
                    try {
                        WriteStreamToElement(AFile);
                    } finally {
                        WriteEndElement();
                    }
            } finally {
                AFile.Close();
            }
        }

        /// <summary>
        /// Needs a stream with a known Length. Each read is capped at the bytes still remaining.
        /// </summary>
        public void WriteStreamToElement(Stream fs) {
            long    FileSize=fs.Length;
            long    BytesWritten=0;
            byte[] InBuffer = new byte[1024];
            int TestLength, size;
            do {
                TestLength=InBuffer.Length;
                // For a 2500-byte stream the reads ask for 1024, 1024 and 452, then 0. The 0-byte
                // read ends the loop after an empty WriteBase64 call.
                if(TestLength+BytesWritten > FileSize)
                    TestLength=(int) (FileSize - BytesWritten);
                size=fs.Read(InBuffer, 0, TestLength);
                WriteBase64(InBuffer, 0, size);
            } while(size>0);
        }

        public Stream GetStream() {
            return baseStream;
        }
    
    }

    // The .BaseStream of this enhanced XmlTextReader is fed
    // by the Xml Request Handling - this class uses the
    // Stream class of XmlSmartStream so that it can keep
    // its contents memory or file based so
    // large files (images, etc) can be processed.
    public class XmlTextReaderEx : XmlTextReader {
        /// <summary>
        /// The stream passed to the base reader. GetXmlTextWriterEx reuses it, so a reply can
        /// overwrite the request's storage.
        /// </summary>
        Stream   baseStream=null;
        /// <summary>
        /// Set once the root's end tag, or an empty root element, has been read. From then on Read
        /// returns false without touching the stream.
        /// </summary>
        private bool EOF=false;
        public XmlTextReaderEx(Stream iStream) : base(iStream) {
            this.baseStream=iStream;
            // External DTDs and entities are not fetched for anything this reader parses.
            this.XmlResolver=null;
        }

        public bool IgnoreClose=false;
        public override void Close() {
            if(IgnoreClose==false) base.Close();
        }

        /// <summary>
        /// Ends reading at the close of the first root, so bytes left in the stream after it are
        /// never parsed.
        /// </summary>
        public override bool Read() {
            bool good=false;
            if(EOF==true) {
            } else {
                good=base.Read();
                // Depth 0 is the root level, so only the root's own end tag or an empty root sets
                // EOF.
                if (this.Depth==0) {
                    if(this.NodeType==XmlNodeType.Element && this.IsEmptyElement) {
                        EOF=true; // normal done - we consume the entire Stream
                    } else
                        if(this.NodeType==XmlNodeType.EndElement) {
                            EOF=true; // normal done - we consume the entire Stream
                        }
                }   
            }
            return good;
        }
        
        /// <summary>
        /// Truncates the shared stream first, so whatever the reader held is gone once the writer
        /// is created.
        /// </summary>
        public XmlTextWriterEx GetXmlTextWriterEx() {
            baseStream.SetLength(0);
            return new XmlTextWriterEx(baseStream, Encoding.UTF8);
        }

        public Stream GetStream() {
            return baseStream;
        }

        /// <summary>
        /// Collapses a table whose only entry is "#text" into that text, for example {"#text":"5"}
        /// becomes "5". Strings, null and all other values come back unchanged.
        /// </summary>
        private object getTextOrHash(object elementValue) {
            if(elementValue!=null && elementValue is string) {
                return elementValue;
            } else if(elementValue!=null && elementValue.GetType()==typeof(Hashtable) && ((Hashtable)elementValue).Count==1 && ((Hashtable)elementValue).ContainsKey("#text")) {
                return ((Hashtable)elementValue)["#text"];
            } else
                return elementValue;
        }

        /// <summary>
        /// A name seen twice becomes an ArrayList. For example
        /// &lt;b&gt;1&lt;/b&gt;&lt;b&gt;2&lt;/b&gt; first stores "1" and then turns that into
        /// ["1","2"]; a third &lt;b&gt; is appended to the list.
        /// </summary>
        private void addElementToHash(Hashtable thisTable, string elementName, object elementValue) {
            if(thisTable.ContainsKey(elementName)) {
                if(thisTable[elementName]!=null && thisTable[elementName].GetType()==typeof(ArrayList)) {
                    object o2=getTextOrHash(elementValue);
                    ((ArrayList)thisTable[elementName]).Add(o2);
                } else {
                    // The value already stored is moved into the list unchanged, since it went
                    // through getTextOrHash when it was first added.
                    object o3=thisTable[elementName];
                    thisTable[elementName]=new ArrayList();
                    ((ArrayList)thisTable[elementName]).Add(o3);
                    object o4=getTextOrHash(elementValue);
                    ((ArrayList)thisTable[elementName]).Add(o4);
                }
            } else {
                object o5=getTextOrHash(elementValue);
                thisTable.Add(elementName, o5);
            }
        }
        
        /// <summary>
        /// Called only from ReadHashtable when the element has attributes, so tmp holds at least
        /// one "@" key and getTextOrHash keeps it as a Hashtable. Returns true when the reader has
        /// already moved past the element, and the caller must then handle the current node without
        /// a further Read.
        /// </summary>
        private bool processAttributes(Hashtable thisTable, string elementName) {
            bool weProcessedTheData=false;
            Hashtable tmp=new Hashtable();
            for(int ix = 0; ix < this.AttributeCount; ix++) {
                this.MoveToAttribute(ix);
                // A name repeated among attributes would make Hashtable.Add throw.
                tmp.Add("@" + this.Name, this.Value);
            }
            this.MoveToContent();
            // Only the values XML, BASE64 and STRING are handled specially. Any other format falls
            // through to the normal read of the content below.
            if(tmp.ContainsKey("@format")) {
                switch(tmp["@format"].ToString()) {
                case "XML":
                    // in this case - we will consume all the elements of the inner XML
                    weProcessedTheData=true;
                    System.Xml.XmlDocument innerXml=new System.Xml.XmlDocument();
                    // ReadOuterXml takes in the whole element, including its own tag, and leaves
                    // the reader on the node after it. The parsed element is stored under the
                    // element's own name.
                    innerXml.LoadXml(this.ReadOuterXml());
                    tmp.Add(elementName, innerXml.DocumentElement);
                    break;
                case "BASE64":
                    try {
                        const int bufferSize=4096;
                        byte[] buffer=new byte[bufferSize];
                        int nRead;
                        string FileName=System.IO.Path.GetTempFileName();
                        FileStream AFile=new FileStream(FileName, FileMode.Create);
                        try {
                            weProcessedTheData=true;
                            // Each block is decoded straight into the temp file. Once the reader
                            // has moved off the element, its path is stored as "@file".
                            while((nRead=this.ReadBase64(buffer,0,bufferSize))>0) {
                                AFile.Write(buffer, 0, nRead);

                                // may consume more than one ele?
                                if(this.Name!=elementName) {
                                    tmp["@file"]=FileName;
                                    break;
                                }
                            }
                        } finally {
                            AFile.Close();
                        }
                    } catch(Exception exception) {
                        // Else - dump the ERROR there
                        tmp.Add(elementName, exception.ToString());
                    }
                    break;
                case "STRING":
                    try {
                        const int bufferSize=4096;
                        byte[] buffer=new byte[bufferSize];
                        MemoryStream TempStr = new MemoryStream();
                        int nRead;
                        weProcessedTheData=true;
                        // Decodes the BASE64 body and stores it as UTF-8 text under the element's
                        // name once the reader has moved past the element.
                        while((nRead=this.ReadBase64(buffer,0,bufferSize))>0) {
                            TempStr.Write(buffer, 0, nRead);
                            // may consume more than one ele?
                            if(this.Name!=elementName) {
                                tmp.Add(elementName, System.Text.Encoding.UTF8.GetString(TempStr.GetBuffer(), 0, (int)TempStr.Length));
                                break;
                            }
                        }
                    } catch(Exception exception) {
                        // Else - dump the ERROR there
                        tmp.Add(elementName, exception.ToString());
                    }
                    break;
                }
            } 
            // Element text is gathered under "#text" by a nested ReadHashtable that stops at this
            // element's end tag.
            if(weProcessedTheData==false) {
                // only consume element if it is not empty
                if(this.IsEmptyElement==false)
                    ReadHashtable(tmp,"#text", this.Name, this.Depth);
            }
            // tmp is added even when a decode failed, carrying the exception text under the
            // element's name.
            addElementToHash(thisTable, elementName, tmp);
            return(weProcessedTheData);
        }
        
        /// <summary>
        /// Reads until an end tag named stopName at depth &lt;= depth, collecting child elements
        /// into thisTable and text under elementName. For example
        /// &lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;b&gt;2&lt;/b&gt;&lt;c/&gt;&lt;/a&gt; gives
        /// {b:["1","2"], c:null}. An element with no content returns string.Empty instead of a
        /// table.
        /// </summary>
        public object ReadHashtable(Hashtable thisTable, string elementName, string stopName, int depth) {
            bool weProcessedTheData=false;
            // When processAttributes already moved the reader past an element, the node it stands
            // on is handled without another Read.
            while(weProcessedTheData==true || this.Read()) {
                weProcessedTheData=false;
                switch (this.NodeType) {
                case XmlNodeType.Element :
                    if(this.AttributeCount>0)
                        weProcessedTheData=processAttributes(thisTable, this.Name);
                    else {
                        if(this.IsEmptyElement)
                            addElementToHash(thisTable, this.Name, null);
                        else
                            addElementToHash(thisTable, this.Name, ReadHashtable(new Hashtable(), "#text", this.Name, this.Depth)); // return Sub table
                    }
                    break;
                // Text is stored under elementName: "#text" in nested calls and "root" at the top
                // level. Whitespace and other node types match no case and are dropped.
                case XmlNodeType.Text:
                    addElementToHash(thisTable, elementName, this.Value);
                    break;
                case XmlNodeType.EndElement:
                    // The depth test keeps a nested element with the same name as stopName from
                    // ending this scope early.
                    if(this.Name==stopName && this.Depth <= depth) {
                        if(thisTable.Count==0)
                            return string.Empty;
                        else
                            return (thisTable);
                    }
                    break;
                case XmlNodeType.Attribute:
                    break;
                }
            }
            return(thisTable);
        }

        // a lazy way to process XmlTextReader into Hashtable() - recursively
        // Rules
        // Node Element with no children =  elementName = null   (node scope special case is string.Empty as return for entire Hashtable
        // Node Element with children    = elementName = elements[]
        // Node Element with text        = elementName = string
        // Attribute = changed to elements named @attributeName = value
        public Hashtable ReadHashtable(bool DEBUG_DUMP) {
            // The reader should stand on the root element, because its name and depth 0 mark where
            // reading stops.
            Hashtable thisTable=new Hashtable();
            ReadHashtable(thisTable, "root", this.Name, 0);
            // A document that gives a single entry holding a table is unwrapped one level, so the
            // caller gets the root's children directly.
            if(thisTable.Count==1) {
                foreach (DictionaryEntry o in thisTable) {
                    if(o.Value!=null && o.Value.GetType()==typeof(Hashtable)) {
                        thisTable=(Hashtable)o.Value;
                    }
                }
            }
            return(thisTable);
        }

        public Hashtable ReadHashtable() {
            return(ReadHashtable(false) as Hashtable);
        }

        /// <summary>
        /// Same flow as the Hashtable version, but it builds an element with copied attributes
        /// under thisNode. Returns true when the reader is already past the element.
        /// </summary>
        private bool processAttributes(XmlNode thisNode, string elementName) {
            bool weProcessedTheData=false;
            XmlNode newNode=thisNode.OwnerDocument.CreateElement(elementName);
            
            int ix;
            for(ix = 0; ix < this.AttributeCount; ix++) {
                this.MoveToAttribute(ix);
                XmlDoc.AddAttribute(newNode, this.Name, this.Value);
            }
            this.MoveToContent();
            // The XPath looks for a format attribute on newNode, so the attribute copy above must
            // run first.
            XmlNode Format=newNode.SelectSingleNode("@format");
            if(Format!=null) {
                switch(Format.InnerText) {
                case "XML":
                    // in this case - we will consume all the elements of the inner XML
                    weProcessedTheData=true;
                    System.Xml.XmlDocument innerXml=new System.Xml.XmlDocument();
                    // ReadInnerXml leaves out the element's own tag. The inner markup has to form
                    // one root element to load, and that root is imported as newNode's child.
                    innerXml.LoadXml(this.ReadInnerXml());
                    newNode.AppendChild(newNode.OwnerDocument.ImportNode(innerXml.DocumentElement, true));
                    break;
                case "BASE64":
                    try {
                        const int bufferSize=4096;
                        byte[] buffer=new byte[bufferSize];
                        int nRead;
                        string FileName=System.IO.Path.GetTempFileName();
                        FileStream AFile=new FileStream(FileName, FileMode.Create);
                        try {
                            weProcessedTheData=true;
                            while((nRead=this.ReadBase64(buffer,0,bufferSize))>0) {
                                AFile.Write(buffer, 0, nRead);

                                // may consume more than one ele?
                                if(this.Name!=elementName) {
                                    XmlDoc.SetAttribute(newNode, "file", FileName);
                                    break;
                                }
                            }
                        } finally {
                            AFile.Close();
                        }
                    } catch(Exception exception) {
                        // Else - dump the ERROR there
                        XmlDoc.AddElement(newNode, elementName, exception.ToString());
                    }
                    break;
                case "STRING":
                    try {
                        const int bufferSize=512;
                        byte[] buffer=new byte[bufferSize];
                        MemoryStream TempStr = new MemoryStream();
                        int nRead;
                        weProcessedTheData=true;
                        while((nRead=this.ReadBase64(buffer,0,bufferSize))>0) {
                            TempStr.Write(buffer, 0, nRead);
                            // may consume more than one ele?
                            if(this.Name!=elementName) {
                                break;
                            }
                        }
                        // The decoded text replaces newNode's content.
                        newNode.InnerText=System.Text.Encoding.UTF8.GetString(TempStr.GetBuffer(), 0, (int)TempStr.Length);
                    } catch(Exception exception) {
                        // Else - dump the ERROR there
                        XmlDoc.AddElement(newNode, elementName, exception.ToString());
                    }
                    break;
                }
            } 
            if(weProcessedTheData==false) {
                // only consume element if it is not empty
                if(this.IsEmptyElement==false)
                    ReadXmlNode(newNode,this.Name, this.Depth);
            }
            thisNode.AppendChild(newNode);
            return(weProcessedTheData);
        }
        
        /// <summary>
        /// Mirrors ReadHashtable, building XmlElements instead of tables. It stops at an end tag
        /// named stopName at depth &lt;= depth, and returns null when no child nodes were added.
        /// </summary>
        public XmlNode ReadXmlNode(XmlNode thisNode, string stopName, int depth) {
            bool weProcessedTheData=false;
            while(weProcessedTheData==true || this.Read()) {
                weProcessedTheData=false;
                switch (this.NodeType) {
                case XmlNodeType.Element :
                    if(this.AttributeCount>0)
                        weProcessedTheData=processAttributes(thisNode, this.Name);
                    else {
                        if(this.IsEmptyElement)
                            thisNode.AppendChild(thisNode.OwnerDocument.CreateElement(this.Name));
                        else {
                            XmlNode childNode=thisNode.OwnerDocument.CreateElement(this.Name);
                            ReadXmlNode(childNode, this.Name, this.Depth); // return Sub table
                            thisNode.AppendChild(childNode);
                        }
                    }
                    break;
                case XmlNodeType.Text:
                    // Text is added to InnerText, so several text nodes inside one element are
                    // joined.
                    thisNode.InnerText +=this.Value;
                    break;
                case XmlNodeType.EndElement:
                    if(this.Name==stopName && this.Depth <= depth) {
                        if(thisNode.ChildNodes.Count==0)
                            return(null);
                        else
                            return(thisNode);
                    }
                    break;
                case XmlNodeType.Attribute:
                    break;
                }
            }
            return(thisNode);
        }

        public XmlNode ReadXmlNode(bool DEBUG_DUMP) {
            MoveToContent();
            // The new root takes its name from the current element, and reading stops at that
            // element's end tag at depth 0.
            XmlNode thisNode=XmlDoc.AddElement(new XmlDocument(), this.Name);
            ReadXmlNode(thisNode,this.Name, 0);
            return(thisNode);
        }

        public XmlNode ReadXmlNode() {
            return(ReadXmlNode(false) as XmlNode);
        }


        /// <summary>
        /// Stops at the first node at or above the starting depth. From &lt;a&gt; at depth 1 that
        /// is &lt;/a&gt;; from an empty &lt;a/&gt; it is the next node after it.
        /// </summary>
        public void SkipToEndElement() {
            int depth = Depth;
            string element=Name;
            do {
            } while(Read() && (Depth>depth && 
              (NodeType!=XmlNodeType.EndElement || Name!=element))); 
        }

        /// <summary>
        /// Read runs before the test, so the current node is skipped. Only the first end tag with
        /// this name at any depth stops the loop, or the end of input.
        /// </summary>
        public void SkipToEndElement(string EndElement) {
            do {
            } while(Read() && 
              (NodeType!=XmlNodeType.EndElement || Name!=EndElement)); 
        }

        /* NOTE: XmlReader does not grab the ELEMENT TEXT AND Automatically consume
          So    <FIELD>TEXT</FIELD> Does NOT make a Test that this.Read() return TEXT
          It returns <FIELD>, served... , </FIELD>, serves
          You MUST consume field text seperately and know if its next to the element
          is an element or not... */
        public string ReadElementText(XmlTextReader Response) {
            // Only the last text node before the matching end tag is kept. For example
            // <f>a<b/>c</f> returns "c", and CDATA is not collected. An empty element returns "".
            string endField=Response.Name;
            string text="";
            
            // Throws unless the reader stands on an element node, since it compares against the
            // reader's own name.
            ErrorIfWrongElement(Response, Response.Name);
            if(Response.IsEmptyElement)
                return(text);
            while(Response.Read() && 
              (Response.NodeType!=XmlNodeType.EndElement || Response.Name!=endField)) {
                if(Response.NodeType==XmlNodeType.Text) {
                    text=Response.Value;
                }
            }
            return(text);
        }


        /// <summary>
        /// The message includes the node type and name the reader actually stands on.
        /// </summary>
        public void ErrorIfWrongElement(System.Xml.XmlTextReader reader, 
          string elementName) { 
            if(reader.NodeType!=XmlNodeType.Element || 
              reader.Name!=elementName) { 
                    throw new ApplicationException("Invalid reader state(" +
                        reader.NodeType.ToString() + "):" +
                        reader.Name); 
            }
        }
    }
}

using System;
using System.IO;
using System.Text;

namespace TalriVia
{
  ///////////////////////////////////////////////////////////////////////////
  // This class is used to return counts and a list of strings as a 
  // result of operations that create bounded and delimited lists of 
  // strings.
  ///////////////////////////////////////////////////////////////////////////
  // this class is only used by other objects and has no dependences on 
  // anything, except for .net
  ///////////////////////////////////////////////////////////////////////////
  public class SMALL_PROPS : System.Collections.Specialized.ListDictionary
  {
    public bool error;

    public int get_int(string lookup) {
      object o = this[lookup];
      // A missing key gives 0; a value that is not a boxed int throws on the cast.
      return (o == null) ? 0 : (int)o;
    }
    public string get_str(string lookup) {
      return (string)this[lookup];
    }
  }

  ///////////////////////////////////////////////////////////////////////////
  // this class is only used by other objects and has no dependences on 
  // anything, except for .net
  ///////////////////////////////////////////////////////////////////////////
  public class STR_UTIL
  {
    public static bool IsEmpty(string num_str)
    {
      // A string of only whitespace counts as empty.
      return (num_str == null || num_str.Trim() == string.Empty);
    }

    public static string TrimCheck(string str, string default_if_str_empty)
    {
      if (str != null)
      {
        string compare_str = str.Trim();
        if (compare_str != string.Empty)
        {
          return compare_str;
        }
      }
      return default_if_str_empty;
    }

    public static string GetHexStr(int num)
    {
      // Always 8 upper-case hex digits with an "x" prefix, e.g. 255 gives "x000000FF"; a negative
      // int shows its two's complement.
      return ("x" + num.ToString("X8"));
    }

    public static string GetHexStr(uint num)
    {
      return ("x" + num.ToString("X8"));
    }

    public static int GetInt(string num_str)
    {
      int index = HexNumIndex(num_str);
      // Hex when an 'x' is in position 0 or 1, e.g. "x1F" or "0x1F" both give 31; anything else is
      // parsed as decimal.
      return (index != -1) ? 
        Convert.ToInt32(num_str.Substring(index), 16) :
        Convert.ToInt32(num_str);
    }

    public static int GetInt(string num_str, int default_num)
    {
      try {
        if (!IsEmpty(num_str)) {
          return GetInt(num_str);
        }
      } catch {
      }
      return default_num;
    }

    public static uint GetUInt(string num_str)
    {
      int index = HexNumIndex(num_str);
      if (index != -1) {
        return Convert.ToUInt32(num_str.Substring(index), 16);
      }
      else if (num_str[0] == '-') {
        return (uint)Convert.ToInt32(num_str);
      }
      return Convert.ToUInt32(num_str);
    }

    public static uint GetUInt(string num_str, uint default_num)
    {
      try {
        if (!IsEmpty(num_str)) {
          return GetUInt(num_str);
        }
      } catch {
      }
      return default_num;
    }

    public static int HexNumIndex(string num_str)
    {
      // Needs a digit after the x, so "x" alone is not treated as hex; a null string throws.
      if ((num_str.Length > 1) && (Char.ToUpper(num_str[0]) == 'X')) {
        return 1;
      }
      if ((num_str.Length > 2) && (Char.ToUpper(num_str[1]) == 'X')) {
        return 2;
      }
      return -1;
    }
  }


  ///////////////////////////////////////////////////////////////////////////
  // this class is only used by other objects and has no dependences on 
  // anything, except for .net
  ///////////////////////////////////////////////////////////////////////////
  public class FB_PATH
  {
    public static string get_code_base_dir_name(string code_base)
    {
      string dir_name = Path.GetDirectoryName(code_base);
      // The prefix is "file:" plus a separator, removed from the path that GetDirectoryName
      // derived from the URI form of the code base.
      if (dir_name.StartsWith("FILE:\\", StringComparison.OrdinalIgnoreCase)) {
        dir_name = dir_name.Substring(6);
      } else if (dir_name.StartsWith("FILE:/", StringComparison.OrdinalIgnoreCase)) {
        dir_name = dir_name.Substring(5);
      }
      return dir_name;
    }

    public static string get_assembly_dir_name(System.Reflection.Assembly assembly)
    {
      return get_code_base_dir_name(assembly.CodeBase);
    }

    public static string fb_utils_dir_name {
      // Points at the folder of the assembly holding this code, not the calling program.
      get {return get_assembly_dir_name(System.Reflection.Assembly.GetExecutingAssembly());} 
    }
  }


    /// <summary>
    /// To Support Mono which doesn't have some OS specific features
    /// </summary>
    public class FB_PORTABLE
    {
        /// <summary>
        /// if we are actually running under mono this static field will be non-null for MONO
        /// This is real obscure
        /// </summary>
        public static readonly string Mono_Runtime;

        static FB_PORTABLE()
        {
            // Mono.Runtime.GetDisplayName () is an obscure way to get the FriendlyName but it is about the only way
            // this will return null if not running under mono

            Type mono_type = Type.GetType("Mono.Runtime");
            if (mono_type != null)
            {
                System.Reflection.MethodInfo method_info = mono_type.GetMethod(
                    "GetDisplayName", 
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                
                // This will be non null because the GetDispalyName is internal
                if (method_info != null)
                {
                    // this will be the string mono version and OS (actually reading the registry to get the product ID
                    // on a windows mono may not be the Actual Windows Version -- it may spoof it by design
                    // Actual example on a Windows 8 system "Mono 2.6.7 (tarball)"
                    Mono_Runtime = (string)method_info.Invoke(null, null);
                }

            }
        }
            

        /// <summary>
        /// Mono won't write the correct line termination for Linux
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string fix_lines_for_OS(string text)
        {
            // on Windows FB
            // E2G saves a "LF (Linux style)" file on windows and didn't bother to save "CRLF (Windows standard)" files
            // BTS does exactly this.
            // At least BTS looks for CRLF when the passwd file is missing so this code is for Windows
            if (Environment.NewLine == "\r\n")
            {
                // OS = Windows

                // convert lines if they are not converted yet
                // if the file is LF (Linux) style convert it to windows
                int index = text.IndexOf('\n');
                // Converts when the first or last newline lacks a preceding CR; a file already in
                // CRLF form at both ends is left unchanged, so mixed text in the middle is not
                // normalized.
                if ((index >= 0) &&
                    ((index == 0) || (text[index - 1] != '\r') ||
                    (text[text.LastIndexOf('\n') - 1] != '\r')))
                {
                    // Every LF gets a CR, so any line that already had CRLF ends up with CRCRLF.
                    text = text.Replace("\n", "\r\n");
                }
            }

            return text;
        }
    }

    public class StringWriterWithEncoding : StringWriter
    {
        private Encoding _encoding;

        public StringWriterWithEncoding()
            : base()
        { }

        public StringWriterWithEncoding(IFormatProvider formatProvider)
            : base(formatProvider) 
        { }

        public StringWriterWithEncoding(System.Text.StringBuilder sb)
            : base(sb) 
        { }

        public StringWriterWithEncoding(System.Text.StringBuilder sb, IFormatProvider formatProvider)
            : base(sb, formatProvider) 
        { }

        // These new constructors allows us to specify a value;
        public StringWriterWithEncoding(System.Text.Encoding encoding)
            : base()
        {
            _encoding = encoding;
        }

        public StringWriterWithEncoding(IFormatProvider formatProvider, System.Text.Encoding encoding)
            : base(formatProvider)
        {
            _encoding = encoding;
        }

        public StringWriterWithEncoding(System.Text.StringBuilder sb, System.Text.Encoding encoding)
            : base(sb)
        {
            _encoding = encoding;
        }

        public StringWriterWithEncoding(System.Text.StringBuilder sb, IFormatProvider formatProvider, System.Text.Encoding encoding)
            : base(sb, formatProvider)
        {
            _encoding = encoding;
        }

        // Override the existing Encoding property and return respective encoding.
        // Default to the base Encoding value if nothing is set.
        public override Encoding Encoding
        {
            get
            {
                if (_encoding != null)
                    return _encoding;

                return base.Encoding;
            }
        }
    }

  ///////////////////////////////////////////////////////////////////////////
  // this class is only used by other objects and has no dependences on 
  // anything, except for .net
  ///////////////////////////////////////////////////////////////////////////
  public class REGISTRY_NAMED_DATA
  {
    public string name;  // NOT NULL
    public uint data;

    public REGISTRY_NAMED_DATA(string name, uint data)
    {
      this.name = name;
      this.data = data;
    }
  }
}

/*
 * Converts registry keys to XML, applies such XML back to the registry, and turns it into the text
 * of a .reg file. Export walks a key depth-first: each key becomes an element named after its last
 * path segment, holding a RegBase element with the full key path, then one element per value, then
 * its subkeys' elements. Import takes the first RegBase path it finds to open a starting key, then
 * walks the child elements, treating those with element children as subkeys and the rest as
 * values. Each one is handled according to the shared mode field (Modify, Add, Delete or
 * DeleteAll), which Mode attributes change during the walk and which is restored around siblings
 * and around each top-level import. The .reg writer walks the same shape, turning each RegBase
 * into a [key] header and each value into a name=data line.
 */
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Text;
using System;

namespace TalriVia
{
    public class FBRegXml
    {
        /// <summary>
        /// Element name that carries a key's full registry path, both when exporting and when
        /// locating the starting key on import.
        /// </summary>
        private const string RegBase = "RegBase";

        /// <summary>
        /// How an import treats the keys and values it meets; chosen from a Mode attribute by
        /// SetMode.
        /// </summary>
        public enum Mode
        {
            Delete = 0,
            DeleteAll,
            Add,
            Modify
        }

        /// <summary>
        /// Current import mode, read by WriteKeyToRegistry, WriteSettingToRegistry and the deletion
        /// steps, and changed while walking the XML; starts as Modify.
        /// </summary>
        public Mode mode = Mode.Modify;

        /// <summary>
        /// Matching is exact and case-sensitive; any other text, including "Modify" or "delete",
        /// selects Modify.
        /// </summary>
        private void SetMode(string strMode)
        {
            switch (strMode)
            {
                case "Delete":
                    mode = Mode.Delete;
                    break;
                case "DeleteAll":
                    mode = Mode.DeleteAll;
                    break;
                case "Add":
                    mode = Mode.Add;
                    break;
                default:
                    mode = Mode.Modify;
                    break;
            }
        }

        /// <summary>
        /// Writes xml config to registry.  RootNode is a Registry_Base node, found somewhere in Node.
        /// </summary>
        /// <param name="nList"></param>

        public void WriteXmlNodeToRegistry(XmlNodeList nList)
        {
            // Each node is imported on its own, with its own root key and with mode restored
            // afterwards.
            foreach (XmlNode node in nList)
            {
                WriteXmlNodeToRegistry(node);
            }
        }

        /// <summary>
        /// Accepts two shapes: the node is a key section with RegBase as a direct child, or its
        /// first child is such a section.
        /// </summary>
        private bool ContainsRegBase(XmlNode rootNode)
        {
            return rootNode.SelectSingleNode(RegBase) != null || rootNode.FirstChild.SelectSingleNode(RegBase) != null;
        }

        private void Validate(XmlNode Node)
        {
            if (Node == null)
            {
                throw new ArgumentNullException("XmlNode", "XML node is null");
            }

            // Throws before any registry key is opened, so a node without RegBase changes nothing
            // in the registry.
            if (!ContainsRegBase(Node))
            {
                throw new Exception(
                    "FBRegXml(): The RegBase node was not found beneath " + Node.FirstChild.Name);
            }
        }
        /// <summary>
        /// Begins the recursion on *Node* and adds all the rules found.
        /// </summary>
        /// <param name="rNode"></param>

        public void WriteXmlNodeToRegistry(XmlNode rNode)
        {
            Validate(rNode);

            // Saved so Mode attributes met during this import do not outlast it, including a
            // RegBase Mode at the top level, which WriteXmlToRegistry itself never undoes.
            Mode import_mode = mode;
            // For a wrapper node this opens the parent of the first section's key, so the section
            // element itself names the subkey to write; for a section node it opens that key
            // directly.
            FBRegistryKey rkey = GetRootRegKey(rNode);

            // Exceptions from values directly under this node are not caught on the way here,
            // while failures inside nested keys are absorbed in WriteKeyToRegistry.
            WriteXmlToRegistry(rkey, rNode);

            // The root key is closed only after the whole walk, since every nested key is opened
            // beneath it.
            rkey.Close();
            mode = import_mode;
        }

        /// <summary>
        /// Any exception from the delete is swallowed, so a failed delete does not stop the walk.
        /// </summary>
        private void DeleteSubKeyTree(FBRegistryKey rKey, string Name)
        {
            try
            {
                rKey.DeleteSubKeyTree(Name);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same swallowing wrapper as DeleteSubKeyTree, but for a plain RegistryKey and a single
        /// key.
        /// </summary>
        private void DeleteSubKey(RegistryKey rKey, string Name)
        {
            try
            {
                rKey.DeleteSubKey(Name);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Wraps the caller's key and switches the writer to indented output before exporting; the
        /// writer is left open for the caller.
        /// </summary>
        public void CopyRegistryToXml(ref RegistryKey _rkey, ref XmlTextWriter writer)
        {
            FBRegistryKey rkey = new FBRegistryKey(_rkey);
            writer.Formatting = Formatting.Indented;
            CopyRegistryToXml(ref rkey, ref writer);
        }

        /// <summary>
        /// Same export as CopyRegistryToXml, but keeps whatever formatting the writer already has.
        /// </summary>
        public void CopyRegistryToXmlNoFormat(RegistryKey _rkey, XmlTextWriter writer)
        {
            FBRegistryKey rkey = new FBRegistryKey(_rkey);
            CopyRegistryToXml(ref rkey, ref writer);
        }

        /// <summary>
        /// Writes one key as an element and recurses into every subkey that opens, so the XML
        /// nesting mirrors the key tree; the element opened by StartNewSection is closed by the
        /// final WriteEndElement.
        /// </summary>
        private void CopyRegistryToXml(ref FBRegistryKey rkey, ref XmlTextWriter writer)
        {
            string[] SubKeys = rkey.GetSubKeyNames();

            StartNewSection(ref rkey, ref writer);

            // Write Keyname to RegBase section
            writer.WriteStartElement(RegBase);
            // The full path, such as HKEY_CURRENT_USER\Software\Vendor, is what import later
            // splits into hive and subkey. It is written before the values so that, in the .reg
            // output, the [key] header comes before the value lines.
            writer.WriteString(rkey.Name);
            writer.WriteEndElement();

            WriteValuesToXml(ref rkey, ref writer);

            foreach (string KeyName in SubKeys)
            {
                FBRegistryKey subKey = (FBRegistryKey) rkey.OpenSubKey(KeyName);
                // A subkey that does not open is left out of the export.
                if (subKey != null)
                {
                    CopyRegistryToXml(ref subKey, ref writer);
                    subKey.Close();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Child elements that contain element children are subkeys; the rest are values or
        /// RegBase. A "Mode" attribute holds for its element and what lies beneath it; the Mode of
        /// a RegBase holds for the rest of its key.
        /// </summary>
        private void WriteXmlToRegistry(FBRegistryKey rkey, XmlNode xNode)
        {
            // Only element children are selected, so the comments that WriteValuesToXml places
            // after multi-string values are ignored.
            foreach (XmlNode tNode in (xNode.SelectNodes("*")))
            {
                // Captured before this element's own Mode attribute is applied, and put back after
                // the element unless it is RegBase.
                Mode sibling_mode = mode;
                if (IsNestedElement(tNode))
                {
                    string KeyName = tNode.Name;
                    // The Name attribute restores a key name that was not a valid XML element name
                    // on export, for example element MyApp with Name="My App".
                    if (tNode.Attributes.Count > 0)
                    {
                        XmlNode AName;
                        AName = tNode.Attributes.GetNamedItem("Name");
                        if (AName != null)
                        {
                            KeyName = AName.Value;
                        }

                        AName = tNode.Attributes.GetNamedItem("Mode");
                        if (AName != null)
                        {
                            SetMode(AName.Value);
                        }
                    }

                    // The subkey's children are processed with the mode now in force, before the
                    // deletion below, so in Delete mode nested values and keys are removed first
                    // and the emptiness test sees what is left.
                    WriteKeyToRegistry(rkey, tNode, KeyName);

                    switch (mode)
                    {
                        case Mode.Delete:
                            DeleteSubKeyIfEmpty(rkey, KeyName);
                            break;
                        // DeleteAll removes the whole subtree once the recursion has finished.
                        case Mode.DeleteAll:
                            DeleteSubKeyTree(rkey, KeyName);
                            break;
                    }
                }
                else
                {
                    // Leaf elements, RegBase included, are handled here.
                    ModifyRegistry(rkey, tNode);
                }
                if (tNode.Name != RegBase)
                {
                    mode = sibling_mode;
                }
            }
        }

        /// <summary>
        /// Names the element after the text following the last backslash of the key path; with no
        /// backslash LastIndexOfAny gives -1 and the whole name is used. Example:
        /// HKEY_CURRENT_USER\Software\My App gives "My App", which fails ValidXmlName, so the
        /// element is MyApp with Name="My App".
        /// </summary>
        private void StartNewSection(ref FBRegistryKey rkey, ref XmlTextWriter writer)
        {
            if (ValidXmlName(rkey.Name.Substring(rkey.Name.LastIndexOfAny(@"\".ToCharArray()) + 1)))
            {
                writer.WriteStartElement(rkey.Name.Substring(rkey.Name.LastIndexOfAny(@"\".ToCharArray()) + 1));
            }
            else
            {
                writer.WriteStartElement(
                    CreateValidXmlName(rkey.Name.Substring(rkey.Name.LastIndexOfAny(@"\".ToCharArray()) + 1)));
                writer.WriteAttributeString("Name", rkey.Name.Substring(rkey.Name.LastIndexOfAny(@"\".ToCharArray()) + 1));
            }
        }

        /// <summary>
        /// For a value element, gathers name, type and text and passes them to
        /// WriteSettingToRegistry; for RegBase, applies its Mode and the matching deletion with an
        /// empty subkey name.
        /// </summary>
        private void ModifyRegistry(FBRegistryKey rKey, XmlNode tNode)
        {
            string RootNode = tNode.Name;

            if (RootNode != RegBase)
            {
                string Type = "";
                string Value;

                XmlNode AName;

                if (tNode.Attributes.Count > 0)
                {
                    AName = tNode.Attributes.GetNamedItem("Name");
                    if (AName != null)
                    {
                        RootNode = AName.Value;
                    }

                    AName = tNode.Attributes.GetNamedItem("Type");
                    if (AName != null)
                    {
                        Type = AName.Value;
                    }

                    AName = tNode.Attributes.GetNamedItem("Mode");
                    if (AName != null)
                    {
                        // This Mode lasts only until WriteXmlToRegistry restores the sibling mode
                        // after this element.
                        SetMode(AName.Value);
                    }
                }
                try
                {
                    // The last child's Value is the text for a text node; for an element child it
                    // is null, which ModifyWriteToRegistry turns into an empty string.
                    if (tNode.LastChild != null)
                    {
                        Value = tNode.LastChild.Value;
                    }
                    else
                    {
                        Value = "";
                    }
                }
                catch
                {
                    Value = "";
                }

                // A value element without a Type attribute leaves Type empty and so reaches the
                // default branch of ModifyWriteToRegistry; exported non-empty strings carry no
                // Type.
                WriteSettingToRegistry(rKey, ref RootNode, ref Type, Value);
            }
            else
            {
                XmlNode AName;
                AName = tNode.Attributes.GetNamedItem("Mode");
                if (AName != null)
                {
                    SetMode(AName.Value);
                }

                // Runs when the RegBase element is met, which in exported sections is before any
                // value of the key.
                switch (mode)
                {
                    case Mode.Delete:
                    {
                        DeleteSubKeyIfEmpty(rKey, "");
                        break;
                    }
                    case Mode.DeleteAll:
                    {
                        DeleteSubKeyTree(rKey, "");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Decides per mode whether to descend into the named subkey. Add creates and fills only
        /// keys that do not exist yet, leaving existing ones and everything below them untouched;
        /// Delete descends only into keys that exist; DeleteAll descends only when the key is
        /// absent, creating it first; Modify always opens or creates the key and descends.
        /// </summary>
        private void WriteKeyToRegistry(FBRegistryKey rKey, XmlNode tNode, string Name)
        {
            // Any exception in this key's subtree, such as a non-numeric Int32 value, is swallowed
            // here. That stops the remaining elements of the subtree, but the caller carries on
            // with the next sibling.
            try
            {
                FBRegistryKey nKey;
                switch (mode)
                {
                    case Mode.Add:
                    {
                        try
                        {
                            FBRegistryKey targetKey = (FBRegistryKey) rKey.OpenSubKey(Name, true);
                            if (targetKey == null)
                            {
                                nKey = OpenCreateRegKey(rKey, Name);
                                WriteXmlToRegistry(nKey, tNode);
                                nKey.Close();
                            }
                        }
                        catch
                        {
                        }
                        break;
                    }
                    case Mode.Delete:
                    {
                        try
                        {
                            FBRegistryKey targetKey = (FBRegistryKey) rKey.OpenSubKey(Name, true);
                            if (targetKey != null)
                            {
                                nKey = OpenCreateRegKey(rKey, Name);
                                WriteXmlToRegistry(nKey, tNode);
                                nKey.Close();
                            }
                        }
                        catch
                        {
                        }
                        break;
                    }
                    case Mode.DeleteAll:
                    {
                        try
                        {
                            FBRegistryKey targetKey = (FBRegistryKey) rKey.OpenSubKey(Name, true);
                            if (targetKey == null)
                            {
                                nKey = OpenCreateRegKey(rKey, Name);

                                WriteXmlToRegistry(nKey, tNode);
                                nKey.Close();
                            }
                        }
                        catch
                        {
                        }
                        break;
                    }
                    case Mode.Modify:
                    {
                        nKey = OpenCreateRegKey(rKey, Name);
                        WriteXmlToRegistry(nKey, tNode);
                        nKey.Close();
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// In Add mode the value is written only when no value of that name exists yet.
        /// Delete and DeleteAll remove the named value, except the default value "@".
        /// </summary>
        private void WriteSettingToRegistry(FBRegistryKey rkey, ref string Name, ref string Type, string Value)
        {
            FBRegistryKey kValue;

            switch (mode)
            {
                case Mode.Add:
                {
                    // "@" is mapped to the empty default-value name before the lookup, matching
                    // the name ModifyWriteToRegistry writes.
                    if (Array.IndexOf(rkey.GetValueNames(), Name == "@" ? string.Empty : Name) < 0)
                    {
                        ModifyWriteToRegistry(rkey, ref Name, ref Type, Value);
                    }
                    break;
                }
                case Mode.Delete:
                case Mode.DeleteAll:
                {
                    if (Name != "@")
                    {
                        rkey.DeleteValue(Name);
                    }
                    break;
                }
                case Mode.Modify:
                {
                    kValue = (FBRegistryKey) rkey.OpenSubKey(Name);
                    ModifyWriteToRegistry(rkey, ref Name, ref Type, Value);
                    break;
                }
            }
        }


        /// <summary>
        /// Splits a full key path at its first backslash into hive name and remainder, returning
        /// both through the ref parameters; an unknown hive name maps to HKEY_LOCAL_MACHINE.
        /// Example: HKEY_USERS\S\T gives HKEY_USERS and S\T. The path needs at least one backslash
        /// for RootKey[1] to exist.
        /// </summary>
        private FBRegistryKey.REG_KEY GetRootKey(string KeyName, ref string RootNodeName, ref string SubKey)
        {
            string[] RootKey = KeyName.Split(@"\".ToCharArray(), 2);
            RootNodeName = RootKey[0];
            SubKey = RootKey[1];
            switch (RootNodeName)
            {
                case "HKEY_LOCAL_MACHINE":
                {
                    return FBRegistryKey.REG_KEY.HKEY_LOCAL_MACHINE;
                }
                case "HKEY_USERS":
                {
                    return FBRegistryKey.REG_KEY.HKEY_USERS;
                }
                case "HKEY_CURRENT_USER":
                {
                    return FBRegistryKey.REG_KEY.HKEY_CURRENT_USER;
                }
                case "HKEY_CLASSES_ROOT":
                {
                    return FBRegistryKey.REG_KEY.HKEY_CLASSES_ROOT;
                }
                case "HKEY_CURRENT_CONFIG":
                {
                    return FBRegistryKey.REG_KEY.HKEY_CURRENT_CONFIG;
                }
                default:
                {
                    return FBRegistryKey.REG_KEY.HKEY_LOCAL_MACHINE;
                }
            }
        }


        /// <summary>
        /// Copies the list into an array of the same length in enumeration order; each element is
        /// cast to string.
        /// </summary>
        private string[] ArrayListToStringArray(ArrayList StringList)
        {
            int i = 0;
            IEnumerator iterator = StringList.GetEnumerator();
            string[] Strings = new string[StringList.Count];
            while (iterator.MoveNext())
            {
                Strings[i++] = (string) iterator.Current;
            }
            return Strings;
        }

        /// <summary>
        /// Drops the two trailing zero bytes written on export, decodes the rest as UTF-8 and
        /// splits it at each NUL character, so consecutive NULs add empty strings to the list.
        /// </summary>
        private ArrayList FromBase64ToArrayList(ref string Value)
        {
            byte[] Buffer = Convert.FromBase64String(Value);
            int Length = Buffer.Length;
            if (Length >= 2 && Buffer[Length - 1] == 0 && Buffer[Length - 2] == 0)
            {
                Length -= 2;
            }
            string Text = new UTF8Encoding().GetString(Buffer, 0, Length);
            ArrayList Strings = new ArrayList();
            string str = string.Empty;
            // Example: exported strings "a" and "b" decode to bytes 61 00 62 00 00 00; the last
            // two zeros are dropped, the text is "a\0b\0" and the list is ["a","b"]. A lone empty
            // string exports as 00 00 00 and comes back as [""].
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == '\0')
                {
                    Strings.Add(str);
                    str = string.Empty;
                }
                else
                {
                    str += Text[i];
                }
            }

            // Text after the last NUL is present only if the data lacked a final terminator; it
            // still becomes an entry, while an empty tail is dropped.
            if (str != string.Empty)
            {
                Strings.Add(str);
            }

            return Strings;
        }

        /// <summary>
        /// Writes one value in the form named by Type; used by Modify and, for names not yet
        /// present, by Add.
        /// </summary>
        private void ModifyWriteToRegistry(FBRegistryKey rkey, ref string Name, ref string Type, string Value)
        {
            // "@" is the XML spelling of the unnamed default value.
            if (Name == "@")
            {
                Name = string.Empty;
            }
            if (Value == null)
            {
                Value = string.Empty;
            }

            switch (Type)
            {
                case "System.Int32":
                {
                    // int.Parse throws on non-numeric text; nothing here catches it, so it reaches
                    // the nearest catch above, which is in WriteKeyToRegistry for values under
                    // nested keys.
                    rkey.SetValue(Name, int.Parse(Value));
                    break;
                }
                case "System.Byte[]":
                {
                    rkey.SetValue(Name, Convert.FromBase64String(Value));
                    break;
                }
                case "System.String[]":
                {
                    // Multi-string data is base64 of NUL-terminated UTF-8 strings followed by two
                    // zero bytes, as WriteStringArrayToXml produces.
                    rkey.SetValue(Name, ArrayListToStringArray(FromBase64ToArrayList(ref Value)));
                    break;
                }
                case "System.String":
                {
                    // An element with no text arrives here as an empty string, after the null
                    // check above, and is stored through WriteEmtpyString.
                    if (Value != string.Empty)
                    {
                        rkey.SetValue(Name, Value);
                    }
                    else
                    {
                        rkey.WriteEmtpyString(Name);
                    }
                    break;
                }
                default:
                {
                    // Reached for the extended type names written on export, such as
                    // "TalriVia.FBRegistryKey+Expand", and for an empty Type; FBRegistryKey
                    // decides how to store them.
                    rkey.SetValue(Name, Value, Type);
                    break;
                }
            }
        }

        /// <summary>
        /// Each string is encoded as UTF-8 with a NUL terminator, and the two extra zero bytes come
        /// after the last one; successive WriteBase64 calls extend the same element text. Example:
        /// ["a","b"] gives bytes 61 00 62 00 00 00.
        /// </summary>
        private void WriteStringArrayToXml(ref XmlTextWriter writer, string[] Val)
        {
            byte[] Buffer;
            byte[] TrailingBuffer = {0, 0};
            UTF8Encoding enc = new UTF8Encoding();
            for (int i = 0; i < Val.Length; i++)
            {
                Buffer = enc.GetBytes(Val[i] + "\0");
                writer.WriteBase64(Buffer, 0, Buffer.Length);
            }
            writer.WriteBase64(TrailingBuffer, 0, 2);
        }

        /// <summary>
        /// Builds the readable text that goes in an XML comment after a multi-string element, each
        /// string quoted and separated by commas; ["a","b"] ends in "a","b".
        /// </summary>
        private string GetStringArrayDescription(object Value)
        {
            string[] Buffer = (string[]) Value;
            string commentary = "The multiple string data encoded above follows: ";
            for (int i = 0; i < Buffer.Length; i++)
            {
                if (i != 0)
                {
                    commentary += ",";
                }
                commentary = commentary + "\"" + Buffer[i] + "\"";
            }
            return commentary;
        }

        private bool ValidXmlName(string name)
        {
            try
            {
                // VerifyName throws for an empty or otherwise invalid name, and the catch turns
                // that into false.
                XmlConvert.VerifyName(name);
                //check the ":"  -- xml spec allows this 
                //-- http://www.w3.org/TR/REC-xml-names/#ns-qualnames
                return name.IndexOf(":") < 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one element per value of the key, in the order GetValueNames returns them. Only
        /// non-string types and empty strings get a Type attribute.
        /// </summary>
        private void WriteValuesToXml(ref FBRegistryKey rkey, ref XmlTextWriter writer)
        {
            string[] ValueNames = rkey.GetValueNames();
            string comment;

            foreach (string valueName in ValueNames)
            {
                comment = null;

                if (ValidXmlName(valueName))
                {
                    writer.WriteStartElement(valueName);
                }
                else
                {
                    writer.WriteStartElement(CreateValidXmlName(valueName));
                    // The default value has an empty name, fails ValidXmlName and becomes element
                    // NullName with Name="@".
                    writer.WriteAttributeString("Name", valueName == "" ? "@" : valueName);
                }
                object Value = rkey.GetValue(valueName);
                if (Value != null)
                {
                    // The switch uses the runtime type name, such as "System.Int32"; nested types
                    // appear with a plus sign, as in the names GetExtendedRegType recognises.
                    Type itemType = Value.GetType();
                    switch (itemType.ToString())
                    {
                        case "System.Int32":
                        {
                            writer.WriteAttributeString("Type", itemType.ToString());
                            writer.WriteString(rkey.GetValue(valueName).ToString());
                            break;
                        }
                        case "System.String":
                        {
                            // Tagging empty strings tells them apart from a null value, since both
                            // otherwise produce an empty element with no attribute.
                            if (Value.ToString() == "")
                            {
                                writer.WriteAttributeString("Type", itemType.ToString());
                            }
                            writer.WriteString(Value.ToString());
                            break;
                        }
                        case "System.String[]":
                        {
                            writer.WriteAttributeString("Type", "System.String[]");
                            WriteStringArrayToXml(ref writer, (string[]) Value);
                            comment = GetStringArrayDescription(Value);
                            break;
                        }
                        case "System.Byte[]":
                        {
                            writer.WriteAttributeString("Type", itemType.ToString());
                            writer.WriteBase64((byte[]) Value, 0, ((byte[]) Value).Length);
                            break;
                        }
                        default:
                        {
                            // The value is cast to FBRegistryKey.UnsupportedRegType and written as
                            // the base64 text it supplies; the Type attribute keeps the runtime
                            // type name for import and for GetExtendedRegType.
                            writer.WriteAttributeString("Type", itemType.ToString());
                            writer.WriteString(((FBRegistryKey.UnsupportedRegType) Value).GetValueAsBase64String());
                            break;
                        }
                    }
                }
                writer.WriteEndElement();
                // WriteComment rejects text that contains "--" or ends in "-", which string data
                // can produce; the catch then drops only the comment.
                try
                {
                    if (comment != null)
                    {
                        writer.WriteComment(comment);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Drops characters that are not letters, digits, '-', '.' or '_', and puts '_' in front
        /// when the first character is not a letter; empty input returns NullName. Example: "1 x"
        /// becomes "_1 x" and then "_1x".
        /// </summary>
        public string CreateValidXmlName(string ElementName)
        {
            string operators = "-._";
            string validname = "";

            if (ElementName == "")
            {
                return "NullName";
            }

            if (!(Char.IsLetter(ElementName[0])))
            {
                ElementName = '_' + ElementName;
            }

            for (int i = 0; i < ElementName.Length; i++)
            {
                if (Char.IsLetterOrDigit(ElementName[i]) || operators.IndexOf(ElementName[i]) != -1)
                {
                    validname = validname + ElementName[i];
                }
            }
            return validname;
        }

        /// <summary>
        /// A node counts as nested, and so as a registry key, when any direct child is an element;
        /// text-only and empty elements are values. Exported keys always contain RegBase, so even
        /// an empty key is recognised as nested.
        /// </summary>
        private bool IsNestedElement(XmlNode Config)
        {
            try
            {
                if (Config.HasChildNodes)
                {
                    for (int i = 0; i < Config.ChildNodes.Count; i++)
                    {
                        if (Config.ChildNodes[i].NodeType == XmlNodeType.Element)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// Opens the subkey for writing and creates it when absent; if creation throws, the null
        /// from the failed open is returned.
        /// </summary>
        private FBRegistryKey OpenCreateRegKey(FBRegistryKey cKey, string Name)
        {
            FBRegistryKey nKey;
            nKey = (FBRegistryKey) cKey.OpenSubKey(Name, true);
            try
            {
                if (nKey == null)
                {
                    nKey = (FBRegistryKey) cKey.CreateSubKey(Name);
                }
            }
            catch
            {
            }
            return nKey;
        }

        /// <summary>
        /// At each level, the first RegBase child returns its text, unless an element with element
        /// children comes before it, in which case the search descends into that element and
        /// returns whatever it finds there. AtRoot records whether any descent happened. An empty
        /// string means neither was found.
        /// </summary>
        private string GetRoot(XmlNode xNode, ref bool AtRoot)
        {
            foreach (XmlNode tNode in xNode.SelectNodes("*"))
            {
                if (IsNestedElement(tNode))
                {
                    AtRoot = true;
                    return GetRoot(tNode, ref AtRoot);
                }
                else
                {
                    if (tNode.Name == RegBase)
                    {
                        return tNode.InnerText;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Turns the RegBase path found by GetRoot into an open writable key, creating it if
        /// needed; unknown hive names fall back to HKEY_LOCAL_MACHINE, and when no path is found
        /// the result is null.
        /// </summary>
        private FBRegistryKey GetRootRegKey(XmlNode cNode)
        {
            RegistryKey rkey = null;

            if (cNode != null)
            {
                bool AtRoot = false;
                string Root = GetRoot(cNode, ref AtRoot);
                if (Root != "")
                {
                    // Once nesting was descended, the root key has its own element, so the parent
                    // of the RegBase path is opened. Example: "HKEY_CURRENT_USER\A\B" opens
                    // subkey "A".
                    string[] RootKey = Root.Split(@"\".ToCharArray(), 2);
                    string RootNodeName = RootKey[0];
                    // Math.Max turns a missing backslash (-1) into 0, so HKEY_CURRENT_USER\A with
                    // AtRoot gives an empty subkey name.
                    string SubKey = AtRoot ? RootKey[1].Substring(0, Math.Max(RootKey[1].LastIndexOf('\\'), 0)) : RootKey[1];

                    switch (RootNodeName)
                    {
                        case "HKEY_LOCAL_MACHINE":
                        {
                            rkey = Registry.LocalMachine.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.LocalMachine.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_USERS":
                        {
                            rkey = Registry.Users.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.Users.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_CURRENT_USER":
                        {
                            rkey = Registry.CurrentUser.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.CurrentUser.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_CLASSES_ROOT":
                        {
                            rkey = Registry.ClassesRoot.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.ClassesRoot.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_CURRENT_CONFIG":
                        {
                            rkey = Registry.CurrentConfig.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.CurrentConfig.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        default:
                        {
                            rkey = Registry.LocalMachine.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.LocalMachine.CreateSubKey(SubKey);
                            }
                            break;
                        }
                    }
                }
            }

            // The plain RegistryKey is wrapped so the rest of the import works through
            // FBRegistryKey.
            if(rkey == null)
                { return null; }
            else
                { return new FBRegistryKey(rkey); }
        }

        /// <summary>
        /// Splitting into at most three parts when AtRoot keeps only the second path segment:
        /// HKEY_CURRENT_USER\A\B\C gives A with AtRoot and A\B\C without; the key is returned
        /// unwrapped.
        /// </summary>
        private RegistryKey OldGetRootRegKey(XmlNode cNode)
        {
            RegistryKey rkey = null;

            if (cNode != null)
            {
                bool AtRoot = false;
                string Root = GetRoot(cNode, ref AtRoot);
                if (Root != "")
                {
                    string[] RootKey = Root.Split(@"\".ToCharArray(), AtRoot ? 3 : 2);
                    string RootNodeName = RootKey[0];
                    string SubKey = RootKey[1];

                    switch (RootNodeName)
                    {
                        case "HKEY_LOCAL_MACHINE":
                        {
                            rkey = Registry.LocalMachine.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.LocalMachine.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_USERS":
                        {
                            rkey = Registry.Users.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.Users.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_CURRENT_USER":
                        {
                            rkey = Registry.CurrentUser.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.CurrentUser.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_CLASSES_ROOT":
                        {
                            rkey = Registry.ClassesRoot.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.ClassesRoot.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        case "HKEY_CURRENT_CONFIG":
                        {
                            rkey = Registry.CurrentConfig.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.CurrentConfig.CreateSubKey(SubKey);
                            }
                            break;
                        }
                        default:
                        {
                            rkey = Registry.LocalMachine.OpenSubKey(SubKey, true);
                            if (rkey == null)
                            {
                                rkey = Registry.LocalMachine.CreateSubKey(SubKey);
                            }
                            break;
                        }
                    }
                }
            }
            return rkey;
        }

        /// <summary>
        /// True when any value name is non-empty, that is, when the key holds something other than
        /// the default value.
        /// </summary>
        private bool ValidValueName(FBRegistryKey rkey)
        {
            string[] ValueNames = rkey.GetValueNames();
            bool IsValid = false;

            for (int i = 0; i < ValueNames.Length; i++)
            {
                if (ValueNames[i] != "")
                {
                    IsValid = true;
                }
            }
            return IsValid;
        }

        /// <summary>
        /// Deletes the named subkey only if it has no subkeys and no values other than the default
        /// one. Example: one unnamed value and no subkeys gives a count of 1, ValidValueName
        /// returns false and the key is deleted; a key holding one named value is kept.
        /// </summary>
        private void DeleteSubKeyIfEmpty(FBRegistryKey rkey, string Name)
        {
            bool IsEmpty = false;

            FBRegistryKey targetKey = (FBRegistryKey) rkey.OpenSubKey(Name);
            if (targetKey != null)
            {
                int SubKeyCount = targetKey.ValueCount + targetKey.SubKeyCount();
                if (SubKeyCount == 0)
                {
                    IsEmpty = true;
                }
                else
                {
                    if (SubKeyCount == 1)
                    {
                        if (targetKey.ValueCount == 1)
                        {
                            if (!ValidValueName(targetKey))
                            {
                                IsEmpty = true;
                            }
                        }
                    }
                }
                // get rid of reference
                targetKey.Close();

                // ok to delete
                if (IsEmpty)
                {
                    rkey.DeleteSubKey(Name);
                }
            }
        }

        /// <summary>
        /// Pass the RegBase.  Creates a .reg format
        /// of all the settings and values for the rNode.  The rNode is mostly
        /// for eventual use for multiple installs where there is more than one RegBase on a single install.
        /// </summary>

        public bool WriteToRegFile(XmlNode rNode, string dest_filename)
        {
            bool retval = true;

            // The file is created or overwritten before the try, so a failure to open it throws to
            // the caller instead of returning false.
            StreamWriter writer = new StreamWriter(dest_filename);

            // Required first line of the .reg format; each key section that follows starts with a
            // blank line written by WriteXmlToRegistryFile.
            writer.WriteLine("Windows Registry Editor Version 5.00");

            try
            {
                // Each child element of rNode is treated as a section whose own leaf children
                // become lines, so leaf elements placed directly under rNode are not written.
                foreach (XmlNode tNode in rNode.SelectNodes("*"))
                {
                    WriteToRegFileFormat(tNode, writer);
                }
            }
            catch
            {
                // Reached only for exceptions that escape the per-element catches in
                // WriteToRegFileFormat.
                retval = false;
            }
            finally
            {
                writer.WriteLine("");
                writer.Close();
            }

            return retval;
        }

        /// <summary>
        /// Recurses into nested elements and hands leaf elements to WriteXmlToRegistryFile in
        /// document order, so a RegBase must come before the values it governs for their lines to
        /// fall under the right [key] header.
        /// </summary>
        private void WriteToRegFileFormat(XmlNode rNode, StreamWriter writer)
        {
            foreach (XmlNode tNode in rNode.SelectNodes("*"))
            {
                if (IsNestedElement(tNode))
                {
                    try
                    {
                        WriteToRegFileFormat(tNode, writer);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        WriteXmlToRegistryFile(tNode, ref writer);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
        }

        private void WriteXmlToRegistryFile(XmlNode tNode, ref StreamWriter writer)
        {
            string Name = tNode.Name;
            if (tNode.Name == RegBase)
            {
                // We're setting the registry key
                writer.WriteLine(writer.NewLine + "[" + tNode.FirstChild.Value + "]");
            }
            else
            {
                // Set the value of the key
                string Type = "System.String";
                // Without a Type attribute the value is written as a string, which is how exported
                // non-empty strings appear.
                if (tNode.Attributes.Count > 0)
                {
                    XmlNode AName;
                    AName = tNode.Attributes.GetNamedItem("Name");
                    if (AName != null)
                    {
                        Name = AName.Value;
                    }

                    AName = tNode.Attributes.GetNamedItem("Type");
                    if (AName != null)
                    {
                        Type = AName.Value;
                    }
                }

                string Value = "";
                try
                {
                    // Only the first child's text is used; an element with no text gives an empty
                    // value.
                    if (tNode.FirstChild != null && tNode.FirstChild.Value != null)
                    {
                        Value = tNode.FirstChild.Value;
                    }
                }
                catch
                {
                }

                WriteSettingToRegFile(writer, ref Name, ref Type, Value);
            }
        }

        /// <summary>
        /// Writes one value element through WriteSettingToRegistry as ModifyRegistry does, but
        /// ignores Mode attributes and RegBase and reads the first child's text; when that throws,
        /// for example on an element with no children, the value is empty.
        /// </summary>
        private void WriteToRegistry(FBRegistryKey rKey, XmlNode tNode)
        {
            string RootNode = tNode.Name;

            if (RootNode != RegBase)
            {
                string Type = "";
                string Value;

                if (tNode.Attributes.Count > 0)
                {
                    XmlNode AName;

                    AName = tNode.Attributes.GetNamedItem("Name");
                    if (AName != null)
                    {
                        RootNode = AName.Value;
                    }

                    AName = tNode.Attributes.GetNamedItem("Type");
                    if (AName != null)
                    {
                        Type = AName.Value;
                    }
                }
                try
                {
                    Value = tNode.FirstChild.Value;
                }
                catch
                {
                    Value = "";
                }
                WriteSettingToRegistry(rKey, ref RootNode, ref Type, Value);
            }
        }


        /// <summary>
        /// Maps an exported extended type name to the number written inside hex(...) on a .reg
        /// line, formatted as lowercase hex, so 10 becomes "a"; an unrecognised name gives "0".
        /// </summary>
        private string GetExtendedRegType(string Type)
        {
            uint exType = 0;

            switch (Type)
            {
                case "TalriVia.FBRegistryKey+DWordBigEndian":
                {
                    exType = 5;
                    break;
                }
                case "TalriVia.FBRegistryKey+ResourceList":
                {
                    exType = 8;
                    break;
                }
                case "TalriVia.FBRegistryKey+Expand":
                {
                    exType = 2;
                    break;
                }
                case "TalriVia.FBRegistryKey+Link":
                {
                    exType = 6;
                    break;
                }
                case "TalriVia.FBRegistryKey+ResourceDescriptor":
                {
                    exType = 9;
                    break;
                }
                case "TalriVia.FBRegistryKey+ResourceRequirements":
                {
                    exType = 10;
                    break;
                }
                default:
                {
                    exType = 0;
                    break;
                }
            }
            return exType.ToString("x");
        }

        /// <summary>
        /// Writes one value line, quoting Name and escaping its backslashes and quotes unless it is
        /// "@", which .reg files use for the default value. An error in any branch drops only this
        /// line.
        /// </summary>
        private void WriteSettingToRegFile(StreamWriter writer, ref string Name, ref string Type, string Value)
        {
            byte[] Buffer = null;
            string Prefix = "";

            try
            {
                if (Value == null)
                {
                    Value = "";
                }
                if (Name != "@")
                {
                    Name = "\"" + Name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                }

                switch (Type)
                {
                    case "System.Int32":
                    {
                        try
                        {
                            // Example: 255 is written as dword:000000ff, and -1 gives ffffffff
                            // because the x8 format shows the two's-complement bits.
                            writer.WriteLine(Name + "=dword:" + int.Parse(Value).ToString("x8"));
                        }
                        catch
                        {
                        }
                        break;
                    }
                    case "System.Byte[]":
                    {
                        // Binary data is decoded from base64 and written as comma-separated hex
                        // bytes.
                        Prefix = Name + "=hex:";
                        try
                        {
                            Buffer = Convert.FromBase64String(Value);
                            WriteAsHexText(ref writer, ref Prefix, ref Buffer, Buffer.Length);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    case "System.String[]":
                    {
                        try
                        {
                            // Multi-string data is re-encoded as UTF-16 strings, each NUL
                            // terminated, with a closing NUL, under the hex(7) tag.
                            Prefix = Name + "=hex(7):";
                            StringBuilder Text = new StringBuilder();
                            foreach (string str in FromBase64ToArrayList(ref Value))
                            {
                                Text.Append(str).Append('\0');
                            }
                            Buffer = Encoding.Unicode.GetBytes(Text.Append('\0').ToString());
                            WriteAsHexText(ref writer, ref Prefix, ref Buffer, Buffer.Length);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    case "System.String":
                    {
                        try
                        {
                            // Backslashes and double quotes are escaped here. Example: C:\a is
                            // written as "C:\\a".
                            writer.WriteLine(Name + "=\"" + Value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                        }
                        catch
                        {
                        }
                        break;
                    }
                    default:
                    {
                        try
                        {
                            // Example: a value of type TalriVia.FBRegistryKey+Expand gets the
                            // prefix hex(2):.
                            Prefix = Name + "=hex(" + GetExtendedRegType(Type) + "):";
                            Buffer = Convert.FromBase64String(Value);
                            WriteAsHexText(ref writer, ref Prefix, ref Buffer, Buffer.Length);
                        }
                        catch (ArgumentNullException)
                        {
                        }
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        private void WriteAsHexUnicode(ref StreamWriter writer, ref string prefix, ref byte[] data, int size)
        {
        }

        /// <summary>
        /// Writes the prefix, then the bytes as "xx," groups of three characters each, wrapping
        /// before column 80 with a trailing backslash and indenting later lines by two spaces.
        /// Example: the prefix "Data"=hex:, quotes included, is 11 characters and fits (80-11-1)/3
        /// = 22 bytes on the first line; later lines fit (80-2-1)/3 = 25.
        /// </summary>
        private void WriteAsHexText(ref StreamWriter writer, ref string prefix, ref byte[] data, int size)
        {
            int i;
            int j = 0;

            writer.Write(prefix);

            int ColumnCount = (80 - prefix.Length - 1)/3;

            prefix = "  ";
            // A prefix of 77 characters or more leaves no room for a byte group, so the bytes
            // start on a fresh line.
            if (ColumnCount <= 0)
            {
                writer.Write(writer.NewLine);
                ColumnCount = (80 - prefix.Length - 1)/3;
            }
            try
            {
                for (i = 0; i < size; i += j)
                {
                    // j is this line's byte count; the flag passed on is true while bytes remain
                    // after this line, which adds the continuation backslash.
                    j = (size - i > ColumnCount) ? ColumnCount : (size - i);
                    writer.WriteLine(WriteHexTextLine(i, ref data, j, (size - (i + ColumnCount)) > 0));
                    ColumnCount = (80 - prefix.Length - 1)/3;
                    // The indent is written after every line, including the last, and the newline
                    // below ends it; with zero bytes the prefix is followed directly by that
                    // newline.
                    writer.Write(prefix);
                }
                writer.Write(writer.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Example: bytes 01 0a give "01,0a,\" when more follow and "01,0a" at the end; a count of
        /// zero gives an empty string.
        /// </summary>
        private string WriteHexTextLine(int start, ref byte[] data, int count, bool more)
        {
            int i;
            string buf = "";
            if (count != 0)
            {
                for (i = 0; i < count; i++)
                {
                    buf += data[start + i].ToString("x2") + ",";
                }

                if (more)
                {
                    buf += @"\";
                }
                else // remove the trailing comma
                {
                    buf = buf.Substring(0, buf.Length - 1);
                }
            }
            return buf;
        }
    }
}

/*
 * Holds an INI document in memory as a list of sections, each with its own items, and converts
 * between that model and text. ReadDoc parses text line by line: a section header opens a new
 * node, key=value lines become items of the current node, and comment or unrecognised lines are
 * gathered and attached to whichever section or item comes next. Any notes left over at the end
 * become EndText. ToString writes the model back out in section order, and WriteDoc saves that
 * string to a file. The comment markers, brackets, equals sign, blank-line spacing and AllRemark
 * flag are static, so changing them affects every instance and every later parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq; 

namespace IniManager
{
    public class INI
    {
        /// <summary>
        /// 默认配置文件路径（当前目录下的config.ini）
        /// </summary>
        public string Spath = Environment.CurrentDirectory + "\\config.ini";

        /// <summary>
        /// 构造新的空ini
        /// </summary>
        public INI()
        {                   

                // All three constructors start with an empty section list and empty strings,
                // because ToString reads StartLine.Length and EndText.Length and iterates Nodes.
                Nodes     = new List<ININode>();
                EndText   = "";
                StartLine = "";
                FileName  = "";                
            
        }

        /// <summary>
        /// 构造新ini，并加载输入路径的文档
        /// </summary>
        /// <param name="path">ini文件路径</param>
        /// <param name="encoding">文件编码方式</param>
        public INI(string path, Encoding encoding)
        {
                Nodes     = new List<ININode>();
                EndText   = "";
                StartLine = "";
                FileName  = "";
                // The encoding is used as given. The constructor ignores ReadDoc's result, so a
                // missing or unreadable file leaves an empty instance.
                ReadDoc(path, encoding);            
            
        }

        /// <summary> 
        /// 构造新ini，并加载输入路径的文档
        /// </summary>
        /// <param name="path">ini文件路径</param>
        public INI(string path)
        {
                Nodes     = new List<ININode>();
                EndText   = "";
                StartLine = "";
                FileName  = "";
                // A null encoding makes ReadDoc call GetFileEncodeType, which picks one from the
                // file's first two bytes.
                ReadDoc(path, null);            
        }

        /// <summary>
        /// 节点之间的空行数，默认1行.
        /// </summary>
        public static int IntervalEmptyLine = 1;

        /// <summary>
        /// INI注释符号, 默认为英文分号 ';'
        /// </summary>
        public static string exegesis = ";";
        /// <summary>
        /// INI注释符号2 , 默认为 '#'
        /// </summary>
        public static string exegesis2 = "#";    //注释符号
        /// <summary>
        /// 参数左边的中括号 [ ESSET ]
        /// </summary>
        public static string LeftBracket = "[";

        /// <summary>
        /// 参数右边的中括号 [ ESSET ]
        /// </summary>
        public static string RightBracket = "]";

        /// <summary>
        /// 参数与参数值中间的等号 IP=192.168.1.1
        /// </summary>
        public static string UEqual = "=";

        /// <summary>
        /// 是否将所有的行都视为注释，默认为 false。
        /// </summary>
        public static bool AllRemark = false;

        /// <summary>
        /// 上次读取的行数。
        /// </summary>
        public static int LastReadValidRow = 0;

        /// <summary>
        /// 保存ini配置结构中所有的节
        /// </summary>
        public System.Collections.Generic.List<ININode> Nodes { get; set; }


        /// <summary>
        /// 添加一个Node
        /// </summary>
        /// <param name="vName">节名称</param>
        /// <param name="vComment">注释</param>
        public ININode New(string vName, string vComment)
        {
            // Duplicate names are not checked, so a second node with the same name is appended.
            // The name lookups in this class only ever find the first one.
            ININode node = new ININode(vName, vComment);

            Nodes.Add(node);

            // The node is returned so the caller can add items to it directly.
            return node;
        }

        /// <summary>
        /// 添加一个Node
        /// </summary>
        /// <param name="vName">节名称</param>
        public ININode New(string vName)
        {
            return New(vName, "");
        }

        /// <summary>
        /// 获取或设置一个节点
        /// </summary>
        /// <param name="vName">要访问的节点名称</param>
        public ININode this[string vName]
        {
            get
            {
                // Lookup uses string equality, so names must match exactly and case-sensitively.
                // An absent name yields null rather than throwing.
                ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
                if (node != null)
                    return Nodes.FirstOrDefault(x => x.Name == vName);
                else
                {
                    return null;
                }
            }
            set
            {
                // Setting only replaces an existing node in place and keeps its position.
                // Assigning to a name that is not present does nothing and adds no node.
                ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
                if (node != null)
                    Nodes[Nodes.IndexOf(node)] = value;
            }
        }

        /// <summary>
        /// 文件结尾信息,如果没有备注则默认为空
        /// </summary>
        public string EndText { get; set; }

        /// <summary>
        /// 文件开始信息,如果没有备注则默认为空
        /// </summary>
        public string StartLine { get; set; }

        /// <summary>
        /// 配置文件路径
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 获取或设置节点中的一个项
        /// </summary>
        /// <param name="vName">节点名称</param>
        /// <param name="vItemName">Item名称</param>
        public INIItem this[string vName, string vItemName]
        {
            get
            {
                // Both levels must exist: a missing section, or a missing item within it, yields
                // null.
                ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
                if (node != null)
                {
                    INIItem item = node.Items.FirstOrDefault(x => x.Name == vItemName);
                    if (item != null)
                        return item;
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Replacement happens only when the section and the item both already exist;
                // otherwise the assignment is ignored.
                ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
                if (node != null)
                {
                    INIItem item = node.Items.FirstOrDefault(x => x.Name == vItemName);
                    if (item != null)
                        node.Items[node.Items.IndexOf(item)] = value;
                }
            }
        }

        /// <summary>
        /// 设置Item中的Value
        /// </summary>
        /// <param name="vName">节点名称</param>
        /// <param name="vItemName">Item名称</param>
        /// <param name="value">要设置的值</param>
        public bool SetValue(string vName, string vItemName, string value)
        {
            // Returns true only when the section and item were found and updated. It never creates
            // a missing section or item.
            ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
            if (node != null)
            {
                INIItem item = node.Items.FirstOrDefault(x => x.Name == vItemName);
                if (item != null)
                {
                    item.Value = value;
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// 设置节点名称
        /// </summary>
        /// <param name="vName">节点名称</param>
        /// <param name="name">要设置的名称</param>
        public bool SetName(string vName, string name)
        {
            // Renames only the first section with the given name. Because lookups match on Name,
            // later calls must use the new name.
            ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
            if (node != null)
            {
                node.Name = name;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置item的名称
        /// </summary>
        /// <param name="vName">节点名称</param>
        /// <param name="vItemName">Item名称</param>
        /// <param name="name">要设置的值</param>
        public bool SetName(string vName, string vItemName, string name)
        {
            ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
            if (node != null)
            {
                INIItem item = node.Items.FirstOrDefault(x => x.Name == vItemName);
                if (item != null)
                {
                    // Only the first item with that name in the first matching section is renamed.
                    item.Name = name;
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// 设置注释
        /// </summary>
        /// <param name="vName">节点名称</param>
        /// <param name="vItemName">Item名称</param>
        /// <param name="comment">要设置的值</param>
        public bool SetComment(string vName, string vItemName, string comment)
        {
            ININode node = Nodes.FirstOrDefault(x => x.Name == vName);
            if (node != null)
            {
                INIItem item = node.Items.FirstOrDefault(x => x.Name == vItemName);
                if (item != null)
                {
                    // The comment is stored as given. ToString writes it above the item and adds a
                    // line break unless the text already ends with one.
                    item.Comment = comment;
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// 从结构中写ini文件
        /// </summary>
        /// <param name="path">ini路径</param>
        /// <param name="bappend">是否附加目标文件</param>
        /// <param name="encoding">编码方式</param>
        public bool WriteDoc(string path, bool bappend, Encoding encoding)
        {
            try
            {
                // A null encoding falls back to UTF-8.
                if (encoding == null)
                {
                    encoding = Encoding.UTF8;
                }


                // With bappend true, the text is added to the end of an existing file instead of
                // replacing it.
                using (StreamWriter sw = new StreamWriter(path, bappend, encoding))
                {
                    // The whole document is built in memory by ToString before anything is
                    // written.
                    sw.Write(ToString());


                }

            }
            catch (Exception ex)
            {
                // Any failure, such as a missing directory or denied access, is printed to the
                // console and reported as false rather than thrown.
                Console.WriteLine(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 从结构中写ini文件
        /// </summary>
        /// <param name="path">ini路径</param>
        public bool WriteDoc(string path)
        {
            return WriteDoc(path, false, null);
        }
        /// <summary>
        /// 转为字符串格式
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();

            // A multi-line StartLine is flattened so it stays one line: "a\r\nb" is written as "a
            // b".
            if (StartLine.Length > 0)
            {
                str.AppendLine(StartLine.Replace("\r\n", "  ")); //如果开始文本本来就有换行，替换为空
            }

            for (int i = 0; i < Nodes.Count; i++)
            {
                ININode t = Nodes[i];
                // When AllRemark is set, stored comments of sections and items are left out, and
                // only headers and key=value lines are written.
                if (!AllRemark)
                {
                    if (t.Comment.Length > 0)
                    {
                        str.Append(t.Comment);
                        // Notes gathered by ReadDoc from unrecognised lines already end in \r\n,
                        // while fragments taken after a comment marker do not. This check avoids
                        // adding an extra blank line in the first case.
                        if (!t.Comment.EndsWith("\n") ) //如果已经有换行直接使用，不强制换行。
                            str.AppendLine();
                    }
                }
                // The header text itself comes from ININode.ToString.
                str.AppendLine(t.ToString());

                for (int j = 0; j < t.Items.Count; j++)
                {
                    INIItem it = t.Items[j];
                    if (!AllRemark)
                    {
                        if (it.Comment.Length > 0)
                        {
                            str.Append(it.Comment);
                            if (!it.Comment.EndsWith("\n"))
                                str.AppendLine();
                        }
                    }
                    // Each item line comes from INIItem.ToString.
                    str.AppendLine(it.ToString());

                }
                //节点空行
                if (IntervalEmptyLine > 0)
                    for (int nl = 0; nl < IntervalEmptyLine; nl++)
                    {
                        // Each section is followed by IntervalEmptyLine blank lines; for example,
                        // a value of 2 gives two blank lines. Zero or a negative value writes
                        // none.
                        str.AppendLine();
                    }

            }

            // Text collected after the last section or item is written at the very end.
            if (EndText.Length > 0)
            {
                str.AppendLine(EndText);
            }


            return str.ToString();
        }

        /// <summary>
        /// 读取文本内容到INI结构
        /// </summary>
        /// <param name="path">文件所存放的路径</param>
        /// <param name="encoding">文件编码方式</param>
        public static INI Read(string path, System.Text.Encoding encoding)
        {
            // Parsing into a fresh instance means a failed read still returns an empty INI, not
            // null.
            INI _INI = new INI();
            _INI.ReadDoc(path, encoding);

            return _INI;
        }

        /// <summary>
        /// 以空路径读取，返回空的INI结构
        /// </summary>
        public static INI Read()
        {
            // An empty path fails File.Exists in ReadDoc, so this returns an empty structure.
            return Read("", null);
        }

        /// <summary>
        ///  获取文件的编码类型
        /// </summary>
        /// <param name="filename">文件路径</param>
        public static Encoding GetFileEncodeType(string filename)
        {
            // Only the first two bytes are inspected. Closing the BinaryReader also closes the
            // FileStream it wraps.
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
            Byte[] buffer = br.ReadBytes(2);
            br.Close();
            // An empty or one-byte file yields null. ReadDoc then passes that null to
            // StreamReader, which throws, and ReadDoc's catch turns this into false.
            if (buffer.Length < 2)
            {
                return null;
            }
            // The byte-order marks checked here begin with 0xEF, 0xFE or 0xFF, so any smaller
            // first byte goes straight to Encoding.Default. EF BB is taken as UTF-8 without
            // reading a third byte.
            if (buffer[0] >= 0xEF)
            {
                if (buffer[0] == 0xEF && buffer[1] == 0xBB)
                {
                    return System.Text.Encoding.UTF8;
                }
                else if (buffer[0] == 0xFE && buffer[1] == 0xFF)
                {
                    // FE FF marks big-endian UTF-16, and FF FE marks little-endian UTF-16.
                    return System.Text.Encoding.BigEndianUnicode;
                }
                else if (buffer[0] == 0xFF && buffer[1] == 0xFE)
                {
                    return System.Text.Encoding.Unicode;
                }
                else
                {
                    return System.Text.Encoding.Default;
                }
            }
            else
            {
                return System.Text.Encoding.Default;
            }
        }

        /// <summary>
        /// 读文本内容
        /// </summary>
        /// <param name="path">文件所存放的路径</param>
        /// <param name="encoding">文件编码方式</param>
        public bool ReadDoc(string path, Encoding encoding)
        {
            // A missing file returns false before anything changes, leaving the existing nodes
            // untouched.
            if (!File.Exists(path))
                return false;

            try
            {
                if( encoding == null)
                {
                    // Detection happens only when no encoding was supplied.
                    encoding = GetFileEncodeType(path);
                }

                using (StreamReader sr = new StreamReader(path, encoding))
                {
                    // The whole file is read into memory and parsed by the StringReader overload.
                    // Parsed sections are appended to any already in Nodes rather than replacing
                    // them.
                    bool bret = ReadDoc(new StringReader(sr.ReadToEnd()));

                    //最后进行关闭
                    sr.Close();

                    // FileName is recorded only after the text has been read and parsed.
                    this.FileName = path;
                    return bret;

                }
            }
            catch (Exception)
            {
                // I/O and decoding errors are swallowed and reported as false.
                return false;
            }
        }

        /// <summary>
        /// 读取文本内容
        /// </summary>
        /// <param name="path">文件所存放的路径</param>
        public bool ReadDoc(string path)
        {
            return ReadDoc(path, null);
        }

        /// <summary>
        /// 读取字符串内容
        /// </summary>
        /// <param name="MyStringReader">要读取的字符串</param>
        public bool ReadDoc(StringReader MyStringReader)
        {
            // _Node is the section currently receiving items. A key=value line seen before the
            // first header has no section to join.
            ININode _Node = null;

            string nName = null;            //节点名称
            string itemName = null;         //参数名称

            // ValidRow counts section headers plus items placed into a section. It is published in
            // the static LastReadValidRow when the input ends.
            int ValidRow = 0;
            bool IsRemark = false;
            // NoteText accumulates comment fragments and unrecognised lines until the next section
            // or item takes them as its comment.
            string NoteText = "";

            while (true)
            {
                string line = MyStringReader.ReadLine();
                if (line == null)
                {
                    //文件读取完成
                    if (NoteText.Length > 0)
                    {
                        // Notes left after the last section or item become the trailing text. If
                        // there are none, EndText keeps its previous value.
                        EndText = NoteText;
                    }

                    LastReadValidRow = ValidRow;
                    break;
                }

                IsRemark = false;

                // Only spaces and tabs are trimmed, not other whitespace.
                string sline = line.Trim(new char[] { ' ', '\t' });

                //判断说明里面是否存在评论
                if (line.Contains(exegesis))
                {
                    // Everything from the first ';' onward is treated as a comment, and sline
                    // keeps only the part before it.
                    int mark = line.IndexOf(exegesis);
                    sline = line.Substring(0, mark).Trim(new char[] { ' ', '\t' });

                    // With a one-character marker, nsp equals mark, so the stored fragment
                    // includes the marker itself. For "IP=1 ;x", mark is 5, nep is 2, and ";x" is
                    // appended to NoteText.
                    int nsp = mark + exegesis.Length - 1;
                    int nep = line.Length - nsp;
                    {
                        if (nep > 0)
                        {
                            // Fragments are joined with \r\n, but the last one gets no trailing
                            // break; ToString supplies that when writing.
                            if (NoteText.Length > 0)
                                NoteText += "\r\n";
                            NoteText += line.Substring(nsp, nep);
                        }
                    }
                    // Flagging the line keeps the raw line out of NoteText, because its comment
                    // part has already been stored.
                    IsRemark = true;

                }

                // The '#' check runs on the text left after the ';' handling, so a '#' that
                // appears only inside a ';' comment is not processed again.
                if (sline.Contains(exegesis2))
                {
                    int mark = line.IndexOf(exegesis2);
                    sline = line.Substring(0, mark).Trim(new char[] { ' ', '\t' });

                    int nsp = mark + exegesis2.Length - 1;
                    int nep = line.Length - nsp;
                    {
                        if (nep > 0)
                        {
                            if (NoteText.Length > 0)
                                NoteText += "\r\n";
                            NoteText += line.Substring(nsp, nep);
                        }
                    }
                    IsRemark = true;

                }

                // Lines shorter than two characters cannot be a header or a key=value pair, so
                // they fall through to the note-text handling.
                if (sline.Length >= 2)
                {
                    //判断是否是节点
                    int eIndex = 0;
                    // Only the first character of LeftBracket and RightBracket is used.
                    if (sline[0] == LeftBracket[0])  //因为是char类型的参数，所以使用[0]访问
                    {
                        // The search starts at index 2, so at least one name character is
                        // required, and text after the closing bracket is ignored. For "[Net]",
                        // eIndex is 4 and the name is "Net"; "[]" finds nothing.
                        eIndex = sline.IndexOf(RightBracket[0], 2); //同样因为是char类型参数，所以使用[0]访问

                        if (eIndex > 1)
                        {
                            nName = sline.Substring(1, eIndex - 1);  //获取节点名称
                            // The collected notes become the new section's comment and are then
                            // cleared.
                            _Node = this.New(nName, NoteText);       //建立新的节点              
                            NoteText = "";
                            ValidRow++;
                            IsRemark = true;

                        }
                    }

                    //判断是否是参数
                    eIndex = sline.IndexOf(UEqual, 1);
                    // The equals sign is searched for from index 1, so a line starting with '=' is
                    // not an item. This check also runs on a line already taken as a header. For
                    // "IP = 10", eIndex is 3, giving name "IP" and value "10", both trimmed of
                    // spaces and tabs.
                    if (eIndex > 0)
                    {
                        itemName = sline.Substring(0, eIndex).Trim(new char[] { ' ', '\t' });      //获取参数名称
                        string itemData = sline.Substring(eIndex + 1, sline.Length - eIndex - 1).Trim(new char[] { ' ', '\t' }); //获取参数值

                        // An item before any section header is not stored. Unless a comment marker
                        // was found on that line, IsRemark stays false and its raw text is kept in
                        // NoteText instead.
                        if (_Node != null)
                        {
                            _Node.New(itemName, itemData, NoteText);
                            NoteText = "";
                            ValidRow++;
                            IsRemark = true;
                        }
                    }

                }

                // Unrecognised lines, blank ones included, are kept verbatim with \r\n so they
                // reappear above the next section or item. With AllRemark set, they are discarded.
                if (IsRemark == false)
                {
                    if (!AllRemark)
                    {
                        if (line.Length == 0)
                        {
                            NoteText += "\r\n";
                        }
                        else
                        {
                            NoteText += line + "\r\n";
                        }
                    }
                }
            }

            // Always returns true: no line causes the parse to be rejected.
            return true;
        }




        /// <summary>
        /// 是否强制据带BOM的头保存为UTF8格式
        /// </summary>
        public static bool WriteBOMHead = false;
    }
}

/*
 * Holds one section with its name, a comment that is never null after construction, and its items
 * in insertion order. New appends an item without checking for an existing name and returns it.
 * ToString gives the header, the name between INI.LeftBracket and INI.RightBracket.
 */
using System.Collections.Generic;

namespace IniManager
{
    /// <summary>
    /// ini中的一个节：名称、注释和它的项
    /// </summary>
    public class ININode
    {
        public string Name { get; set; }

        public string Comment { get; set; }

        public List<INIItem> Items { get; set; }

        public ININode(string vName, string vComment)
        {
            Name = vName;
            Comment = vComment ?? "";
            Items = new List<INIItem>();
        }

        /// <summary>
        /// 添加一个Item
        /// </summary>
        public INIItem New(string vName, string vValue, string vComment)
        {
            INIItem item = new INIItem(vName, vValue, vComment);
            Items.Add(item);
            return item;
        }

        public override string ToString()
        {
            return INI.LeftBracket + Name + INI.RightBracket;
        }
    }
}

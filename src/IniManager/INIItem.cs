/*
 * Holds one key of a section with its value and comment; a null comment becomes empty, and
 * ToString joins name and value with INI.UEqual.
 */
namespace IniManager
{
    /// <summary>
    /// 节中的一个项：名称、值和注释
    /// </summary>
    public class INIItem
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Comment { get; set; }

        public INIItem(string vName, string vValue, string vComment)
        {
            Name = vName;
            Value = vValue;
            Comment = vComment ?? "";
        }

        public override string ToString()
        {
            return Name + INI.UEqual + Value;
        }
    }
}

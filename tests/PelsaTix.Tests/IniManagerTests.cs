/*
 * Checks the INI classes through a full round trip and through IniConfigHelper. The first test
 * writes a file, saves it back through INI and parses the result again. The second builds a
 * document in memory to show that absent names give null or false. The third drives WriteSetting
 * and ReadSetting against a file that starts out missing.
 */
using System.IO;
using IniManager;
using Xunit;

namespace PelsaTix.Tests
{
    public class IniManagerTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own random temp
        /// folder.
        /// </summary>
        private string strDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void ReadAndWriteBackKeepsSectionsItemsAndComments()
        {
            string strPath = Path.Combine(strDir, "lang.ini");
            File.WriteAllText(strPath, "; top\r\n[Main]\r\nTitle = Titel ;trailing\r\n[Menu]\r\n# file menu\r\nFile=Datei\r\n");
            // The file is rewritten in place before being parsed again, so the asserts check what
            // WriteDoc produced and not only what the parser read.
            Assert.True(new INI(strPath).WriteDoc(strPath));

            INI ini = new INI(strPath);
            Assert.Equal(new[] { "Main", "Menu" }, ini.Nodes.ConvertAll(x => x.Name));
            // The comment line above a section header becomes that section's comment.
            Assert.Equal("; top", ini["Main"].Comment);
            Assert.Equal("Titel", ini["Main", "Title"].Value);
            // Text after the value on the same line becomes the item's comment, while the spaces
            // around "Titel" are not part of the value.
            Assert.Equal(";trailing", ini["Main", "Title"].Comment);
            Assert.Equal("# file menu", ini["Menu", "File"].Comment);
            Assert.Equal("Datei", ini["Menu", "File"].Value);
        }

        [Fact]
        public void AbsentNamesGiveNullOrFalseAndIndexersReplace()
        {
            INI ini = new INI();
            ini.New("Main").New("Title", "Titel", "");

            Assert.Null(ini["None"]);
            Assert.Null(ini["None", "Title"]);
            Assert.Null(ini["Main", "None"]);
            // Setters report a missing section or key by returning false; they do not add
            // anything.
            Assert.False(ini.SetValue("Main", "None", "x"));
            Assert.False(ini.SetName("None", "x"));
            Assert.False(ini.SetName("Main", "None", "x"));
            Assert.False(ini.SetComment("None", "Title", "x"));

            ini["Main", "Title"] = new INIItem("Title", "Neu", "");
            Assert.Equal("Neu", ini["Main", "Title"].Value);
            // Assigning by section name replaces the node at that position, and the new node's own
            // name takes effect.
            ini["Main"] = new ININode("Menu", "");
            Assert.Equal("Menu", ini.Nodes[0].Name);
        }

        [Fact]
        public void WriteSettingThenReadSetting()
        {
            string strPath = Path.Combine(strDir, "config.ini");
            // The file does not exist yet, so the default comes back.
            Assert.Equal("none", IniConfigHelper.ReadSetting(strPath, "config", "UserName", "none"));

            Assert.True(IniConfigHelper.WriteSetting(strPath, "config", "UserName", "Anna"));
            Assert.True(IniConfigHelper.WriteSetting(strPath, "config", "Email", "anna@mail.test"));
            // Writing UserName a second time must change the stored value, which the read below
            // expects to be Bert.
            Assert.True(IniConfigHelper.WriteSetting(strPath, "config", "UserName", "Bert"));

            Assert.Equal("Bert", IniConfigHelper.ReadSetting(strPath, "config", "UserName", ""));
            Assert.Equal("anna@mail.test", IniConfigHelper.ReadSetting(strPath, "config", "Email", ""));
            // A section that was never written gives the default, even though the key exists in
            // another section.
            Assert.Equal("none", IniConfigHelper.ReadSetting(strPath, "other", "Email", "none"));
        }
    }
}

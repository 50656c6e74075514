/*
 * Writes two .cubapp files, one in a temp folder and one in its subfolder, each a sequence of tag
 * lines, and reads them through Database's three folder searches, one file's spec read twice, and
 * a Big5 vehicle file; getBlock and the Xml helpers are checked on literal strings. Each test that
 * makes files deletes them at its end.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenroTec;

namespace Tests
{
    /// <summary>
    /// Database's line-based readers, VSCode.getBlock, and the Xml value helpers.
    /// </summary>
    public class DatabaseTests
    {
        private static string Folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "db-" + Guid.NewGuid().ToString("N"));
            // Both files name vehicle CarA and spec S: the root one with class X, d1 and version
            // 1.0 plus the VSCode rule R, the subfolder one with class Y, d2 and version 2.0.
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.cubapp"),
                "<vehicle car=\"CarA\" class=\"X\">\n<defines>\n<define name=\"d1\" caption=\"One\">\n<value>1</value>\n</define>\n</defines>\n</vehicle>\n" +
                "<spec class=\"S\" version=\"1.0\">\n<defines>\n<define name=\"s1\" caption=\"S1\">\n</define>\n</defines>\n</spec>\n" +
                "<VSCode name=\"R\" class=\"X\">\n<region name=\"TW\"/>\n<compu spec=\"S\">\n<firmware version=\"1.0\">\n<parameters>\n<parameter name=\"P\">\n" +
                "<exp format=\"%d\">$a$*[2]</exp>\n<exp format=\"%x\">[3]</exp>\n</parameter>\n</parameters>\n</firmware>\n</compu>\n</VSCode>\n");
            File.WriteAllText(Path.Combine(dir, "sub", "b.cubapp"),
                "<vehicle car=\"CarA\" class=\"Y\">\n<defines>\n<define name=\"d2\" caption=\"Two\">\n<value> 2.5 </value>\n</define>\n</defines>\n</vehicle>\n" +
                "<spec class=\"S\" version=\"2.0\">\n<defines>\n</defines>\n</spec>\n");
            return dir;
        }

        [Fact]
        public void FolderSearch_ReadsSubfoldersLater_ReplacingVehiclesAndMergingSpecVersions()
        {
            var db = new Database();
            string dir = Folder();
            Assert.True(db.searchVehicleData(dir));
            Assert.True(db.searchSpecData(dir));
            Assert.True(db.searchVSCodeData(dir));

            var car = db._vehicle.VehicleBuf["CarA"];
            // The subfolder's CarA replaced the root one whole, keeping class Y and only d2, while
            // spec S keeps versions from both files.
            Assert.Equal("Y", car.class_typ);
            Assert.Equal(new[] { "d2" }, car.define.Keys);
            // Spaces around 2.5 inside value are skipped.
            Assert.Equal(2.5f, car.define["d2"].fvalue);
            Assert.Equal(new[] { "1.0", "2.0" }, db._spec.SpecBuf["S"].version.Keys.OrderBy(k => k));
            Assert.Equal("S1", db._spec.SpecBuf["S"].version["1.0"]["s1"].caption);

            var rule = db._VSCode.VSCodeBuf["R"];
            Assert.Equal("X", rule.class_typ);
            Assert.Equal("TW", rule.region["TW"]);
            var exps = rule.spec["S"]["1.0"].Parameters["P"];
            Assert.Equal(new[] { "%d|$a$*[2]", "%x|[3]" }, exps.Values.Select(e => e.format + "|" + e.rule));
            // $a$ in the first rule becomes variable a, token 0 of its block.
            Assert.Equal("a", exps[0].block.var[0]);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SpecFile_WithTheSameClassAndVersionTwice_Throws()
        {
            var db = new Database();
            string dir = Folder();
            db._spec.setSpecBuf(Path.Combine(dir, "a.cubapp"));
            // Reading the same file again repeats class S version 1.0, which throws instead of
            // overwriting.
            Assert.Throws<ArgumentException>(() => db._spec.setSpecBuf(Path.Combine(dir, "a.cubapp")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void VehicleFile_IsReadAsBig5()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, Encoding.GetEncoding("Big5").GetBytes(
                "<vehicle car=\"C\" class=\"K\">\n<defines>\n<define name=\"n\" caption=\"安裝角度\">\n</define>\n</defines>\n</vehicle>\n"));
            var db = new Database();
            db._vehicle.setVehicleBuf(file);
            Assert.Equal("安裝角度", db._vehicle.VehicleBuf["C"].define["n"].caption);
            File.Delete(file);
        }

        [Fact]
        public void GetBlock_NestsParenthesesAndNumbersTokensInReadingOrder()
        {
            // Tokens share one index across the sign, var, value and block maps: the parenthesis
            // is block 0, * is sign 1 and [-1] is value 2, and inside the block $a$, + and [2]
            // take 0, 1 and 2.
            var block = new Database.VSCode().getBlock("($a$+[2])*[-1]");
            Assert.Equal(3, block.count);
            Assert.Equal("*", block.sign[1]);
            Assert.Equal(-1f, block.value[2]);
            var inner = block.block[0];
            Assert.Equal(3, inner.count);
            Assert.Equal("a", inner.var[0]);
            Assert.Equal("+", inner.sign[1]);
            Assert.Equal(2f, inner.value[2]);

            var nested = new Database.VSCode().getBlock("~((x$b$)|[4])/[1.5]&$c$^[0]-[7]");
            // Ten tokens at indices 0 to 9, each in one map only: ~, the outer parenthesis, /,
            // 1.5, &, c, ^, 0, - and 7.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, nested.sign.Keys.Concat(nested.var.Keys).Concat(nested.value.Keys).Concat(nested.block.Keys).OrderBy(k => k));
            Assert.Equal(new[] { "~", "/", "&", "^", "-" }, nested.sign.Values);
            // Inside that outer parenthesis, (x$b$) is block 0 with variable b at 0, and | is sign
            // 1.
            Assert.Equal("b", nested.block[1].block[0].var[0]);
            Assert.Equal("|", nested.block[1].sign[1]);
        }

        [Fact]
        public void XmlHelpers_ReadValuesPastSpacesAndTabs()
        {
            Assert.Equal(1.5f, Xml.getXmlValue("\t<value> 1.5 </value>"));
            // Reading starts at index 8, past the eight characters of <a>1</a>, so the b value 2.5
            // is read.
            Assert.Equal(2.5f, Xml.getXmlValue(8, "<a>1</a> <b>\t2.5</b>"));
            Assert.Equal(200, Xml.getXmlByte(" <b> 200</b>"));
            Assert.Equal(70000u, Xml.getXmlUInt("<u>70000 </u>"));
            Assert.Equal(0x7A1, Xml.getXmlUInt16ForHexStr("<id>\t7A1</id>"));
            Assert.Equal(0x18DAF110u, Xml.getXmlUIntForHexStr("<id> 18DAF110 </id>"));
            string line = "<define name=\"A\" caption=\"B c\">";
            Assert.Equal("A", Xml.getXmlString(line));
            Assert.Equal("B c", Xml.getXmlString(line.IndexOf("caption="), line));
            Assert.True(Xml.getXmlBool("<on> true </on>"));
            // Only lowercase true reads as true.
            Assert.False(Xml.getXmlBool("<on>True</on>"));
            // getXmlType drops every space in the value, so i n t reads as int.
            Assert.Equal("int", Xml.getXmlType("<t> i n t</t>"));
            Assert.Equal("$a$", Xml.getXmlType(9, "<exp f=\"x\"> $a$ </exp>"));
            // Only the search string is removed; the tab stays.
            Assert.Equal("a\tb", Xml.eraseString("a \t b", " ", ""));
        }
    }
}

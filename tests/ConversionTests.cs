/*
 * Checks the round trip between the Lua string tables and the workbook with xUnit. LuaToExcel
 * writes tab_string.cfg and both language .lua files into a fresh temporary folder and runs l2e on
 * it. The assertions then reopen the workbook through ExcelEdit, or run e2l and read the Lua files
 * it writes, so each test depends on the current folder and on the workbook beside the binary
 * being set up by the constructor.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace excel2lua
{
    // One class, so the tests run one at a time: they share the working folder and the workbook.
    public class ConversionTests
    {
        /// <summary>
        /// From what the tests assert, each line before ===== pairs a table variable with its sheet
        /// name (_item on 物品, _tips on 提示), and the text after it comes back in the e2l output.
        /// </summary>
        private const string Cfg = "#S _item 物品\n#T _tips 提示\n=====\n-- kept text\n";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The workbook sits next to the test binary rather than in the temporary folder, so the
        /// constructor deletes it; otherwise l2e would merge a previous test's rows into it.
        /// </summary>
        private readonly string workbook = Application.StartupPath + "\\tabString.xlsx";

        public ConversionTests()
        {
            Directory.CreateDirectory(folder);
            // LuaToExcel and e2l work with relative file names, so the current folder must be the
            // fresh one.
            Directory.SetCurrentDirectory(folder);
            File.Delete(workbook);
        }

        private void LuaToExcel(string cfg, string sc, string en)
        {
            // Declares g_string with item and tips plus the local aliases that the data lines
            // assign through.
            string header = "g_string = {}\ng_string.item = {}\ng_string.tips = {}\nlocal _item = g_string.item\nlocal _tips = g_string.tips\n";
            File.WriteAllText("tab_string.cfg", cfg);
            File.WriteAllText("tab_string.lua", header + sc);
            File.WriteAllText("tab_string_en.lua", header + en);
            new l2e(new cfgReader()).openTable(folder);
        }

        private static string[] Row(ExcelEdit ee, string sheet, int row)
        {
            return new[] { ee.GetCellStr(sheet, row, 1), ee.GetCellStr(sheet, row, 2), ee.GetCellStr(sheet, row, 3) };
        }

        [Fact]
        public void LuaToExcelWritesEachLanguageInItsColumnAndMergesAgain()
        {
            LuaToExcel(Cfg, "_item[\"sword\"] = \"长剑\"\n_item[\"shield\"] = \"盾\"\n_tips[\"start\"] = {\"欢迎\", \"开始\"}\n",
                "_item[\"sword\"] = \"Sword\"\n_item[\"shield\"] = \"Shield\"\n_tips[\"start\"] = {\"Welcome\", \"Start\"}\n");

            ExcelEdit ee = new ExcelEdit();
            ee.Open(workbook);
            Assert.Equal("_item", ee.GetCellStr("物品", 1, 1));
            Assert.Equal("_tips", ee.GetCellStr("提示", 1, 1));
            Assert.Equal(new[] { "key", "简体", "英文" }, Row(ee, "物品", 4));
            Assert.Equal(6, ee.rowcount("物品"));
            // The two keys may land in either order, so sword's row is found and shield takes the
            // other; since the rows are 5 and 6, shield is 11 minus sword.
            int sword = ee.GetCellStr("物品", 5, 1) == "sword" ? 5 : 6;
            int shield = 11 - sword;
            Assert.Equal(new[] { "sword", "\"长剑\"", "\"Sword\"" }, Row(ee, "物品", sword));
            Assert.Equal(new[] { "shield", "\"盾\"", "\"Shield\"" }, Row(ee, "物品", shield));
            // A table value becomes one cell holding each quoted element followed by a comma and a
            // newline.
            Assert.Equal(new[] { "start", "\"欢迎\",\n\"开始\",\n", "\"Welcome\",\n\"Start\",\n" }, Row(ee, "提示", 5));
            ee.Close();

            // The second run changes sword, adds bow and drops start, and the checks expect the
            // existing rows to stay put, bow to be appended at row 7 and start to remain on 提示.
            LuaToExcel(Cfg, "_item[\"sword\"] = \"宝剑\"\n_item[\"shield\"] = \"盾\"\n_item[\"bow\"] = \"弓\"\n",
                "_item[\"sword\"] = \"Sword\"\n_item[\"shield\"] = \"Shield\"\n_item[\"bow\"] = \"Bow\"\n");

            ee.Open(workbook);
            Assert.Equal(new[] { "sword", "\"宝剑\"", "\"Sword\"" }, Row(ee, "物品", sword));
            Assert.Equal(new[] { "shield", "\"盾\"", "\"Shield\"" }, Row(ee, "物品", shield));
            Assert.Equal(new[] { "bow", "\"弓\"", "\"Bow\"" }, Row(ee, "物品", 7));
            Assert.Equal(new[] { "start", "\"欢迎\",\n\"开始\",\n", "\"Welcome\",\n\"Start\",\n" }, Row(ee, "提示", 5));
            ee.Close();
        }

        [Fact]
        public void ExcelToLuaWritesEachLanguageFromTheWorkbook()
        {
            LuaToExcel(Cfg, "_item[\"sword\"] = \"长剑\"\n_tips[\"start\"] = {\"欢迎\", \"开始\"}\n",
                "_item[\"sword\"] = \"Sword\"\n_tips[\"start\"] = {\"Welcome\", \"Start\"}\n");

            e2l e = new e2l(new cfgReader());
            e.openExcel(workbook);
            e.closeExcel();

            // e2l writes CRLF lines, adds each sheet name as a comment after its table, and
            // carries the text after ===== over; the Chinese text goes to tab_string_sc.lua, not
            // to tab_string.lua.
            string stem = "g_string = {}\r\ng_string.item = {}\t\t--物品\r\ng_string.tips = {}\t\t--提示\r\n\r\n"
                + "local _item = g_string.item\r\nlocal _tips = g_string.tips\r\n\r\n-- kept text\r\n";
            string sc = File.ReadAllText("tab_string_sc.lua", Encoding.UTF8);
            string en = File.ReadAllText("tab_string_en.lua", Encoding.UTF8);
            Assert.StartsWith(stem, sc);
            Assert.StartsWith(stem, en);
            Assert.Contains("_item[\"sword\"] = \"长剑\"\r\n", sc);
            Assert.Contains("_tips[\"start\"] = {\"欢迎\",\n\"开始\",\n}\r\n", sc);
            Assert.Contains("_item[\"sword\"] = \"Sword\"\r\n", en);
            Assert.Contains("_tips[\"start\"] = {\"Welcome\",\n\"Start\",\n}\r\n", en);
        }

        [Fact]
        public void UnnamedSheetEmptyTableAndNumericKey()
        {
            // The blank sheet name after _item yields a sheet called 未知10, an empty table adds no
            // data row (rowcount stays at the four header rows), and the numeric key 1001 is
            // written back without quotes.
            LuaToExcel("#S _item \n#T _tips 提示\n=====\n", "_item[1001] = \"一\"\n_tips[\"none\"] = {}\n",
                "_item[1001] = \"One\"\n_tips[\"none\"] = {}\n");

            ExcelEdit ee = new ExcelEdit();
            ee.Open(workbook);
            Assert.Equal("_item", ee.GetCellStr("未知10", 1, 1));
            Assert.Equal(4, ee.rowcount("提示"));
            ee.Close();

            e2l e = new e2l(new cfgReader());
            e.openExcel(workbook);
            e.closeExcel();
            Assert.Contains("_item[1001] = \"One\"\r\n", File.ReadAllText("tab_string_en.lua"));
        }

        [Fact]
        public void ReadExcelXTakesEmptyHeaderCellsAndRows()
        {
            ExcelEdit ee = new ExcelEdit();
            ee.CreateExcelFile("gap.xlsx");
            ee.Open("gap.xlsx");
            ee.SetCellStr("Sheet1", 1, 1, "key");
            ee.SetCellStr("Sheet1", 1, 3, "英文");
            ee.SetCellStr("Sheet1", 2, 2, "长剑");
            // Row 3 gets a height but no cell, so it exists with no cells, while the header leaves
            // column 2 empty.
            ee.wb.Worksheets["Sheet1"].Row(3).Height = 30;
            ee.SetCellStr("Sheet1", 4, 3, "Sword");
            ee.Save();
            ee.Close();

            // Unlike the two-argument overload used in ExcelEdit, which gives an NPOI sheet, this
            // one gives a DataTable whose row i is sheet row i+1.
            System.Data.DataTable dt = ExcelHelper.ReadExcelX("gap.xlsx");
            // The gap in the header row still counts as a column, so cells in columns 1 and 3 give
            // three columns.
            Assert.Equal(3, dt.Columns.Count);
            Assert.Equal("长剑", dt.Rows[1][1]);
            // The height-only row 3 still appears, and its cells read as empty.
            Assert.Equal("", dt.Rows[2][2].ToString());
            Assert.Equal("Sword", dt.Rows[3][2]);
        }
    }
}

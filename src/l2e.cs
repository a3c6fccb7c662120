/*
 * Reads the Lua string tables in tab_string.lua and tab_string_en.lua from a folder and merges
 * them into a workbook named tabString.xlsx, with one sheet per configured table. The constructor
 * starts a Lua interpreter and an Excel session. openTable then creates the workbook if it is
 * missing and loads every configured sheet into a DataTable. Next it runs each Lua file, updating
 * or appending rows by key, and finally writes all DataTables back and saves. cfgReader maps each
 * table name to a sheet name and to a kind, "S" or "T", which decides how Lua values become cell
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using LuaInterface;

namespace excel2lua
{
    class l2e
    {
        cfgReader cfr = null;
        ExcelEdit ee = null;
        Lua lua = null;//每次的lua文件经lua类解析出的table
        //每张excel对应table的名字 和 excel的数据
        private Dictionary<string, DataTable> TableName_Excel = new Dictionary<string, DataTable>();
        //每种语言对应的 table的名字 和 int字段 and lua_table内容
        private Dictionary<string, Dictionary<string, LuaTable>> TableName_Language_Table = new Dictionary<string, Dictionary<string, LuaTable>>();
        //被修改的单元格的行数, 列数,  对应的 该sheet的名字
        private Dictionary<Dictionary<int, int>, string> Row_Col_SheetName = new Dictionary<Dictionary<int, int>, string>();
        private string tableHead = null;//表头
        /// <summary>
        /// Reused as the loop variable throughout openTable. It holds a configured name such as
        /// "_item" in most loops, but a sheet key such as "g_string.item" in the final write-back
        /// loop.
        /// </summary>
        private string tableName = string.Empty;
        public l2e(cfgReader c)
        {
            // One Lua state lives as long as this object, so globals defined by an earlier file
            // are still visible when a later file runs.
            lua = new Lua();
            ee = new ExcelEdit();
            ee.Create();//开启Excel软件
            cfr = c;
        }
        /// <summary>
        /// 打开lua文件目录
        /// </summary>
        /// <param name="path"></param>
        public void openTable(string path)
        {
            // The Lua sources are read as UTF-8 without a byte order mark.
            var utf8WithoutBom = new System.Text.UTF8Encoding(false);
            //文件目录
            DirectoryInfo theFolder = new DirectoryInfo(path);
            if (null == theFolder) return;

            System.IO.FileSystemInfo[] dirInfo = theFolder.GetFileSystemInfos();

            // The workbook path is fixed to the executable's folder and does not depend on the
            // scanned path.
            string excelPath = System.Windows.Forms.Application.StartupPath + "\\tabString.xlsx";

            //创建excel表
            if (!File.Exists(excelPath))
            {
                // Only for a new workbook: each configured table gets its sheet, its own name in
                // cell (1,1) and the key/language headers in row 4. An existing workbook is never
                // re-initialised.
                ee.CreateExcelFile(excelPath);
                ee.Open(excelPath);

                foreach (string tn in cfr.tableNameAndSheetName.Keys)
                {
                    tableName = tn;
                    ee.AddSheet(cfr.tableNameAndSheetName[tableName]);
                    ee.SetCellStr(cfr.tableNameAndSheetName[tableName], 1, 1, tableName);

                    ee.SetCellStr(cfr.tableNameAndSheetName[tableName], 4, 1, "key");
                    ee.SetCellStr(cfr.tableNameAndSheetName[tableName], 4, 2, "简体");
                    ee.SetCellStr(cfr.tableNameAndSheetName[tableName], 4, 3, "英文");
                }
                // The workbook is saved and closed here because Excel2DataTable below reads it
                // again by path.
                ee.Save();
                ee.Close();
            }
            /*统一抓取出所有的表内容*/
            foreach (string tn in cfr.tableNameAndSheetName.Keys)
            {
                tableName = tn;
                DataTable dt = new DataTable();
                // Every sheet is loaded before any Lua file runs, so both language files update
                // the same in-memory rows. Column 0 holds keys, and columns 1 and 2 hold the two
                // languages.
                ee.Excel2DataTable(excelPath, cfr.tableNameAndSheetName[tableName], dt);
                // The sheet key is "g_string." plus the configured name without its first
                // character, so "_item" becomes "g_string.item". The write-back at the end
                // rebuilds the name by prefixing "_", so configured names are expected to start
                // with "_".
                TableName_Excel.Add("g_string." + tableName.Substring(1), dt);
            }

            int languageCol = 0;
            // Subfolders yield null from the FileInfo cast and are skipped, as is every file whose
            // name is not one of the two exact names below.
            for (int i = 0; i < dirInfo.Length; i++)
            {
                FileInfo file = dirInfo[i] as FileInfo;//检查文件的后缀
                /*如果不是文件，类型不匹配，或遍历到的指定id文件后缀对的上*/
                if (null != file)
                {
                    if (file.Name.Equals("tab_string.lua") || file.Name.Equals("tab_string_en.lua"))
                    {
                        // The file name gives the column: tab_string.lua fills "简体" (column 1)
                        // and tab_string_en.lua fills "英文" (column 2).
                        languageCol = file.Name.Equals("tab_string.lua") ? 1 : 2;
                        // The text is decoded as UTF-8 and rewritten in the system default
                        // encoding to a file named "temp" in the working directory. That file is
                        // overwritten for each Lua file and is the one DoFile runs.
                        using (StreamWriter sw = new StreamWriter("temp", false, Encoding.Default))
                        {
                            sw.WriteLine(File.ReadAllText(file.FullName, utf8WithoutBom));
                        }
                        lua.DoFile("temp");//处理掉lua文件的头部，$格式问题
                        foreach (string tn in cfr.tableNameAndSheetName.Keys)
                        {
                            tableName = tn;
                            string kind = cfr.tableNameAndKind[tableName];
                            string sheetName = cfr.tableNameAndSheetName[tableName];
                            string globalTableName = "g_string." + tn.Substring(1);
                            // For a configured name "_item" this looks up the nested global path
                            // g_string.item.
                            LuaTable language_table = lua.GetTable(globalTableName);
                            foreach (DictionaryEntry de in language_table)
                            {
                                string luaValue = "";

                                DataTable dt = TableName_Excel[globalTableName];

                                int ishas = 0;
                                int rows = dt.Rows.Count;
                                int keyIndex = 0;//要更新内容所在的行数

                                string luaKey = de.Key.ToString();
                                var dv = de.Value;
                                int skip = 0;
                                // An entry whose value is a table with no keys is skipped and
                                // creates no row; every other value goes on.
                                if (typeof(LuaTable) == dv.GetType())
                                {
                                    LuaTable t = (LuaTable)dv;
                                    if (t.Keys.Count > 0) { }
                                    else { skip = 1; }
                                }
                                if (skip == 1) continue;

                                // Linear search of column 0 in which the first matching row wins.
                                // Keys are compared as strings, so a numeric Lua key 5 matches a
                                // cell holding "5".
                                for (int r = 0; r < rows; r++)
                                {
                                    if (dt.Rows[r][0].ToString().Equals(luaKey))//遍历excel表找lua中的key
                                    {
                                        keyIndex = r;
                                        ishas = 1;
                                        break;
                                    }
                                }
                                // If the kind is neither "S" nor "T", luaValue stays empty and
                                // that empty text is what gets written.
                                if (ishas == 1)
                                {
                                    // Values are escaped ("\n" becomes the two characters \n) and
                                    // wrapped in quotes. This is the same form written to cells,
                                    // so the comparison below matches unchanged text.
                                    if (kind.Equals("S"))//内容是单一string
                                    {
                                        luaValue = de.Value.ToString();
                                        luaValue = luaValue.Replace("\n", "\\n");
                                        luaValue = "\"" + luaValue + "\"";
                                    }
                                    else if (kind.Equals("T"))//内容是table
                                    {
                                        // In a "T" table a plain string entry is handled exactly
                                        // like an "S" value, and a nested table is turned into a
                                        // quoted list by LuaTable2String.
                                        if (de.Value.GetType() == typeof(string))
                                        {
                                            luaValue = de.Value.ToString();
                                            luaValue = luaValue.Replace("\n", "\\n");
                                            luaValue = "\"" + luaValue + "\"";
                                        }
                                        else
                                        {
                                            luaValue = LuaTable2String((LuaTable)de.Value);
                                        }
                                    }

                                    /*↓查看记录被改变的单元格*/
                                    string oldValue = dt.Rows[keyIndex][languageCol].ToString();
                                    // A difference is only recorded; the cell is still overwritten below.
                                    if (!oldValue.Equals(luaValue))
                                    {
                                        try
                                        {
                                            // Each record uses a fresh single-entry dictionary as
                                            // its key. Dictionary keys compare by reference, so
                                            // recording the same cell twice produces two separate
                                            // entries.
                                            Dictionary<int, int> rc = new Dictionary<int, int>();
                                            rc.Add(keyIndex, languageCol);
                                            Row_Col_SheetName.Add(rc, cfr.tableNameAndSheetName[tableName]);
                                        }
                                        catch (Exception)
                                        {
                                            //不做处理
                                        }
                                    }
                                    /*↑查看记录被改变的单元格*/

                                }
                                else
                                {//excel表中没有找到此lua中的key
                                    // The new row's index equals the old row count: with 10 rows,
                                    // the key lands at index 10. Only the key is set here; the
                                    // language cell is filled below.
                                    keyIndex = rows;//添加行数
                                    dt.Rows.Add(new object[] { luaKey });//添加key
                                    if (kind.Equals("S"))//内容是单一string
                                    {
                                        luaValue = de.Value.ToString();
                                        luaValue = luaValue.Replace("\n", "\\n");
                                        luaValue = "\"" + luaValue + "\"";
                                    }
                                    else if (kind.Equals("T"))//内容是table
                                    {
                                        if (de.Value.GetType() == typeof(string))
                                        {
                                            luaValue = de.Value.ToString();
                                            luaValue = luaValue.Replace("\n", "\\n");
                                            luaValue = "\"" + luaValue + "\"";
                                        }
                                        else
                                        {
                                            luaValue = LuaTable2String((LuaTable)de.Value);
                                        }
                                    }
                                    /*↓查看记录被改变的单元格*/
                                    try
                                    {
                                        // Rows appended for keys missing from the sheet are always
                                        // recorded as changed.
                                        Dictionary<int, int> rc = new Dictionary<int, int>();
                                        rc.Add(keyIndex, languageCol);
                                        Row_Col_SheetName.Add(rc, cfr.tableNameAndSheetName[tableName]);
                                    }
                                    catch (Exception)
                                    {
                                        //不做处理
                                    }
                                    /*↑查看记录被改变的单元格*/
                                }
                                // Every entry that was not skipped reaches this line, so the cell
                                // for this language is overwritten whether or not its text
                                // changed.
                                dt.Rows[keyIndex][languageCol] = luaValue;//添加lua内容
                            }
                        }
                    }
                }
            }
            // The workbook is opened once, every sheet is written, and then it is saved and
            // closed.
            ee.Open(excelPath);
            foreach (string ns in TableName_Excel.Keys)
            {
                tableName = ns;

                // Rebuilds the configured name from the sheet key: "g_string.item" gives "item"
                // after the first dot, then "_item", which must be a key of tableNameAndSheetName.
                string cfgTableName = "_" + tableName.Substring(tableName.IndexOf(".") + 1);

                ee.DataTable2Excel(excelPath, cfr.tableNameAndSheetName[cfgTableName], TableName_Excel[tableName]);
            }
            ee.Save();
            ee.Close();
        }
        /// <summary>
        /// Flattens a Lua table into cell text with one quoted, newline-escaped string per line,
        /// following the table's enumeration order.
        /// </summary>
        public string LuaTable2String(LuaTable lt)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry de in lt)
            {
                // Values that are not strings, such as numbers or nested tables, are left out of
                // the result.
                if (de.Value.GetType() == typeof(string))
                {
                    string s = de.Value.ToString();
                    s = s.Replace("\n", "\\n");
                    // A table {"a", "b\nc"} gives "a", then a line break, then "b\nc" with a
                    // literal backslash-n, each item in quotes and followed by a comma and CRLF,
                    // including the last one.
                    sb.Append("\"" + s + "\",\r\n");
                }
            }
            return sb.ToString();
        }

    }
}

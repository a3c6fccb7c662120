using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;


namespace excel2lua
{
    class e2l
    {
        private ExcelEdit ee;
        private cfgReader cfr;
        private StringBuilder sb = new StringBuilder(); //公共部分

        private StringBuilder sbsc = new StringBuilder();   //简体
        private StringBuilder sben = new StringBuilder();   //英文

        Dictionary<string, string> tableNameAndSheetName = new Dictionary<string, string>();
        public e2l(cfgReader c)
        {
            ee = new ExcelEdit();
            ee.Create();
            cfr = c;
        }

        public static bool IsNumeric(String str)
        {
            if (str == null || str.Length == 0 || str == string.Empty) return false; //if null 
            ASCIIEncoding ascii = new ASCIIEncoding();
            byte[] bytestr = ascii.GetBytes(str);
            foreach (byte c in bytestr)
            {
                if (c < 48 || c > 57)  //ascii 
                {
                    return false;
                }//if
            }//for
            return true;
        }//IsNumeric

        public void openExcel(String path)
        {
            tableNameAndSheetName.Clear();
            ee.Open(path);
            for (int i = 1; i <= ee.wb.Worksheets.Count; ++i)
            {
                String name = ee.wb.Worksheets[i].Name;
                String val = ee.GetCellStr(name, 1, 1);
                foreach (var pair in cfr.tableNameAndKind)
                {
                    if (val.Equals(pair.Key))
                    {
                        tableNameAndSheetName.Add(val, name);
                    }
                }

            }//for

            sb.Append("g_string = {}\r\n");
            foreach (KeyValuePair<string, string> pair in cfr.tableNameAndKind)
            {
                sb.Append("g_string.");
                sb.Append(pair.Key.Substring(1));
                sb.Append(" = {}\t\t--");

                String name = "unknown";
                try
                {
                    name = tableNameAndSheetName[pair.Key];
                }
                catch (Exception) { }

                sb.Append(name);
                sb.Append("\r\n");
            }

            sb.Append("\r\n");
            foreach (KeyValuePair<string, string> pair in cfr.tableNameAndKind)
            {
                sb.Append("local ");
                sb.Append(pair.Key);
                sb.Append(" = g_string.");
                sb.Append(pair.Key.Substring(1));
                sb.Append("\r\n");
            }
            sb.Append("\r\n");
            sb.Append(cfr.keepStr);
            sb.Append("\r\n");
            

            String stem = sb.ToString();
            sbsc.Append(stem);
            sben.Append(stem);

            for (int index = 1; index <= ee.wb.Worksheets.Count; ++index)
            {
                String name = ee.wb.Worksheets[index].Name;
                String val = ee.GetCellStr(name, 1, 1);

                for (int i = 5; i <= ee.rowcount(ee.wb.Worksheets[index].Name); ++i)
                {
                    String cursor = ee.GetCellStr(name, i, 1);
                    if (cursor.Equals("") || cursor.Equals("\"\""))
                        continue;
                    sbsc.Append(val);
                    sben.Append(val);
                    sbsc.Append("[");
                    sben.Append("[");

                    if (!IsNumeric(cursor))
                    {
                        sbsc.Append("\"");
                        sben.Append("\"");
                    }
                    sbsc.Append(cursor);
                    sben.Append(cursor);
                    if (!IsNumeric(cursor))
                    {
                        sbsc.Append("\"");
                        sben.Append("\"");
                    }
                    sbsc.Append("] = ");
                    sben.Append("] = ");

                    try
                    {
                        if (
                            cfr.tableNameAndKind.Keys.Contains(val) 
                            )
                        {
                            if (cfr.tableNameAndKind[val].Equals("S"))
                            {
                                sbsc.Append("\"");
                                sben.Append("\"");
                                String sc = ee.GetCellStr(name, i, 2);
                                String en = ee.GetCellStr(name, i, 3);

                                sc = sc.Replace("\"", "");
                                en = en.Replace("\"", "");



                                sbsc.Append(sc);
                                sben.Append(en);
                                sbsc.Append("\"\r\n");
                                sben.Append("\"\r\n");
                            }
                            else if (cfr.tableNameAndKind[val].Equals("T"))
                            {
                                sbsc.Append("{");
                                sben.Append("{");

                                sbsc.Append(ee.GetCellStr(name, i, 2));
                                sben.Append(ee.GetCellStr(name, i, 3));

                                sbsc.Append("}\r\n");
                                sben.Append("}\r\n");
                            }
                        }
                    }
                    catch
                    {

                    }


                    UTF8Encoding utf8WithoutBom = new System.Text.UTF8Encoding(false);

                    StreamWriter sw = new StreamWriter("tab_string_sc.lua", false, utf8WithoutBom);
                    sw.WriteLine(sbsc.ToString());
                    sw.Close();
                    StreamWriter swen = new StreamWriter("tab_string_en.lua", false, utf8WithoutBom);
                    swen.WriteLine(sben.ToString());
                    swen.Close();
                }

            }

        }//openExcel

        public void closeExcel()
        {
            ee.Close();
        }

    }
}

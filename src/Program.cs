/*
 * Picks the direction from its one argument: an existing folder is read as Lua tables and turned
 * into the workbook through l2e.openTable, and any other path is handed to e2l as a workbook, with
 * openExcel then closeExcel. Both are given a new cfgReader, and the return value is 1 with a
 * usage line when no argument is given, otherwise 0.
 */
using System;
using System.IO;

namespace excel2lua
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: excel2lua.exe <folder with tab_string.lua and tab_string_en.lua> | <workbook.xlsx>");
                return 1;
            }
            cfgReader cfr = new cfgReader();
            if (Directory.Exists(args[0]))
            {
                new l2e(cfr).openTable(args[0]);
            }
            else
            {
                e2l e = new e2l(cfr);
                e.openExcel(args[0]);
                e.closeExcel();
            }
            return 0;
        }
    }
}

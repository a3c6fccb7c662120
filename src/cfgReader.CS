using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace excel2lua
{
    class cfgReader
    {
        public Dictionary<string, string> tableNameAndKind = new Dictionary<string, string>();
        public Dictionary<string, string> tableNameAndSheetName = new Dictionary<string, string>();
        private string cfgPath = "tab_string.cfg";
        private int index = 10;
        public string keepStr = "";

        public cfgReader()
        {
            StreamReader streamReader = new StreamReader(cfgPath);
            String readToEnd = streamReader.ReadToEnd();
            streamReader.Close();

            String kindNameSheetNameText = readToEnd.Substring(0, readToEnd.IndexOf("=")).Trim();
            keepStr = readToEnd.Substring(readToEnd.LastIndexOf("=====") + 5).Trim();

            String[] kindNameSheetNameList = kindNameSheetNameText.Split('\n');
            for (int i = 0; i < kindNameSheetNameList.Length; i++)
            {
                int oneIndex = kindNameSheetNameList[i].IndexOf(" ");
                int twoIndex = kindNameSheetNameList[i].IndexOf(" ", oneIndex + 1);
                String kindStr = kindNameSheetNameList[i].Substring(1, oneIndex).Trim();
                String tableNameStr = kindNameSheetNameList[i].Substring(oneIndex + 1, twoIndex - oneIndex).Trim();
                String sheetNameStr = kindNameSheetNameList[i].Substring(twoIndex + 1).Trim();
                
                if (sheetNameStr.Equals(""))
                {
                    sheetNameStr = "未知" + index.ToString();
                    index++;
                }//if

                tableNameAndKind.Add(tableNameStr, kindStr);
                tableNameAndSheetName.Add(tableNameStr, sheetNameStr);
            }//for
            

        }

        public static byte[] ObjectToBytes(Object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);

                return ms.GetBuffer();
            }
        }

        public static string GetUTF8String(byte[] buffer)
        {
            if (buffer == null)
                return null;

            if (buffer.Length <= 3)
                return Encoding.UTF8.GetString(buffer);

            byte[] bomBuffer = new byte[] { 0xef, 0xbb, 0xbf };

            // BOM
            if (buffer[0] == bomBuffer[0]
                && buffer[1] == bomBuffer[1]
                && buffer[2] == bomBuffer[2])
                return new UTF8Encoding(false).GetString(buffer, 3, buffer.Length - 3);

            return Encoding.UTF8.GetString(buffer);
        }
    }
}

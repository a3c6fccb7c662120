// Stand-in for LuaInterface, which no registry serves: the members l2e calls, handing on to NLua.
using System.Collections;
using System.Text;

namespace LuaInterface
{
    public class Lua
    {
        private readonly NLua.Lua lua = new NLua.Lua();

        public Lua()
        {
            lua.State.Encoding = Encoding.Default;
        }

        public void DoFile(string path)
        {
            lua.DoFile(path);
        }

        public LuaTable GetTable(string fullPath)
        {
            return (LuaTable)LuaTable.Wrap(lua.GetTable(fullPath));
        }
    }

    /// <summary>Enumerates DictionaryEntry, with nested tables as LuaInterface.LuaTable.</summary>
    public class LuaTable : IEnumerable
    {
        private readonly NLua.LuaTable table;

        private LuaTable(NLua.LuaTable table)
        {
            this.table = table;
        }

        internal static object Wrap(object value)
        {
            NLua.LuaTable t = value as NLua.LuaTable;
            return t == null ? value : new LuaTable(t);
        }

        public ICollection Keys
        {
            get { return table.Keys; }
        }

        public IEnumerator GetEnumerator()
        {
            IDictionaryEnumerator e = table.GetEnumerator();
            while (e.MoveNext())
            {
                yield return new DictionaryEntry(e.Key, Wrap(e.Value));
            }
        }
    }
}

// Stand-in for the data-collection service, a server that can't be had here: each post is written
// as one line to standard output, the key first, then every public field and property of the record.
using System;
using System.Linq;
using System.Reflection;

namespace ZALRELIN.UI.DataCollectUtil
{
    public class CollectDataBase
    {
    }

    public static class DataCollectManager
    {
        public static void PostStreamData(string key, CollectDataBase data)
        {
            Type type = data.GetType();
            var values = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + f.GetValue(data))
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => p.Name + "=" + p.GetValue(data, null)));
            Console.WriteLine(key + ": " + string.Join(", ", values));
        }
    }
}

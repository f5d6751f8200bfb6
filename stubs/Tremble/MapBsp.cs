// Stand-in for TinyGoose Tremble (not Tremble): a parsed Quake .map: its entities and their key/values (brushes are skipped).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TinyGoose.Tremble
{
    public class BspEntity
    {
        private readonly Dictionary<string, string> _values = new();

        public string this[string key]
        {
            get => _values.TryGetValue(key, out string value) ? value : null;
            internal set => _values[key] = value;
        }

        public string GetClassname() => this["classname"];

        public string GetString(string key, string defaultValue = null) => _values.TryGetValue(key, out string value) ? value : defaultValue;
    }

    public class MapBsp
    {
        public List<BspEntity> Entities { get; } = new();

        internal static MapBsp Parse(string text)
        {
            var map = new MapBsp();
            BspEntity entity = null;
            int depth = 0;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
                    continue;
                if (line == "{")
                {
                    if (depth++ == 0)
                        map.Entities.Add(entity = new BspEntity());
                }
                else if (line == "}")
                {
                    if (--depth < 0)
                        throw new FormatException("Unbalanced '}' in map");
                }
                else if (depth == 1 && line[0] == '"')
                    ReadKeyValue(line, entity);
                else if (depth <= 1)
                    throw new FormatException($"Unexpected line in map: {line}");
            }
            if (depth != 0)
                throw new FormatException("Unclosed '{' in map");
            return map;
        }

        private static void ReadKeyValue(string line, BspEntity entity)
        {
            var parts = Regex.Matches(line, "\"((?>(?:\\\\\"|[^\"])*))\"").Select(m => m.Groups[1].Value.Replace("\\\"", "\"")).ToList();
            if (parts.Count != 2)
                throw new FormatException($"Bad key/value line in map: {line}");
            entity[parts[0]] = parts[1];
        }
    }
}

// Stand-in for TinyGoose Tremble (not Tremble): a parsed Quake .map: its entities, their key/values and their brushes as raw text.
using System;
using System.Collections.Generic;
using System.Text;

namespace TinyGoose.Tremble
{
    public class BspEntity
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public List<string> Brushes { get; } = new List<string>();

        public string this[string key]
        {
            get => _values.TryGetValue(key, out string value) ? value : null;
            internal set => _values[key] = value;
        }

        public string GetClassname() => this["classname"];

        public bool TryGetString(string key, out string value) => _values.TryGetValue(key, out value);

        public string GetString(string key, string defaultValue = null) => _values.TryGetValue(key, out string value) ? value : defaultValue;
    }

    public class MapBsp
    {
        public List<BspEntity> Entities { get; } = new List<BspEntity>();

        internal static MapBsp Parse(string text)
        {
            var map = new MapBsp();
            BspEntity entity = null;
            StringBuilder brush = null;
            int depth = 0;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line == "{")
                {
                    if (depth == 0)
                    {
                        entity = new BspEntity();
                        map.Entities.Add(entity);
                    }
                    else if (depth == 1)
                    {
                        brush = new StringBuilder();
                    }
                    else
                    {
                        brush.AppendLine(line);
                    }

                    depth++;
                }
                else if (line == "}")
                {
                    depth--;
                    if (depth < 0)
                    {
                        throw new FormatException("Unbalanced '}' in map");
                    }

                    if (depth == 1)
                    {
                        entity.Brushes.Add(brush.ToString());
                    }
                    else if (depth > 1)
                    {
                        brush.AppendLine(line);
                    }
                }
                else if (depth == 1 && line[0] == '"')
                {
                    ReadKeyValue(line, entity);
                }
                else if (depth > 1)
                {
                    brush.AppendLine(line);
                }
                else
                {
                    throw new FormatException($"Unexpected line in map: {line}");
                }
            }

            if (depth != 0)
            {
                throw new FormatException("Unclosed '{' in map");
            }

            return map;
        }

        private static void ReadKeyValue(string line, BspEntity entity)
        {
            var parts = new List<string>();
            var token = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (!quoted)
                {
                    if (c == '"')
                    {
                        quoted = true;
                        token.Clear();
                    }
                }
                else if (c == '\\' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    token.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                    parts.Add(token.ToString());
                }
                else
                {
                    token.Append(c);
                }
            }

            if (parts.Count != 2)
            {
                throw new FormatException($"Bad key/value line in map: {line}");
            }

            entity[parts[0]] = parts[1];
        }
    }
}

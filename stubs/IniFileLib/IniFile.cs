// Stand-in for the in-house IniFileLib: an INI file read into memory; every write that changes it rewrites the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IniFileLib
{
    public class IniFile
    {
        private readonly string FileName;
        private readonly Dictionary<string, IniSection> Sections = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            FileName = path;
            if (!File.Exists(path)) return;
            IniSection sec = this[""];
            foreach (string raw in File.ReadAllLines(path, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    sec = this[line.Substring(1, line.Length - 2)];
                else if (line.IndexOf('=') > 0 && !line.StartsWith(";"))
                    sec.Keys[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public IniSection this[string section]
        {
            get
            {
                IniSection sec;
                if (!Sections.TryGetValue(section, out sec))
                {
                    sec = new IniSection(this, section);
                    Sections.Add(section, sec);
                }
                return sec;
            }
        }

        internal void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IniSection sec in Sections.Values)
            {
                if (sec.Keys.Count == 0) continue;
                if (sec.Name != "") sb.AppendLine("[" + sec.Name + "]");
                foreach (KeyValuePair<string, string> kv in sec.Keys) sb.AppendLine(kv.Key + "=" + kv.Value);
            }
            File.WriteAllText(FileName, sb.ToString(), Encoding.Default);
        }
    }

    public class IniSection
    {
        private readonly IniFile Ini;
        internal readonly string Name;
        internal readonly Dictionary<string, string> Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal IniSection(IniFile ini, string name)
        {
            Ini = ini;
            Name = name;
        }

        // create: a key that is missing is written (with the default when read)
        public string this[bool create, string key, string def]
        {
            get
            {
                string v;
                if (Keys.TryGetValue(key, out v)) return v;
                if (create)
                {
                    Keys[key] = def;
                    Ini.Save();
                }
                return def;
            }
            set
            {
                string old;
                if (Keys.TryGetValue(key, out old) ? old == value : !create) return;   // unchanged: the file stays as it is
                Keys[key] = value;
                Ini.Save();
            }
        }
    }
}

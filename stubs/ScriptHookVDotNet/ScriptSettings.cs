// Stand-in for ScriptHookVDotNet v3's INI settings, not the real one: reading and writing are handed
// on to the ini-parser-netstandard package.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace GTA
{
    public sealed class ScriptSettings
    {
        static readonly Encoding Utf8 = new UTF8Encoding(false);
        readonly string path;
        readonly IniData data;

        ScriptSettings(string path, IniData data)
        {
            this.path = path;
            this.data = data;
        }

        /// <summary>Reads the INI at path; a missing file gives empty settings.</summary>
        public static ScriptSettings Load(string path) =>
            new ScriptSettings(path, File.Exists(path) ? new FileIniDataParser().ReadFile(path, Utf8) : new IniData());

        /// <summary>The key's value, or defaultValue where the key is missing or its value does not convert.</summary>
        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string text = data[section]?[name];
            if (text == null) return defaultValue;
            try
            {
                return (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            data.Sections.AddSection(section);
            data[section][name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save() => new FileIniDataParser().WriteFile(path, data, Utf8);
    }
}

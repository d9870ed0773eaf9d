// Stand-in for BepInEx's configuration: a .cfg file of [Section] headers and "Key = value" lines,
// each with its description as a comment above it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly List<Setting> _settings = new List<Setting>();

        /// <summary>
        /// Reads the file if it exists; saveOnInit writes it at once, creating it when missing.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Read();
            }

            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>
        /// Returns the value saved in the file where there is one, else the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            Setting setting = _settings.FirstOrDefault(s => s.Section == section && s.Key == key);
            if (setting == null)
            {
                setting = new Setting { Section = section, Key = key };
                _settings.Add(setting);
            }

            setting.Description = description;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, setting, defaultValue);
            if (SaveOnConfigSet)
            {
                Save();
            }

            return entry;
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, Setting> section in _settings.GroupBy(s => s.Section))
            {
                text.Append('[').Append(section.Key).Append("]\n\n");
                foreach (Setting setting in section)
                {
                    // Unlike BepInEx, which also writes comment lines giving each setting's type
                    // and default value, this stub writes only the description above each key.
                    if (!string.IsNullOrEmpty(setting.Description))
                    {
                        text.Append("## ").Append(setting.Description).Append('\n');
                    }

                    text.Append(setting.Key).Append(" = ").Append(setting.Value).Append("\n\n");
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        void Read()
        {
            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _settings.Add(new Setting
                    {
                        Section = section,
                        Key = line.Substring(0, equals).Trim(),
                        Value = line.Substring(equals + 1).Trim()
                    });
                }
            }
        }

        internal sealed class Setting
        {
            public string Section;
            public string Key;
            public string Value;
            public string Description;
        }
    }

    public sealed class ConfigEntry<T>
    {
        readonly ConfigFile _file;
        readonly ConfigFile.Setting _setting;
        T _value;

        internal ConfigEntry(ConfigFile file, ConfigFile.Setting setting, T defaultValue)
        {
            _file = file;
            _setting = setting;
            _value = defaultValue;

            // A value that does not parse falls back to the default.
            try
            {
                if (setting.Value != null)
                {
                    _value = (T)Convert.ChangeType(setting.Value, typeof(T), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException)
            {
            }

            setting.Value = Convert.ToString(_value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Setting the value saves the file, unless the file's SaveOnConfigSet is off.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                _setting.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (_file.SaveOnConfigSet)
                {
                    _file.Save();
                }
            }
        }
    }

    public struct KeyboardShortcut
    {
        readonly KeyCode _mainKey;
        readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _mainKey = mainKey;
            _modifiers = modifiers;
        }

        /// <summary>
        /// True in the frame the main key goes down while every modifier is held.
        /// </summary>
        public bool IsDown()
        {
            // Unlike BepInEx, whose check also fails when other modifier keys are held, this stub
            // ignores keys that are not listed.
            return Input.GetKeyDown(_mainKey) && (_modifiers ?? new KeyCode[0]).All(Input.GetKey);
        }
    }
}

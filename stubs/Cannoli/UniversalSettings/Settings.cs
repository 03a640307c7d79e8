// Stand-in for Cannoli.UniversalSettings (the Cannoli UI framework's settings store, which no
// registry serves): values kept in one JSON file in the user's local application data.
using System;
using System.IO;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Cannoli.UniversalSettings
{
    /// <summary>
    /// Application settings by key, or by section and key. Values are stored as JSON (enums as
    /// their names) and read back converted to the asked type; a missing or unconvertible value
    /// gives the default. Changes reach the file on Save.
    /// </summary>
    public static class Settings
    {
        private static readonly object Lock = new object();
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });
        private static JObject _values;

        /// <summary>
        /// The settings file: Garrolor\UniversalUpdater\Settings.json under local application data.
        /// </summary>
        private static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garrolor", "UniversalUpdater", "Settings.json");

        private static JObject Values
        {
            get
            {
                if (_values != null)
                    return _values;
                try
                {
                    _values = File.Exists(FileName) ? JObject.Parse(File.ReadAllText(FileName)) : new JObject();
                }
                catch (Exception)
                {
                    _values = new JObject();
                }
                return _values;
            }
        }

        public static T Get<T>(string i_Key, T i_DefaultValue)
        {
            lock (Lock)
                return Convert(Values[i_Key], i_DefaultValue);
        }

        public static T Get<T>(string i_Section, string i_Key, T i_DefaultValue)
        {
            lock (Lock)
                return Convert((Values[i_Section] as JObject)?[i_Key], i_DefaultValue);
        }

        /// <summary>
        /// The member's name is the key: Get(() => Width, 800) reads "Width".
        /// </summary>
        public static T Get<T>(Expression<Func<T>> i_Property, T i_DefaultValue) => Get(MemberName(i_Property), i_DefaultValue);

        public static void Set<T>(string i_Key, T i_Value)
        {
            lock (Lock)
                Values[i_Key] = ToToken(i_Value);
        }

        public static void Set<T>(string i_Section, string i_Key, T i_Value)
        {
            lock (Lock)
            {
                if (!(Values[i_Section] is JObject section))
                    Values[i_Section] = section = new JObject();
                section[i_Key] = ToToken(i_Value);
            }
        }

        /// <summary>
        /// Stores the member's current value under its name: Set(() => Width).
        /// </summary>
        public static void Set<T>(Expression<Func<T>> i_Property) => Set(MemberName(i_Property), i_Property.Compile()());

        public static void Remove(string i_Section, string i_Key)
        {
            lock (Lock)
                (Values[i_Section] as JObject)?.Remove(i_Key);
        }

        public static void Save()
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                File.WriteAllText(FileName, Values.ToString());
            }
        }

        private static JToken ToToken<T>(T i_Value) => i_Value == null ? JValue.CreateNull() : JToken.FromObject(i_Value, Serializer);

        private static T Convert<T>(JToken i_Token, T i_DefaultValue)
        {
            if (i_Token == null || i_Token.Type == JTokenType.Null)
                return i_DefaultValue;
            try
            {
                return i_Token.ToObject<T>(Serializer);
            }
            catch (Exception)
            {
                return i_DefaultValue;
            }
        }

        private static string MemberName<T>(Expression<Func<T>> i_Property) =>
            ((i_Property.Body as UnaryExpression)?.Operand as MemberExpression ?? (MemberExpression)i_Property.Body).Member.Name;
    }
}

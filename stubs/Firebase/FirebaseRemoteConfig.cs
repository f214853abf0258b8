// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): nothing is ever fetched, so every value is the default the game set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        private readonly object m_Value;

        internal ConfigValue(object value)
        {
            m_Value = value;
        }

        /// <summary>The value as text: "" when unset, numbers in invariant form, booleans as true/false.</summary>
        public string StringValue
        {
            get
            {
                if (m_Value == null) return string.Empty;
                if (m_Value is bool) return (bool)m_Value ? "true" : "false";
                IFormattable formattable = m_Value as IFormattable;
                return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : m_Value.ToString();
            }
        }

        /// <summary>The value as a whole number; 0 when unset or not a number.</summary>
        public long LongValue
        {
            get
            {
                if (m_Value == null) return 0;
                if (m_Value is bool) return (bool)m_Value ? 1 : 0;
                if (m_Value is string)
                {
                    long whole;
                    if (long.TryParse((string)m_Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)) return whole;
                    double real;
                    if (double.TryParse((string)m_Value, NumberStyles.Float, CultureInfo.InvariantCulture, out real)) return (long)real;
                    return 0;
                }
                try
                {
                    return Convert.ToInt64(m_Value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
    }

    public static class FirebaseRemoteConfig
    {
        private static readonly Dictionary<string, object> s_Defaults = new Dictionary<string, object>();

        /// <summary>Replaces the defaults with the given ones.</summary>
        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            s_Defaults.Clear();
            if (defaults == null) return;
            foreach (KeyValuePair<string, object> pair in defaults) s_Defaults[pair.Key] = pair.Value;
        }

        /// <summary>An already completed fetch that brings nothing new.</summary>
        public static Task FetchAsync()
        {
            Debug.Log("Firebase Remote Config: fetched (no remote values; the defaults stay)");
            return Task.CompletedTask;
        }

        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            return FetchAsync();
        }

        /// <summary>Activates the (empty) fetched config; the values stay the defaults.</summary>
        public static bool ActivateFetched()
        {
            return true;
        }

        public static ConfigValue GetValue(string key)
        {
            object value;
            s_Defaults.TryGetValue(key, out value);
            return new ConfigValue(value);
        }
    }
}

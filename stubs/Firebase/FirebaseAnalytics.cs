// Stand-in for Firebase Analytics (Firebase.Analytics): every event, user property and screen prints one line.
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly string Value;

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = "\"" + parameterValue + "\"";
        }

        public Parameter(string parameterName, long parameterValue)
        {
            Name = parameterName;
            Value = parameterValue.ToString(CultureInfo.InvariantCulture);
        }

        public Parameter(string parameterName, double parameterValue)
        {
            Name = parameterName;
            Value = parameterValue.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        /// <summary>
        /// No event or parameter name is checked here, whereas the real SDK drops events whose
        /// names break its rules, such as names longer than 40 characters or not starting with a
        /// letter.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            StringBuilder line = new StringBuilder("Firebase Analytics event: ").Append(name);
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters)
                {
                    if (parameter != null) line.Append(' ').Append(parameter.Name).Append('=').Append(parameter.Value);
                }
            }
            Debug.Log(line.ToString());
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("Firebase Analytics user property: " + name + "=\"" + property + "\"");
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Debug.Log("Firebase Analytics screen: " + screenName + (string.IsNullOrEmpty(screenClass) ? string.Empty : " (" + screenClass + ")"));
        }
    }
}

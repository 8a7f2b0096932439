/*
 * Text typed into the console becomes a call to a method marked with DevCommandAttribute. The
 * first read of Instance builds the one DevCon, whose constructor scans every type of its own
 * assembly and files each marked method under its command name. Execute splits a line into words,
 * looks up the method, converts the remaining words with Parse and DefaultOf, and then either
 * reports the problem or invokes the method. LogDevCon adds each report to entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MiteVik
{
    /// <summary>
    /// The developer console: runs the [DevCommand] methods by their command name with the words
    /// typed after it as arguments, and keeps what it reports as entries. A wrong name or argument
    /// is reported, not thrown.
    /// </summary>
    public class DevCon
    {
        /// <summary>
        /// What happens when a command's arguments cannot be read: FailWithError reports it and
        /// does not run the command; CallAnyway runs it with each parameter's default (a string[]
        /// parameter gets null).
        /// </summary>
        public enum CastErrorType
        {
            FailWithError,
            CallAnyway
        }

        private static DevCon instance;

        public static DevCon Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DevCon();
                }
                return instance;
            }
        }

        public readonly List<DevConEntry> entries = new List<DevConEntry>();

        /// <summary>
        /// Maps a command name to its method and attribute; lookups ignore case, so "Spawn" and
        /// "spawn" are the same command.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<MethodInfo, DevCommandAttribute>> commands =
            new Dictionary<string, KeyValuePair<MethodInfo, DevCommandAttribute>>(StringComparer.OrdinalIgnoreCase);

        private DevCon()
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            foreach (Type type in typeof(DevCon).Assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(flags))
                {
                    var attribute = method.GetCustomAttribute<DevCommandAttribute>();
                    if (attribute != null)
                    {
                        // A second method with the same name, in any case, overwrites the first,
                        // and which one wins depends on the order GetTypes and GetMethods return
                        // them.
                        commands[attribute.Command] = new KeyValuePair<MethodInfo, DevCommandAttribute>(method, attribute);
                    }
                }
            }
        }

        public void Log(string message)
        {
            LogDevCon(message, LogType.Log);
        }

        public static void LogDevCon(string message, LogType type)
        {
            // Log is white, Warning yellow, and every other type (Error, Assert, Exception) red.
            Color color = type == LogType.Log ? Color.white : type == LogType.Warning ? Color.yellow : Color.red;
            // Only Exception entries carry a trace, and it is the trace of this logging call, not
            // of the exception that was caught.
            string stackTrace = type == LogType.Exception ? Environment.StackTrace : null;
            Instance.entries.Add(new DevConEntry(message, type.ToString(), stackTrace, color));
            Debug.Log("DevCon: " + message);
        }

        /// <summary>
        /// "help" lists the commands with their help text.
        /// </summary>
        public void Execute(string line)
        {
            // A null separator splits on any whitespace and RemoveEmptyEntries drops the gaps, so
            // "  give  5 " becomes ["give", "5"] and a blank line gives no words.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            // This is checked before the lookup, so a command registered as "help" can never run.
            if (string.Equals(words[0], "help", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var entry in commands.Values)
                {
                    Log(entry.Value.Command + " - " + entry.Value.Help);
                }
                return;
            }

            KeyValuePair<MethodInfo, DevCommandAttribute> command;
            if (!commands.TryGetValue(words[0], out command))
            {
                LogDevCon("Unknown command: " + words[0], LogType.Error);
                return;
            }

            MethodInfo method = command.Key;
            DevCommandAttribute attribute = command.Value;
            string[] arguments = words.Skip(1).ToArray();
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            string error = null;

            // A sole string[] parameter receives all remaining words as they are, with no count
            // check or conversion.
            if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string[]))
            {
                // The words are handed over as they are; none means null.
                if (arguments.Length > 0)
                {
                    values[0] = arguments;
                }
                else
                {
                    error = "arguments expected";
                }
            }
            else
            {
                // Extra words are an error, but the loop below still converts the first
                // parameters.Length of them.
                if (arguments.Length > parameters.Length)
                {
                    error = parameters.Length + " argument(s) expected";
                }
                for (int i = 0; i < parameters.Length; i++)
                {
                    ParameterInfo parameter = parameters[i];
                    if (i < arguments.Length)
                    {
                        values[i] = Parse(arguments[i], parameter.ParameterType);
                        if (values[i] == null)
                        {
                            // The ?? keeps the first error, so only the earliest problem is
                            // reported.
                            error = error ?? "'" + arguments[i] + "' is not a " + parameter.ParameterType.Name;
                        }
                    }
                    else if (!parameter.HasDefaultValue)
                    {
                        error = error ?? parameter.Name + " missing";
                    }

                    if (values[i] == null)
                    {
                        // Every slot still null gets the declared default, or else zero for value
                        // types and null for reference types. Example: for Foo(int n, float f =
                        // 1.5f) and the line "foo x", Parse fails, so n becomes 0 and f becomes
                        // 1.5, and under FailWithError the report reads "foo: 'x' is not a Int32.
                        // " followed by the help text.
                        values[i] = parameter.HasDefaultValue ? parameter.DefaultValue : DefaultOf(parameter.ParameterType);
                    }
                }
            }

            // Under CallAnyway the error is dropped and the command runs with the filled-in
            // values.
            if (error != null && attribute.ErrorType == CastErrorType.FailWithError)
            {
                LogDevCon(attribute.Command + ": " + error + ". " + attribute.Help, LogType.Error);
                return;
            }

            try
            {
                // Instance commands run on a fresh object made with the declaring type's
                // parameterless constructor, so no instance state carries over between calls.
                object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
                method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                // Exceptions thrown by the command, or by the target's constructor through
                // Activator.CreateInstance, arrive wrapped in TargetInvocationException, and the
                // entry shows only the inner message.
                LogDevCon(attribute.Command + ": " + e.InnerException.Message, LogType.Exception);
            }
        }

        private static object Parse(string text, Type type)
        {
            try
            {
                // The invariant culture makes "1.5" read as one and a half, whatever the machine's
                // locale.
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return null;
            }
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}

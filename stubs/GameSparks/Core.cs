// Stand-in for the GameSparks SDK core (GameSparks.Core): GS, the connection to the backend, and GSData, the JSON
// data that requests and responses carry. The backend can't be reached from here: GS is never available or
// authenticated, and every request is answered with a timeout error (see GSTypedRequest).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GameSparks.Core
{
    public static class GS
    {
        public static GSInstance Instance { get; } = new GSInstance();

        // Raised when availability changes; it never does, as the backend is never reached.
        public static Action<bool> GameSparksAvailable;

        public static bool Authenticated => false;

        public static void Disconnect()
        {
        }
    }

    public class GSInstance
    {
        // A new connection attempt: it can't reach the backend either.
        public void Reconnect()
        {
        }

        public void Reset()
        {
        }
    }

    // A JSON object: values are strings, numbers (long or double), booleans, lists and nested objects.
    public class GSData
    {
        public GSData() : this(new Dictionary<string, object>()) { }

        public GSData(IDictionary<string, object> data)
        {
            BaseData = data;
        }

        public IDictionary<string, object> BaseData { get; }

        public string JSON => JsonSerializer.Serialize(BaseData);

        public string GetString(string name) => BaseData.TryGetValue(name, out object v) ? v as string : null;

        public int? GetInt(string name) => GetNumber(name) is double d ? (int)d : (int?)null;

        public long? GetLong(string name) => GetNumber(name) is double d ? (long)d : (long?)null;

        public double? GetNumber(string name) => BaseData.TryGetValue(name, out object v) ? ToNumber(v) : null;

        public bool? GetBoolean(string name) => BaseData.TryGetValue(name, out object v) && v is bool b ? b : (bool?)null;

        public GSData GetGSData(string name) => BaseData.TryGetValue(name, out object v) && v is IDictionary<string, object> d ? new GSData(d) : null;

        public List<GSData> GetGSDataList(string name) => GetList(name)?.OfType<IDictionary<string, object>>().Select(d => new GSData(d)).ToList();

        public List<int> GetIntList(string name) => GetList(name)?.Cast<object>().Select(ToNumber).Where(n => n != null).Select(n => (int)n.Value).ToList();

        IList GetList(string name) => BaseData.TryGetValue(name, out object v) ? v as IList : null;

        static double? ToNumber(object v) => v switch
        {
            long l => l,
            int i => i,
            double d => d,
            float f => f,
            _ => null,
        };

        // Turns parsed JSON into the dictionaries, lists and values GSData holds.
        internal static object FromJson(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value)),
            JsonValueKind.Array => e.EnumerateArray().Select(FromJson).ToList(),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.TryGetInt64(out long l) ? l : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null,
        };

        internal static IDictionary<string, object> Parse(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            return (IDictionary<string, object>)FromJson(doc.RootElement);
        }

        // The form a value takes inside a GSData: GSData and lists of GSData become plain objects and lists.
        internal static object Plain(object value) => value switch
        {
            GSData d => d.BaseData,
            string s => s,
            IEnumerable<GSData> list => list.Select(d => (object)d.BaseData).ToList(),
            IEnumerable list => list.Cast<object>().Select(Plain).ToList(),
            _ => value,
        };
    }

    // A GSData a client builds to send.
    public class GSRequestData : GSData
    {
        public GSRequestData() { }

        public GSRequestData(string json) : base(Parse(json)) { }

        public GSRequestData AddString(string name, string value) => Add(name, value);

        public GSRequestData AddNumber(string name, long value) => Add(name, value);

        public GSRequestData AddNumber(string name, double value) => Add(name, value);

        public GSRequestData AddBoolean(string name, bool value) => Add(name, value);

        public GSRequestData AddNumberList(string name, List<int> value) => Add(name, value);

        public GSRequestData AddObjectList(string name, List<GSData> value) => Add(name, value);

        GSRequestData Add(string name, object value)
        {
            BaseData[name] = Plain(value);
            return this;
        }
    }

    // A list of typed entries read from a response.
    public class GSEnumerable<T> : IEnumerable<T>
    {
        readonly List<T> items;

        public GSEnumerable(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace GameSparks.Platforms
{
    // A timer the SDK's platform layer ticks; the client only extends it (IControlledTimer).
    public interface IGameSparksTimer
    {
    }
}

// Stand-in for the LitJson library's JsonData (library not available here): one JSON value -- object, array,
// string, int, long, double or bool -- with the indexers, Count, Keys, casts and IDictionary view the scripts use.
// A JSON null is held as a null reference.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
	public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

	public class JsonData : IDictionary
	{
		JsonType type;
		object value;
		OrderedDictionary<string, JsonData> obj;
		List<JsonData> list;

		public JsonData() { }
		public JsonData(bool v) { type = JsonType.Boolean; value = v; }
		public JsonData(int v) { type = JsonType.Int; value = v; }
		public JsonData(long v) { type = JsonType.Long; value = v; }
		public JsonData(double v) { type = JsonType.Double; value = v; }
		public JsonData(string v) { type = JsonType.String; value = v; }
		internal JsonData(JsonType container) { if (container == JsonType.Object) Obj(); else List(); }

		public JsonType GetJsonType() { return type; }
		public bool IsObject { get { return type == JsonType.Object; } }

		OrderedDictionary<string, JsonData> Obj()
		{
			if (type == JsonType.None) { type = JsonType.Object; obj = new OrderedDictionary<string, JsonData>(); }
			if (type != JsonType.Object) throw new InvalidOperationException("JsonData is not an object but " + type);
			return obj;
		}

		List<JsonData> List()
		{
			if (type == JsonType.None) { type = JsonType.Array; list = new List<JsonData>(); }
			if (type != JsonType.Array) throw new InvalidOperationException("JsonData is not an array but " + type);
			return list;
		}

		// Missing key: KeyNotFoundException.
		public JsonData this[string key] { get { return Obj()[key]; } set { Obj()[key] = value; } }
		public JsonData this[int index] { get { return List()[index]; } set { List()[index] = value; } }

		public int Count { get { return type == JsonType.Array ? List().Count : Obj().Count; } }
		public ICollection<string> Keys { get { return Obj().Keys; } }
		public int Add(JsonData item) { List().Add(item); return list.Count - 1; }

		public static implicit operator JsonData(bool v) { return new JsonData(v); }
		public static implicit operator JsonData(int v) { return new JsonData(v); }
		public static implicit operator JsonData(long v) { return new JsonData(v); }
		public static implicit operator JsonData(double v) { return new JsonData(v); }
		public static implicit operator JsonData(string v) { return new JsonData(v); }

		object Number(string to)
		{
			if (type == JsonType.Int || type == JsonType.Long || type == JsonType.Double) return value;
			throw new InvalidCastException("JsonData of type " + type + " cannot be cast to " + to);
		}
		public static explicit operator int(JsonData d) { return Convert.ToInt32(d.Number("int")); }
		public static explicit operator long(JsonData d) { return Convert.ToInt64(d.Number("long")); }
		public static explicit operator double(JsonData d) { return Convert.ToDouble(d.Number("double")); }
		public static explicit operator bool(JsonData d)
		{
			if (d.type != JsonType.Boolean) throw new InvalidCastException("JsonData of type " + d.type + " cannot be cast to bool");
			return (bool)d.value;
		}
		public static explicit operator string(JsonData d)
		{
			if (d == null) return null;
			if (d.type != JsonType.String) throw new InvalidCastException("JsonData of type " + d.type + " cannot be cast to string");
			return (string)d.value;
		}

		public override string ToString()
		{
			switch (type)
			{
				case JsonType.None: return string.Empty;
				case JsonType.Object:
				case JsonType.Array: return ToJson();
				default: return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		public string ToJson() { return JsonMapper.Write(this); }

		internal object Value { get { return value; } }
		internal IEnumerable<KeyValuePair<string, JsonData>> Members { get { return Obj(); } }
		internal IEnumerable<JsonData> Items { get { return List(); } }

		// IDictionary view of an object (e.g. ((IDictionary)data).Contains("key")).
		IDictionary Dict { get { return Obj(); } }
		bool IDictionary.Contains(object key) { return Dict.Contains(key); }
		object IDictionary.this[object key] { get { return Dict[key]; } set { Dict[key] = value; } }
		ICollection IDictionary.Keys { get { return Dict.Keys; } }
		ICollection IDictionary.Values { get { return Dict.Values; } }
		void IDictionary.Add(object key, object value) { Dict.Add(key, value); }
		void IDictionary.Clear() { Dict.Clear(); }
		void IDictionary.Remove(object key) { Dict.Remove(key); }
		bool IDictionary.IsFixedSize { get { return false; } }
		bool IDictionary.IsReadOnly { get { return false; } }
		IDictionaryEnumerator IDictionary.GetEnumerator() { return Dict.GetEnumerator(); }
		void ICollection.CopyTo(Array array, int index) { Dict.CopyTo(array, index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		IEnumerator IEnumerable.GetEnumerator() { return type == JsonType.Array ? List().GetEnumerator() : Dict.GetEnumerator(); }
	}
}

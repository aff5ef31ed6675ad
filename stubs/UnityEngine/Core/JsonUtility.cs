// Stands in for UnityEngine.JsonUtility: the serialized fields of [Serializable] types to and from JSON; quoted numbers and booleans are read too.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			return Write(obj).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			// For MonoBehaviour or ScriptableObject types this creates an instance anyway; Unity's
			// FromJson throws and points to FromJsonOverwrite.
			object target = Activator.CreateInstance(type, true);
			Serialization.SetDefaults(target);
			Read(JObject.Parse(json), target, null);
			return target;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite) => Read(JObject.Parse(json), objectToOverwrite, null);

		private static JObject Write(object target)
		{
			var json = new JObject();
			foreach (FieldInfo field in Serialization.Fields(target.GetType()))
				json[field.Name] = WriteValue(field.GetValue(target), field.FieldType);
			return json;
		}

		private static JToken WriteValue(object value, Type type)
		{
			if (type == typeof(string))
				return new JValue((string)value ?? "");
			if (type.IsEnum)
				return new JValue(Convert.ToInt64(value));
			if (type.IsPrimitive)
				return new JValue(value);
			if (typeof(Object).IsAssignableFrom(type))
				return new JObject { ["instanceID"] = value is Object o && o ? o.GetInstanceID() : 0 };
			Type element = Serialization.ElementType(type);
			if (element != null)
			{
				var array = new JArray();
				foreach (object item in (IEnumerable)value ?? new object[0])
					array.Add(WriteValue(item, element));
				return array;
			}
			return Write(value ?? Activator.CreateInstance(type, true));
		}

		/// <summary>Sets the serialized fields named in the JSON; references (written as Resources paths) go through the resolver.</summary>
		internal static void Read(JObject json, object target, Func<string, Type, Object> resolve)
		{
			foreach (FieldInfo field in Serialization.Fields(target.GetType()))
				if (json.TryGetValue(field.Name, out JToken token))
					field.SetValue(target, ReadValue(token, field.FieldType, field.GetValue(target), resolve));
		}

		private static object ReadValue(JToken token, Type type, object current, Func<string, Type, Object> resolve)
		{
			if (token.Type == JTokenType.Null)
				return type == typeof(string) ? "" : current;
			if (type == typeof(string))
				return (string)token;
			if (type == typeof(bool))
				return token.Type == JTokenType.Boolean ? (bool)token : bool.TryParse((string)token, out bool flag) ? flag : (double)token != 0;
			if (type.IsEnum)
				return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
			if (type.IsPrimitive)
				return Convert.ChangeType(token.Type == JTokenType.String ? (object)(string)token : ((JValue)token).Value, type, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(type))
				return resolve != null && token.Type == JTokenType.String ? resolve((string)token, type) : current;
			Type element = Serialization.ElementType(type);
			if (element != null)
			{
				JArray array = token as JArray ?? new JArray(token);
				IList list = type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < array.Count; i++)
				{
					object item = ReadValue(array[i], element, element.IsValueType ? Activator.CreateInstance(element) : null, resolve);
					if (type.IsArray)
						list[i] = item;
					else
						list.Add(item);
				}
				return list;
			}
			object nested = current;
			if (nested == null)
				Serialization.SetDefaults(nested = Activator.CreateInstance(type, true));
			if (token is JObject inner)
				Read(inner, nested, resolve);
			return nested;
		}
	}
}

// Stands in for the Unity engine's Resources: reads the files under Host.ResourcesRoot (and the prefabs the host registered).
// A ScriptableObject is read from the JSON file of its public fields; a UnityEngine.Object field is given there as a Resources path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		// Art and sound are read once; text is read anew each time, so a file written while the game runs is seen.
		static Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			GameObject prefab = Host.Prefab(path);
			if (prefab != null) return systemTypeInstance.IsInstanceOfType(prefab) ? prefab : null;
			string dir = Path.Combine(Host.ResourcesRoot, Path.GetDirectoryName(path) ?? "");
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta"))
				{
					Object o = FromFile(f, systemTypeInstance);
					if (o != null) return o;
				}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> l = new List<T>();
			string dir = Path.Combine(Host.ResourcesRoot, path);
			if (Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string f in files)
				{
					T o = f.EndsWith(".meta") ? null : FromFile(f, typeof(T)) as T;
					if (o != null) l.Add(o);
				}
			}
			return l.ToArray();
		}

		static Object FromFile(string file, Type type)
		{
			string key = file + "|" + type.FullName;
			Object o;
			if (s_cache.TryGetValue(key, out o)) return o;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
				o = (Object)ReadValue(JsonDocument.Parse(File.ReadAllText(file)).RootElement, type);
			else if (ext == ".txt" || ext == ".bytes" || ext == ".json" || ext == ".csv")
				o = new TextAsset { m_bytes = File.ReadAllBytes(file) };
			else if (ext == ".png" || ext == ".jpg")
				o = new Sprite();
			else if (ext == ".mat")
				o = new Material();
			else if (ext == ".wav")
				o = new AudioClip { m_length = WavLength(File.ReadAllBytes(file)) };
			if (o == null || !type.IsInstanceOfType(o)) return null;
			o.name = Path.GetFileNameWithoutExtension(file);
			if (!(o is TextAsset)) s_cache[key] = o;
			return o;
		}

		static float WavLength(byte[] b)
		{
			int byteRate = 0;
			for (int i = 12; i + 8 <= b.Length; )
			{
				string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
				int size = BitConverter.ToInt32(b, i + 4);
				if (id == "fmt ") byteRate = BitConverter.ToInt32(b, i + 16);
				if (id == "data") return byteRate > 0 ? (float)size / byteRate : 0f;
				i += 8 + size + (size & 1);
			}
			return 0f;
		}

		static object ReadValue(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return e.GetString();
			if (t == typeof(bool)) return e.GetBoolean();
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t);
			if (typeof(Object).IsAssignableFrom(t) && e.ValueKind == JsonValueKind.String) return Load(e.GetString(), t);
			if (t.IsArray)
			{
				Array a = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in e.EnumerateArray()) a.SetValue(ReadValue(x, t.GetElementType()), i++);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in e.EnumerateArray()) l.Add(ReadValue(x, t.GetGenericArguments()[0]));
				return l;
			}
			object o = Activator.CreateInstance(t, true);
			foreach (JsonProperty p in e.EnumerateObject())
			{
				FieldInfo f = t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) f.SetValue(o, ReadValue(p.Value, f.FieldType));
			}
			return o;
		}
	}
}

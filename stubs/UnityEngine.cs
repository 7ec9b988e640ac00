// Stand-in for UnityEngine: the objects, components and asset bundle that the plug-in, the game stand-in and the host use.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public class Object {
		public string name;

		// As in Unity, an object converts to false when it is missing.
		public static implicit operator bool(Object exists) => exists is not null;
	}

	public class Component : Object {
		public GameObject gameObject;

		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component { }

	public class ScriptableObject : Object { }

	public class Sprite : Object { }

	public class GameObject : Object {
		private readonly List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this, name = name };
			components.Add(component);
			return component;
		}
	}

	public static class Mathf {
		public static int RoundToInt(float f) => (int)System.MathF.Round(f);
	}

	// Stand-in: the bundle's bytes are kept, not decoded; an asset asked for by name is a new object of that name.
	public class AssetBundle : Object {
		private byte[] data;

		public static AssetBundle LoadFromStream(Stream stream) {
			using MemoryStream memory = new MemoryStream();
			stream.CopyTo(memory);
			return new AssetBundle { data = memory.ToArray() };
		}

		public T LoadAsset<T>(string name) where T : Object, new() => data == null ? null : new T { name = name };
	}
}

namespace UnityEngine.Networking {
	public static class NetworkServer {
		// Set by the host that runs the game as the server.
		public static bool active;
	}
}

// Stand-in for the Unity engine, not the engine itself: its frames, scene loading and trigger
// contacts, with a console line in place of each thing the engine would draw or play.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode { Space = 32, Escape = 27, Mouse0 = 323 }

	public static class Time
	{
		public static float deltaTime;
	}

	public static class Random
	{
		private static readonly System.Random m_random = new System.Random();

		/// <summary>An int from min to max, max excluded.</summary>
		public static int Range(int min, int max) { return m_random.Next(min, max); }

		/// <summary>A float between a and b, in either order.</summary>
		public static float Range(float a, float b) { return a + (b - a) * (float)m_random.NextDouble(); }
	}

	public static class Input
	{
		internal static KeyCode[] m_keys = new KeyCode[0];

		public static bool GetKeyDown(KeyCode key) { return Array.IndexOf(m_keys, key) >= 0; }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
	}

	public static class Application
	{
		private static string m_dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "arcade");

		/// <summary>A folder of the user's, made when missing; a test may point it elsewhere.</summary>
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(m_dataPath); return m_dataPath; }
			set { m_dataPath = value; }
		}

		/// <summary>The scene is loaded when the frame ends.</summary>
		public static void LoadLevel(string name) { Engine.m_nextScene = name; }
		public static void OpenURL(string url) { Engine.print("open " + url); }
		public static void Quit() { Engine.print("quit"); Engine.quit = true; }
	}

	/// <summary>The host's side of the stand-in: scenes, frames and the printed lines.</summary>
	public static class Engine
	{
		public static readonly List<GameObject> roots = new List<GameObject>();
		public static readonly List<string> lines = new List<string>();
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static bool quit;
		internal static string m_nextScene;
		private static HashSet<(Collider2D, Collider2D)> m_contacts = new HashSet<(Collider2D, Collider2D)>();

		public static void print(string line)
		{
			lines.Add(line);
			Console.WriteLine(line);
		}

		/// <summary>Drops the scene's objects and runs the builder registered under the name.</summary>
		public static void load(string name)
		{
			roots.Clear();
			m_contacts.Clear();
			m_nextScene = null;
			print("scene " + name);
			scenes[name]();
		}

		/// <summary>One frame: Start once, then Update, on the behaviours of active objects.</summary>
		public static void frame(float deltaTime, params KeyCode[] keys)
		{
			Time.deltaTime = deltaTime;
			Input.m_keys = keys;
			var behaviours = new List<MonoBehaviour>();
			foreach (var o in active())
				behaviours.AddRange(o.m_components.OfType<MonoBehaviour>());
			foreach (var b in behaviours)
			{
				if (!b.m_started)
				{
					b.m_started = true;
					b.send("Start");
				}
			}
			foreach (var b in behaviours)
				b.send("Update");
			collide();
			if (m_nextScene != null)
				load(m_nextScene);
		}

		/// <summary>Calls OnTriggerEnter2D on both objects when the boxes of two objects with
		/// different roots start to overlap.</summary>
		private static void collide()
		{
			var boxes = new List<Collider2D>();
			foreach (var o in active())
				boxes.AddRange(o.m_components.OfType<Collider2D>());
			var contacts = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < boxes.Count; i++)
			{
				for (int j = i + 1; j < boxes.Count; j++)
				{
					Collider2D a = boxes[i], b = boxes[j];
					Vector3 pa = a.transform.position, pb = b.transform.position;
					if (root(a) == root(b) || Math.Abs(pa.x - pb.x) >= (a.width + b.width) / 2 || Math.Abs(pa.y - pb.y) >= (a.height + b.height) / 2)
						continue;
					contacts.Add((a, b));
					if (!m_contacts.Contains((a, b)))
					{
						enter(a, b);
						enter(b, a);
					}
				}
			}
			m_contacts = contacts;
		}

		private static void enter(Collider2D box, Collider2D other)
		{
			foreach (var b in box.gameObject.m_components.OfType<MonoBehaviour>())
				b.send("OnTriggerEnter2D", other);
		}

		private static Transform root(Component c)
		{
			var t = c.transform;
			while (t.parent != null)
				t = t.parent;
			return t;
		}

		/// <summary>The scene's objects that are active, with their parents.</summary>
		private static List<GameObject> active()
		{
			var list = new List<GameObject>();
			Action<GameObject> add = null;
			add = o =>
			{
				if (!o.activeSelf)
					return;
				list.Add(o);
				foreach (var child in o.transform.m_children)
					add(child.gameObject);
			};
			roots.ForEach(add);
			return list;
		}
	}
}

// Stand-in for the Unity engine, not the engine itself: only the members that src/ calls,
// and what example/Program.cs needs to build a scene.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		/// <summary>Copies a GameObject with its components and children into the scene.</summary>
		public static Object Instantiate(Object original)
		{
			return ((GameObject)original).copy(original.name + "(Clone)");
		}

		internal Object clone()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }
		public AudioSource audio { get { return gameObject.GetComponent<AudioSource>(); } }
	}

	public class MonoBehaviour : Component
	{
		internal bool m_started;

		internal void send(string method, params object[] args)
		{
			var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			GetType().GetMethod(method, flags)?.Invoke(this, args);
		}
	}

	public class GameObject : Object
	{
		public readonly Transform transform;
		internal readonly List<Component> m_components = new List<Component>();
		private bool m_active = true;

		/// <summary>A new object is a root of the loaded scene until it is given a parent.</summary>
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.roots.Add(this);
		}

		public bool activeSelf { get { return m_active; } }

		public void SetActive(bool value)
		{
			if (value != m_active)
				Engine.print((value ? "shown " : "hidden ") + name);
			m_active = value;
		}

		public T GetComponent<T>() where T : Component
		{
			return m_components.Find(c => c is T) as T;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this, name = name };
			m_components.Add(c);
			return c;
		}

		internal GameObject copy(string copyName)
		{
			var o = new GameObject(copyName) { m_active = m_active };
			o.transform.localPosition = transform.localPosition;
			foreach (var c in m_components)
			{
				var cc = (Component)c.clone();
				cc.gameObject = o;
				o.m_components.Add(cc);
			}
			foreach (var child in transform.m_children)
				child.gameObject.copy(child.gameObject.name).transform.parent = o.transform;
			return o;
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Vector3 eulerAngles;
		internal readonly List<Transform> m_children = new List<Transform>();
		private Transform m_parent;

		/// <summary>Setting a parent takes a root out of the scene's roots; localPosition stays.</summary>
		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Engine.roots.Remove(gameObject);
				m_parent = value;
				value.m_children.Add(this);
			}
		}

		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent == null ? value : value - m_parent.position; }
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	}

	/// <summary>A named placeholder for a picture.</summary>
	public class Sprite : Object { }

	/// <summary>A named placeholder for a sound.</summary>
	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		public void PlayOneShot(AudioClip clip)
		{
			Engine.print("sound " + clip.name);
		}
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
	}

	/// <summary>A box trigger around its object's position, of the size the scene sets.</summary>
	public class Collider2D : Component
	{
		public float width, height;
	}
}

namespace UnityEngine.UI
{
	public class Image : MonoBehaviour
	{
		private Sprite m_sprite;

		public Sprite sprite
		{
			get { return m_sprite; }
			set
			{
				if (value != m_sprite)
					Engine.print("image " + name + ": " + value.name);
				m_sprite = value;
			}
		}
	}
}

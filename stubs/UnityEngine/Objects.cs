// Stand-in for the game engine (not the engine itself): game objects, components and scripts,
// with the members the game scripts and the start call, each doing its plain work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		/// <summary>
		/// Unity makes a destroyed object compare equal to null, but this stub keeps reference
		/// equality, so a destroyed object stays non-null and this flag only hides it from
		/// activeInHierarchy.
		/// </summary>
		internal bool destroyed;

		/// <summary>Clones the object with its children and components; returns the clone's match.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			GameObject clone = source.CloneTree(null);
			clone.name = source.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			Scene.Add(clone);
			if (!Engine.loading && clone.activeInHierarchy)
				clone.AwakeScripts();
			if (original is Component)
				return clone.GetComponent(original.GetType());
			return clone;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		/// <summary>Removes the object at the end of this frame, or t seconds later.</summary>
		public static void Destroy(Object obj, float t)
		{
			if (obj != null)
				Engine.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool active = true;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Scene.Add(this);
		}

		/// <summary>An object kept out of the scene, to be cloned with Instantiate.</summary>
		public static GameObject Prefab(string name)
		{
			GameObject prefab = new GameObject(name);
			Scene.Remove(prefab);
			return prefab;
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			// Unlike Unity, this stub never calls OnEnable or OnDisable; only Awake runs here,
			// once per script.
			active = value;
			if (value && !Engine.loading && Scene.Contains(this))
				AwakeScripts();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour && !Engine.loading && Scene.Contains(this) && activeInHierarchy)
				AwakeScripts();
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T)
					return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c));
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>();
			foreach (GameObject go in SelfAndDescendants())
				if (go.activeInHierarchy)
					found.AddRange(go.components.OfType<T>());
			return found.ToArray();
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		/// <summary>Calls the named method on every script of this object; logs what fails.</summary>
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList())
			{
				MethodInfo method = FindMethod(script.GetType(), methodName);
				if (method == null)
					continue;
				received = true;
				try
				{
					method.Invoke(script, method.GetParameters().Length == 0 ? null : new object[] { value });
				}
				catch (TargetInvocationException e)
				{
					Debug.Log("Exception in " + name + "." + methodName + ": " + e.InnerException);
				}
			}
			if (!received)
				Debug.Log("SendMessage " + methodName + " has no receiver on " + name + "!");
		}

		internal static MethodInfo FindMethod(Type type, string methodName)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
				if (method != null)
					return method;
			}
			return null;
		}

		/// <summary>Active objects only; "A/B" is the child B of A, "/A" a root object A.</summary>
		public static GameObject Find(string path)
		{
			string[] parts = path.Split('/');
			bool rooted = path.StartsWith("/");
			if (rooted)
				parts = parts.Skip(1).ToArray();
			foreach (GameObject go in Scene.objects.ToList())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
					continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == parts[i];
				}
				if (match && (!rooted || t.parent == null))
					return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array here, whereas Unity throws.
			return Scene.objects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in transform.children.ToList())
				foreach (GameObject go in child.gameObject.SelfAndDescendants())
					yield return go;
		}

		internal void AwakeScripts()
		{
			foreach (GameObject go in SelfAndDescendants().ToList())
				if (go.activeInHierarchy)
					foreach (MonoBehaviour script in go.components.OfType<MonoBehaviour>().ToList())
						script.CallAwake();
		}

		internal GameObject CloneTree(Transform parent)
		{
			GameObject clone = Prefab(name);
			clone.components.Clear();
			clone.tag = tag;
			clone.active = active;
			foreach (Component c in components)
			{
				Component copy = c.Copy();
				copy.gameObject = clone;
				clone.components.Add(copy);
			}
			clone.transform.children = new List<Transform>();
			clone.transform.parentTransform = parent;
			if (parent != null)
				parent.children.Add(clone.transform);
			foreach (Transform child in transform.children)
				child.gameObject.CloneTree(clone.transform);
			return clone;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Collider collider { get { return gameObject.collider; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Light light { get { return gameObject.light; } }
		public ParticleEmitter particleEmitter { get { return gameObject.particleEmitter; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

		internal virtual Component Copy() { return (Component)MemberwiseClone(); }
	}

	public class Transform : Component
	{
		/// <summary>
		/// Position, rotation and scale are plain world values, so moving or rotating a parent
		/// leaves its children in place, unlike Unity.
		/// </summary>
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		public Vector3 eulerAngles { set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		private bool awoken;
		internal bool started;

		internal void CallAwake()
		{
			if (awoken)
				return;
			awoken = true;
			Call("Awake");
		}

		internal void Call(string methodName)
		{
			MethodInfo method = GameObject.FindMethod(GetType(), methodName);
			if (method == null || method.GetParameters().Length != 0)
				return;
			try
			{
				method.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.Log("Exception in " + name + "." + methodName + ": " + e.InnerException);
			}
		}

		internal override Component Copy()
		{
			MonoBehaviour copy = (MonoBehaviour)base.Copy();
			copy.awoken = false;
			copy.started = false;
			return copy;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		/// <summary>
		/// This plain field is shared with the clones that Instantiate makes, so changing its
		/// colour changes every clone, whereas Unity's renderer.material gives each renderer its
		/// own copy.
		/// </summary>
		public Material material;
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// Playing never ends by itself here, because no clip runs; in Unity, isPlaying turns false
		/// when the clip is over.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
	}

	public class Camera : Behaviour
	{
		/// <summary>The scene's active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
				// This takes the first active tagged object even when its Camera is disabled or
				// missing, whereas Unity looks for the first enabled tagged Camera.
				return cameras.Length > 0 ? cameras[0].GetComponent<Camera>() : null;
			}
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			// The ray starts at the camera and points along (x, y, 1), ignoring rotation and field
			// of view, unlike Unity's projection; the stub's Physics.Raycast ignores the ray
			// anyway.
			return new Ray(transform.position, new Vector3(position.x, position.y, 1f));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return transform.position + position;
		}
	}

	public class Material : Object
	{
		public Color color = new Color(1f, 1f, 1f, 1f);
		public Texture mainTexture;

		public Material(string name) { this.name = name; }
	}

	public class Texture : Object { }

	public class Mesh : Object { }

	public class TextAsset : Object
	{
		public string text;
	}

	/// <summary>The objects of the loaded scene, in the order they were made.</summary>
	internal static class Scene
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();

		internal static void Add(GameObject root)
		{
			objects.AddRange(root.SelfAndDescendants());
		}

		internal static void Remove(GameObject go)
		{
			objects.Remove(go);
		}

		internal static bool Contains(GameObject go)
		{
			return objects.Contains(go);
		}
	}
}

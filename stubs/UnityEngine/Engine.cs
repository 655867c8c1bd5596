// Stand-in for the game engine (not the engine itself): the frame runner the start calls, scene
// switching, time, input, resources and the other services the game scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>The engine's part that the start drives: scene loaders and frames.</summary>
	public static class Engine
	{
		internal static bool loading;
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static string pendingLevel;

		/// <summary>Builds a scene's objects; registered by the start, one per scene name.</summary>
		public static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();

		/// <summary>One frame: time, Start and Update of active scripts, destroys, scene switch.</summary>
		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			List<MonoBehaviour> scripts = Scene.objects.Where(go => go.activeInHierarchy)
				.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour script in scripts)
			{
				if (!script.started && script.enabled && script.gameObject.activeInHierarchy)
				{
					script.started = true;
					script.Call("Start");
				}
			}
			foreach (MonoBehaviour script in scripts)
				if (script.started && script.enabled && script.gameObject.activeInHierarchy)
					script.Call("Update");

			foreach (KeyValuePair<Object, float> entry in pendingDestroys.Where(e => e.Value <= Time.time).ToList())
			{
				pendingDestroys.Remove(entry);
				DestroyNow(entry.Key);
			}
			if (pendingLevel != null)
				LoadNow();
		}

		static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component component = (Component)obj;
				component.gameObject.components.Remove(component);
				component.destroyed = true;
				return;
			}
			if (go.transform.parent != null)
				go.transform.parent = null;
			foreach (GameObject each in go.SelfAndDescendants().ToList())
			{
				each.destroyed = true;
				Scene.Remove(each);
			}
		}

		static void LoadNow()
		{
			string level = pendingLevel;
			pendingLevel = null;
			foreach (GameObject go in Scene.objects)
				go.destroyed = true;
			Scene.objects.Clear();
			pendingDestroys.Clear();
			Application.loadedLevelName = level;
			loading = true;
			try
			{
				levels[level]();
			}
			finally
			{
				loading = false;
			}
			foreach (GameObject go in Scene.objects.ToList())
				if (go.transform.parent == null)
					go.AwakeScripts();
		}

		/// <summary>Back to an empty engine at time 0, with the given level queued.</summary>
		public static void Reset(string firstLevel)
		{
			Scene.objects.Clear();
			pendingDestroys.Clear();
			Time.time = 0f;
			Input.touches = new Touch[0];
			Physics.touchedObject = null;
			pendingLevel = firstLevel;
			LoadNow();
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }

		/// <summary>Folder for save files and prefs; tests point it elsewhere.</summary>
		public static string persistentDataPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");

		/// <summary>Switches scene at the end of the frame.</summary>
		public static void LoadLevel(string name)
		{
			Engine.pendingLevel = name;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Resources
	{
		/// <summary>A file under Resources beside the game: text gives a TextAsset, Materials/ a Material.</summary>
		public static Object Load(string path)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string name = Path.GetFileName(path);
			if (!Directory.Exists(folder))
				return null;
			string file = Directory.GetFiles(folder, name + ".*").FirstOrDefault();
			if (file == null)
				return null;
			if (path.StartsWith("Materials/"))
				return new Material(name);
			TextAsset asset = new TextAsset();
			asset.name = name;
			asset.text = File.ReadAllText(file);
			return asset;
		}
	}

	public struct Resolution
	{
		public int width;
		public int height;
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
	}

	public static class QualitySettings
	{
		public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int level = 4;

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = index;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>The touches on the screen this frame, as the start puts them there.</summary>
	public static class Input
	{
		public static Touch[] touches = new Touch[0];
		public static Vector3 mousePosition;

		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction;
		}
	}

	public struct RaycastHit
	{
		public Transform transform;
	}

	public static class Physics
	{
		/// <summary>The object under the current touch, set by the start; null when it is on empty space.</summary>
		public static GameObject touchedObject;

		/// <summary>Hits the touched object when it is active with an enabled collider.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			GameObject go = touchedObject;
			if (go == null || !go.activeInHierarchy || go.collider == null || !go.collider.enabled)
				return false;
			hit.transform = go.transform;
			return true;
		}
	}
}

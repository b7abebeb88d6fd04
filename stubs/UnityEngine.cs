// Stand-in of the Unity engine (UnityEngine): Unity, the game's host, is not rebuilt here.
// Only the members that the game and its start call, doing the plain work that
// ../shared/design.md describes: a scene of GameObjects, PlayerPrefs kept in a file,
// an immediate-mode GUI that records what is drawn, a top-down camera over the floor y = 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Quaternion
	{
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color (float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect (float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public bool Contains (Vector3 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
	}

	public struct Ray
	{
		public Vector3 origin, direction;
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public class Object
	{
		public virtual string name { get; set; }

		// Copies the original part's object (tag and parts) as "<name>(Clone)" at that place and gives back the copy's part of the original's type.
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = ((Component)original).gameObject;
			GameObject copy = new GameObject(source.name + "(Clone)") { tag = source.tag };
			foreach (Component part in source.parts.Skip(1)) {
				copy.Add(part.Copy());
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy.GetComponent(original.GetType());
		}

		public static void Destroy (Object obj)
		{
			// Removes the object from the scene at once, while Unity destroys it at the end of the
			// current frame; a component passed here fails the cast, while Unity removes just that
			// component.
			GameObject.scene.Remove((GameObject)obj);
		}
	}

	public class GameObject : Object
	{
		public static readonly List<GameObject> scene = new List<GameObject>();
		internal readonly List<Component> parts = new List<Component>();
		public string tag = "Untagged";

		public GameObject (string name, params Type[] components)
		{
			this.name = name;
			Add(new Transform());
			foreach (Type type in components) {
				Add((Component)Activator.CreateInstance(type));
			}
			scene.Add(this);
		}

		internal Component Add (Component part)
		{
			part.gameObject = this;
			parts.Add(part);
			return part;
		}

		public T AddComponent<T> () where T : Component, new() => (T)Add(new T());
		public Component GetComponent (Type type) => parts.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T> () where T : Component => (T)GetComponent(typeof(T));
		public Transform transform => (Transform)parts[0];
		public AudioSource audio => GetComponent<AudioSource>();

		public static GameObject Find (string name) => scene.FirstOrDefault(o => o.name == name);
		public static GameObject[] FindGameObjectsWithTag (string tag) => scene.Where(o => o.tag == tag).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public Animation animation => gameObject.GetComponent<Animation>();
		public Renderer renderer => gameObject.GetComponent<Renderer>();
		public ParticleSystem particleSystem => gameObject.GetComponent<ParticleSystem>();
		internal Component Copy () => (Component)MemberwiseClone();
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation;
	}

	public class MonoBehaviour : Component
	{
		public static void print (object message) => Console.WriteLine(message);
	}

	public class Camera : Component
	{
		public static Camera main;
		float PixelsPerUnit => Screen.height / 16f;

		public Vector3 WorldToScreenPoint (Vector3 position)
		{
			Vector3 eye = transform.position;
			// A straight top-down projection that ignores the camera's rotation and field of view,
			// unlike a real Unity camera: with the 960-pixel screen, PixelsPerUnit is 960 / 16 =
			// 60, so each floor unit is 60 pixels.
			return new Vector3(Screen.width / 2f + (position.x - eye.x) * PixelsPerUnit, Screen.height / 2f + (position.z - eye.z) * PixelsPerUnit, eye.y - position.y);
		}

		public Ray ScreenPointToRay (Vector3 position)
		{
			Vector3 eye = transform.position;
			return new Ray { origin = new Vector3(eye.x + (position.x - Screen.width / 2f) / PixelsPerUnit, eye.y, eye.z + (position.y - Screen.height / 2f) / PixelsPerUnit), direction = new Vector3(0f, -1f, 0f) };
		}
	}

	public static class Physics
	{
		// The only collider is the floor, the plane y = 0.
		public static bool Raycast (Ray ray, out RaycastHit hit, float maxDistance)
		{
			float distance = -ray.origin.y / ray.direction.y;
			hit = new RaycastHit { point = new Vector3(ray.origin.x + ray.direction.x * distance, 0f, ray.origin.z + ray.direction.z * distance) };
			return distance >= 0f && distance <= maxDistance;
		}
	}

	public class AudioSource : Component
	{
		public float volume = 1f;
		public bool isPlaying;
		public void Play () => isPlaying = true;
		public void Stop () => isPlaying = false;
	}

	public class AnimationState
	{
		public float speed = 1f;
	}

	public class Animation : Component
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public string clip;
		public bool isPlaying => clip != null;
		/// <summary>
		/// An unknown clip name gets a new state here, while Unity gives null for a clip the
		/// Animation does not hold.
		/// </summary>
		public AnimationState this[string name] => states.TryGetValue(name, out AnimationState state) ? state : states[name] = new AnimationState();
		public void Play (string name) => clip = name;
	}

	public class Material
	{
		public Color color;
	}

	public class Renderer : Component
	{
		public Material material = new Material();
	}

	public class ParticleSystem : Component
	{
		public int plays;
		public void Play () => plays++;
	}

	public class Texture : Object
	{
	}

	public static class Resources
	{
		// Missing art is a blank placeholder.
		public static Object Load (string path) => new Texture { name = path };
	}

	public static class Debug
	{
		public static void Log (object message) => Console.WriteLine(message);
	}

	public static class Time
	{
		public static float deltaTime = 0.02f;
		public static float time;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed, writable fields, while Unity's Screen.width and Screen.height are read-only and
		/// follow the real window.
		/// </summary>
		public static int width = 640;
		public static int height = 960;
	}

	public static class Random
	{
		static readonly System.Random generator = new System.Random();
		public static int Range (int min, int max) => generator.Next(min, max);
		public static float Range (float min, float max) => min + (float)generator.NextDouble() * (max - min);
	}

	public static class Mathf
	{
		public static float Sqrt (float f) => MathF.Sqrt(f);
		public static float Abs (float f) => MathF.Abs(f);
		public static float Pow (float f, float p) => MathF.Pow(f, p);
	}

	public static class Input
	{
		// Set by the host for the current frame.
		public static Vector3 mousePosition;
		public static bool mouseDown, mouseUp;
		public static bool GetMouseButtonDown (int button) => button == 0 && mouseDown;
		public static bool GetMouseButtonUp (int button) => button == 0 && mouseUp;
	}

	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, string> values = new Dictionary<string, string>();

		// Kept in a file, so that progress survives a restart.
		public static void Open (string path)
		{
			file = path;
			values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
		}

		// The file is written when a value changes (the game sets the same values every frame on some screens).
		static void Set (string key, string value)
		{
			if (values.TryGetValue(key, out string old) && old == value) {
				return;
			}
			values[key] = value;
			File.WriteAllText(file, JsonSerializer.Serialize(values));
		}

		public static int GetInt (string key, int defaultValue = 0) => values.TryGetValue(key, out string value) && int.TryParse(value, out int result) ? result : defaultValue;
		public static float GetFloat (string key, float defaultValue = 0f) => values.TryGetValue(key, out string value) && float.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out float result) ? result : defaultValue;
		public static string GetString (string key) => values.TryGetValue(key, out string value) ? value : string.Empty;
		public static void SetInt (string key, int value) => Set(key, value.ToString());
		public static void SetFloat (string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		public static void SetString (string key, string value) => Set(key, value);
	}

	public class GUIStyle
	{
		public int fontSize;
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
		public GUIStyle box = new GUIStyle();
	}

	public static class GUI
	{
		static readonly GUISkin defaultSkin = new GUISkin();
		static GUISkin current = defaultSkin;
		static Vector3 press, release;
		static bool clicked;
		public static readonly List<string> screen = new List<string>();
		public static Color color = new Color(1f, 1f, 1f);

		public static GUISkin skin { get => current; set => current = value ?? defaultSkin; }

		// Called by the host before OnGUI: a new screen, and the click that the mouse made this frame (GUI coordinates, y down).
		public static void BeginFrame ()
		{
			screen.Clear();
			Vector3 point = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0f);
			if (Input.mouseDown) {
				press = point;
			}
			release = point;
			clicked = Input.mouseUp;
		}

		static void Draw (string kind, Rect rect, string content)
		{
			screen.Add(FormattableString.Invariant($"{kind} ({rect.x:0.#}, {rect.y:0.#}, {rect.width:0.#}x{rect.height:0.#}) {content.Replace("\n", "\\n")}"));
		}

		static string Name (Texture image) => "[" + image?.name + "]";

		public static bool Button (Rect position, string text)
		{
			Draw("Button", position, text);
			bool taken = clicked && position.Contains(press) && position.Contains(release);
			clicked &= !taken;
			return taken;
		}

		public static bool Button (Rect position, Texture image) => Button(position, Name(image));
		public static void Label (Rect position, string text) => Draw("Label", position, text);
		public static void Label (Rect position, Texture image) => Draw("Label", position, Name(image));
		public static void Box (Rect position, string text) => Draw("Box", position, text);
		public static void DrawTexture (Rect position, Texture image) => Draw("DrawTexture", position, Name(image));
	}
}

// The start: it does Unity's part for the game and nothing more. It lays out the scene that
// the script looks up, fills the inspector fields as a Unity scene would, runs Awake, Main and
// the player loop, turns typed commands into mouse input and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class Host
{
	public readonly TitanDefenseGame Game;
	public readonly List<Exception> Faults = new List<Exception>();

	public Host (string prefsFile)
	{
		GameObject.scene.Clear();
		Time.time = 0f;
		Store.AnswerPaid(false);
		PlayerPrefs.Open(prefsFile);
		for (int i = 0; i <= 9; i++) {
			Make("swo" + i, "swo", new Vector3(i - 1, 0f, -3f), typeof(Animation));
		}
		for (int i = 1; i <= 10; i++) {
			Make("ene" + i, "ene", new Vector3(10f + i, 0f, 10f), typeof(Animation));
		}
		Make("def", "Untagged", default, typeof(AudioSource));
		Make("edgy", "Untagged", default, typeof(AudioSource));
		Camera.main = Make("Main Camera", "MainCamera", new Vector3(3.5f, 10f, 3.5f), typeof(Camera)).GetComponent<Camera>();
		Game = new GameObject("Game").AddComponent<TitanDefenseGame>();
		var tags = new Dictionary<string, string> { ["GridTilePrefab"] = "squ", ["ArrowPrefab"] = "arr", ["FirePrefab"] = "fire" };
		var parts = new Dictionary<string, Type> { ["ExplosionEffect"] = typeof(ParticleSystem), ["CursorMarker"] = typeof(Renderer) };
		var music = new Dictionary<string, string> { ["BackgroundMusic"] = "def", ["BattleMusic"] = "edgy" };
		foreach (var field in typeof(TitanDefenseGame).GetFields()) {
			if (field.FieldType == typeof(Transform)) {
				Type[] fieldParts = parts.TryGetValue(field.Name, out Type part) ? new[] { part } : new Type[0];
				field.SetValue(Game, Make(field.Name, tags.GetValueOrDefault(field.Name, "Untagged"), new Vector3(-99f, 0f, -99f), fieldParts).transform);
			} else if (field.FieldType == typeof(Texture)) {
				field.SetValue(Game, new Texture { name = field.Name });
			} else if (field.FieldType == typeof(AudioSource) || field.FieldType == typeof(ParticleSystem)) {
				field.SetValue(Game, (music.TryGetValue(field.Name, out string source) ? GameObject.Find(source) : Make(field.Name, "Untagged", default, field.FieldType)).GetComponent(field.FieldType));
			} else if (field.FieldType == typeof(string)) {
				field.SetValue(Game, string.Empty);
			}
		}
		Run(Game.Awake);
		Run(Game.Main);
		Run(Game.OnBannerLoaded); // the ad plug-in's banner stand-in: it reports loaded once at start
	}

	static GameObject Make (string name, string tag, Vector3 position, params Type[] parts)
	{
		GameObject made = new GameObject(name, parts) { tag = tag };
		made.transform.position = position;
		return made;
	}

	// As Unity does, a fault in one call is logged and the game goes on.
	void Run (Action call)
	{
		try {
			call();
		} catch (Exception fault) {
			Faults.Add(fault);
			Console.WriteLine(fault);
		}
	}

	// One frame, the mouse at GUI point (x, y), pressed or released in this frame.
	public void Frame (float x = 0f, float y = 0f, bool down = false, bool up = false)
	{
		Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
		Input.mouseDown = down;
		Input.mouseUp = up;
		Run(Game.FixedUpdate);
		Run(Game.Update);
		GUI.BeginFrame();
		Run(Game.OnGUI);
		Time.time += Time.deltaTime;
	}

	public void Wait (int frames)
	{
		for (int i = 0; i < frames; i++) {
			Frame();
		}
	}

	public void Tap (float x, float y)
	{
		Frame(x, y, down: true);
		Frame(x, y, up: true);
		Frame(x, y);
	}

	public void Drag (float x1, float y1, float x2, float y2)
	{
		Frame(x1, y1, down: true);
		for (int step = 1; step <= 4; step++) {
			Frame(x1 + (x2 - x1) * step / 4, y1 + (y2 - y1) * step / 4);
		}
		Frame(x2, y2, up: true);
		Frame(x2, y2);
	}

	public bool Shows (string text) => GUI.screen.Exists(line => line.Contains(text));

	public static void Main (string[] args)
	{
		string prefsFile = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TitanDefense", "PlayerPrefs.json");
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(prefsFile)));
		Host host = new Host(prefsFile);
		host.Frame();
		Console.WriteLine(string.Join("\n", GUI.screen));
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				continue;
			}
			float[] numbers = Array.ConvertAll(words[1..], word => float.Parse(word, CultureInfo.InvariantCulture));
			switch (words[0]) {
			case "tap": host.Tap(numbers[0], numbers[1]); break;
			case "drag": host.Drag(numbers[0], numbers[1], numbers[2], numbers[3]); break;
			case "wait": host.Wait((int)numbers[0]); break;
			default: Console.WriteLine("commands: tap X Y | drag X1 Y1 X2 Y2 | wait N"); continue;
			}
			Console.WriteLine("--- screen ---\n" + string.Join("\n", GUI.screen));
		}
	}
}

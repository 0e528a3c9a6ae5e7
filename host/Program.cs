// The start: does what Unity does for the game. It registers the scene table, loads build
// index 0, runs the frame loop in real time (30 frames a second) and reads commands from
// standard input, which stand in for the touch screen:
//   call Type.Method [args]   invoke a public method of the live script of that type (an object
//                             argument is the object at that path)
//   click PATH                tap the object at that path
//   press PATH                press the object at that path long
//   key NAME                  press a key for one frame (Escape is the phone's back button)
//   wait N                    run N frames
//   show                      print the active objects' paths with their texts
//   quit                      stop (so does the end of input)
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		PlayerPrefs.FilePath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json";
		SceneTable.Register();
		EngineRuntime.LoadScene(0);

		BlockingCollection<string> input = new BlockingCollection<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) input.Add(line);
			input.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		Stopwatch clock = Stopwatch.StartNew();
		long frame = 0;
		int waitFrames = 0;
		while (!EngineRuntime.QuitRequested) {
			if (waitFrames > 0) {
				waitFrames--;
			} else if (input.TryTake(out string command)) {
				if (!Run(command.Trim(), ref waitFrames)) break;
			} else if (input.IsCompleted) {
				break;
			}
			EngineRuntime.Frame();
			frame++;
			long due = (long)(frame * EngineRuntime.FrameStep * 1000);
			long sleep = due - clock.ElapsedMilliseconds;
			if (sleep > 0) Thread.Sleep((int)sleep);
		}
		PlayerPrefs.Save();
	}

	/// <summary>Runs one command; false means stop.</summary>
	public static bool Run(string command, ref int waitFrames)
	{
		if (command.Length == 0) return true;
		string[] words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words[0]) {
			case "quit":
				return false;
			case "wait":
				waitFrames = int.TryParse(rest, out int n) ? Math.Max(0, n) : 1;
				break;
			case "show":
				foreach (string line in EngineRuntime.Describe()) Console.WriteLine(line);
				break;
			case "key":
				if (Enum.TryParse(rest, out KeyCode key)) EngineRuntime.PressKey(key);
				else Console.WriteLine("unknown key " + rest);
				break;
			case "click":
				Console.WriteLine(EngineRuntime.Click(rest) ? "clicked " + rest : "nothing to click at " + rest);
				break;
			case "press":
				Console.WriteLine(EngineRuntime.LongPress(rest) ? "pressed " + rest : "nothing to press at " + rest);
				break;
			case "call":
				Call(rest);
				break;
			default:
				Console.WriteLine("commands: call Type.Method [args], click PATH, press PATH, key NAME, wait N, show, quit");
				break;
		}
		return true;
	}

	/// <summary>What a button's persistent listener does: calls a public method of the live script.</summary>
	static void Call(string text)
	{
		string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0 || !parts[0].Contains('.')) {
			Console.WriteLine("usage: call Type.Method [args]");
			return;
		}
		int dot = parts[0].LastIndexOf('.');
		string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
		Type type = typeof(PreloadAssetBundlesController).Assembly.GetType(typeName);
		if (type == null) {
			Console.WriteLine("no script type " + typeName);
			return;
		}
		string[] args = parts.Skip(1).ToArray();
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length >= args.Length
				&& m.GetParameters().Skip(args.Length).All(p => p.HasDefaultValue));
		if (method == null) {
			Console.WriteLine("no public method " + methodName + " on " + typeName + " taking " + args.Length + " argument(s)");
			return;
		}
		object target = null;
		if (!method.IsStatic) {
			target = UnityEngine.Object.FindObjectOfType(type);
			if (target == null) {
				Console.WriteLine("no live " + typeName + " in the scene");
				return;
			}
		}
		ParameterInfo[] ps = method.GetParameters();
		object[] values = new object[ps.Length];
		try {
			for (int i = 0; i < ps.Length; i++) {
				values[i] = i < args.Length ? Parse(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
			}
		} catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException) {
			Console.WriteLine("bad argument for " + typeName + "." + methodName + ": " + e.Message);
			return;
		}
		try {
			object result = method.Invoke(target, values);
			if (method.ReturnType != typeof(void)) Console.WriteLine(typeName + "." + methodName + " -> " + result);
		} catch (TargetInvocationException e) {
			EngineRuntime.Report(e.InnerException);
		}
	}

	/// <summary>An object parameter is the object at that path, or its component of that type.</summary>
	static object Parse(string text, Type type)
	{
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
			GameObject go = GameObject.Find(text);
			if (go == null) throw new ArgumentException("no active object at " + text);
			return type == typeof(GameObject) ? go : go.GetComponent(type) ?? throw new ArgumentException("no " + type.Name + " on " + text);
		}
		if (type.IsEnum) return Enum.Parse(type, text, true);
		return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
	}
}

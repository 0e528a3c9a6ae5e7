// Stand-in for the iTween tweening library. A tween is an iTween component on the object it
// moves, stepped each frame in Update from its arguments (a Hashtable, see Hash): "time" (or
// "speed" for moves), "delay", "easeType", "islocal", "ignoretimescale", the target ("position"
// or "path" for MoveTo, "amount" for MoveBy, RotateBy and ShakeRotation, "rotation" for RotateTo,
// "from"/"to" for ValueTo; or "x", "y", "z" for single axes), "looktarget"/"orientToPath" to turn the object while it moves, and the
// callbacks "onstart", "onupdate" and "oncomplete" (a method name, called like SendMessage on
// their "...target" object, default the tweened one, with "...params" or, for onupdate of
// ValueTo, the current value). Stop removes an object's tweens; a finished tween removes itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeOutQuart,
		easeInOutSine,
	}

	enum Kind { MoveTo, MoveBy, RotateTo, RotateBy, ShakeRotation, ValueTo }

	Kind kind;
	Hashtable args;
	float duration;
	float delay;
	float elapsed;
	bool begun;
	bool stopped;
	bool local;
	bool ignoreTimeScale;
	EaseType ease = EaseType.easeOutCubic;

	Vector3[] points;
	Vector3 fromVector, toVector;
	float fromValue, toValue;
	bool intValue;

	/// <summary>Builds the argument table from name, value pairs.</summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0) {
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2) table.Add(args[i], args[i + 1]);
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.MoveTo, args); }

	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, Kind.MoveBy, args); }

	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.RotateTo, args); }

	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, Kind.RotateBy, args); }

	public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, Kind.ShakeRotation, args); }

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.ValueTo, args); }

	/// <summary>Stops and removes every tween on the object.</summary>
	public static void Stop(GameObject target)
	{
		if (target == null) return;
		foreach (iTween t in target.GetComponentsInChildren<iTween>(true)) {
			if (t.gameObject != target) continue;
			t.stopped = true;
			Destroy(t);
		}
	}

	/// <summary>Stops the object's tweens, and with includechildren those of the objects below it.</summary>
	public static void Stop(GameObject target, bool includechildren)
	{
		Stop(target);
		if (!includechildren || target == null) return;
		foreach (Transform child in target.transform) Stop(child.gameObject, true);
	}

	static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		if (target == null || args == null) return;
		Hashtable copy = new Hashtable(StringComparer.OrdinalIgnoreCase);
		foreach (DictionaryEntry e in args) copy[e.Key.ToString()] = e.Value;
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = copy;
		tween.duration = copy.ContainsKey("time") ? Convert.ToSingle(copy["time"]) : 1f;
		tween.delay = copy.ContainsKey("delay") ? Convert.ToSingle(copy["delay"]) : 0f;
		tween.local = copy.ContainsKey("islocal") && (bool)copy["islocal"];
		tween.ignoreTimeScale = copy.ContainsKey("ignoretimescale") && (bool)copy["ignoretimescale"];
		if (copy.ContainsKey("easetype")) {
			object e = copy["easetype"];
			tween.ease = e is EaseType et ? et : (EaseType)Enum.Parse(typeof(EaseType), e.ToString(), true);
		}
	}

	void Update()
	{
		if (stopped) return;
		float step = ignoreTimeScale ? EngineRuntimeStep() : Time.deltaTime;
		if (!begun) {
			if (delay > 0f) {
				delay -= step;
				if (delay > 0f) return;
			}
			Begin();
			step = 0f;
		}
		elapsed += step;
		float t = duration <= 0f ? 1f : Mathf.Clamp(elapsed / duration, 0f, 1f);
		Apply(Ease(t), t >= 1f);
		Callback("onupdate", kind == Kind.ValueTo ? CurrentValue(Ease(t)) : null);
		if (t >= 1f) {
			stopped = true;
			Destroy(this);
			Callback("oncomplete", null);
		}
	}

	static float EngineRuntimeStep()
	{
		return EngineRuntime.FrameStep;
	}

	/// <summary>Reads where the tween starts and ends, as it stands when its delay is over.</summary>
	void Begin()
	{
		begun = true;
		Transform tr = transform;
		switch (kind) {
			case Kind.MoveTo:
			case Kind.MoveBy: {
				Vector3 start = local ? tr.localPosition : tr.position;
				List<Vector3> list = new List<Vector3> { start };
				if (kind == Kind.MoveBy) {
					Vector3 amount = Axes("amount", Vector3.zero);
					bool world = args.ContainsKey("space") && args["space"].ToString().Equals("world", StringComparison.OrdinalIgnoreCase);
					list.Add(start + (world || local ? amount : tr.rotation * amount));
				} else if (args["path"] is Vector3[] path) {
					list.AddRange(path);
				} else if (args["path"] is Transform[] pathTransforms) {
					foreach (Transform p in pathTransforms) list.Add(local ? p.localPosition : p.position);
				} else {
					list.Add(args.ContainsKey("position") ? PointOf(args["position"], start) : Axes("position", start));
				}
				points = list.ToArray();
				if (args.ContainsKey("speed")) {
					float speed = Convert.ToSingle(args["speed"]);
					duration = speed > 0f ? PathLength() / speed : 0f;
				}
				break;
			}
			case Kind.RotateTo:
				fromVector = local ? tr.localEulerAngles : tr.eulerAngles;
				toVector = args["rotation"] is Transform rt ? (local ? rt.localEulerAngles : rt.eulerAngles) : Axes("rotation", fromVector);
				toVector = new Vector3(Closest(fromVector.x, toVector.x), Closest(fromVector.y, toVector.y), Closest(fromVector.z, toVector.z));
				break;
			case Kind.RotateBy:
				fromVector = local ? tr.localEulerAngles : tr.eulerAngles;
				toVector = fromVector + Axes("amount", Vector3.zero) * 360f;
				break;
			case Kind.ShakeRotation:
				fromVector = local ? tr.localEulerAngles : tr.eulerAngles;
				toVector = Axes("amount", Vector3.zero);
				ease = EaseType.linear;
				break;
			case Kind.ValueTo:
				intValue = args["from"] is int;
				if (args["from"] is Vector3 fv) {
					fromVector = fv;
					toVector = (Vector3)args["to"];
				} else {
					fromValue = Convert.ToSingle(args["from"]);
					toValue = Convert.ToSingle(args["to"]);
				}
				break;
		}
		Callback("onstart", null);
	}

	/// <summary>The vector argument of that name, else one made of the "x", "y", "z" arguments given, the rest from fallback.</summary>
	Vector3 Axes(string name, Vector3 fallback)
	{
		if (args[name] is Vector3 v) return v;
		return new Vector3(
			args.ContainsKey("x") ? Convert.ToSingle(args["x"]) : fallback.x,
			args.ContainsKey("y") ? Convert.ToSingle(args["y"]) : fallback.y,
			args.ContainsKey("z") ? Convert.ToSingle(args["z"]) : fallback.z);
	}

	Vector3 PointOf(object target, Vector3 fallback)
	{
		if (target is Vector3 v) return v;
		if (target is Transform t) return local ? t.localPosition : t.position;
		return fallback;
	}

	float PathLength()
	{
		float length = 0f;
		for (int i = 1; i < points.Length; i++) length += Vector3.Distance(points[i - 1], points[i]);
		return length;
	}

	/// <summary>The end angle taken the short way round from the start angle.</summary>
	static float Closest(float from, float to)
	{
		float d = (to - from) % 360f;
		if (d > 180f) d -= 360f;
		if (d < -180f) d += 360f;
		return from + d;
	}

	void Apply(float e, bool last)
	{
		Transform tr = transform;
		switch (kind) {
			case Kind.MoveTo:
			case Kind.MoveBy: {
				Vector3 p = last ? points[points.Length - 1] : PointOnPath(e);
				if (local) tr.localPosition = p; else tr.position = p;
				if (args.ContainsKey("looktarget")) {
					object look = args["looktarget"];
					tr.LookAt(look is Transform lt ? lt.position : (Vector3)look);
				} else if (args.ContainsKey("orienttopath") && (bool)args["orienttopath"] && !last) {
					Vector3 ahead = PointOnPath(Mathf.Clamp(e + 0.05f, 0f, 1f));
					if (!local && Vector3.Distance(ahead, p) > 0f) tr.LookAt(ahead);
				}
				break;
			}
			case Kind.RotateTo:
			case Kind.RotateBy: {
				Vector3 r = Vector3.Lerp(fromVector, toVector, e);
				if (local) tr.localEulerAngles = r; else tr.eulerAngles = r;
				break;
			}
			case Kind.ShakeRotation: {
				Vector3 r = fromVector;
				if (!last) {
					float strength = 1f - e;
					r += new Vector3(UnityEngine.Random.Range(-toVector.x, toVector.x), UnityEngine.Random.Range(-toVector.y, toVector.y), UnityEngine.Random.Range(-toVector.z, toVector.z)) * strength;
				}
				if (local) tr.localEulerAngles = r; else tr.eulerAngles = r;
				break;
			}
		}
	}

	/// <summary>The point a fraction of the way along the path, by length.</summary>
	Vector3 PointOnPath(float e)
	{
		float length = PathLength();
		if (length <= 0f) return points[points.Length - 1];
		float want = length * e;
		for (int i = 1; i < points.Length; i++) {
			float seg = Vector3.Distance(points[i - 1], points[i]);
			if (want <= seg || i == points.Length - 1) return Vector3.Lerp(points[i - 1], points[i], seg <= 0f ? 1f : want / seg);
			want -= seg;
		}
		return points[points.Length - 1];
	}

	object CurrentValue(float e)
	{
		if (args["from"] is Vector3) return Vector3.Lerp(fromVector, toVector, e);
		float v = Mathf.Lerp(fromValue, toValue, e);
		if (intValue) return (int)Math.Round(v);
		return v;
	}

	/// <summary>Calls the named method on every script of the callback's target object.</summary>
	void Callback(string name, object value)
	{
		if (!args.ContainsKey(name) || args[name] == null) return;
		GameObject target = args[name + "target"] as GameObject ?? gameObject;
		object param = value ?? (args.ContainsKey(name + "params") ? args[name + "params"] : null);
		if (args[name] is Action action) {
			action();
			return;
		}
		string method = args[name].ToString();
		if (target == null) return;
		foreach (MonoBehaviour script in target.GetComponentsInChildren<MonoBehaviour>(true)) {
			if (script.gameObject != target) continue;
			for (Type t = script.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo m = FindMethod(t, method, param);
				if (m == null) continue;
				m.Invoke(script, m.GetParameters().Length == 0 ? null : new[] { param });
				break;
			}
		}
	}

	static MethodInfo FindMethod(Type t, string name, object param)
	{
		foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
			if (m.Name != name) continue;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0 || (ps.Length == 1 && (param == null || ps[0].ParameterType.IsInstanceOfType(param)))) return m;
		}
		return null;
	}

	static float Ease(EaseType type, float t)
	{
		switch (type) {
			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
			case EaseType.easeOutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
			case EaseType.easeInOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
			default: return t;
		}
	}

	float Ease(float t)
	{
		return Ease(ease, t);
	}
}

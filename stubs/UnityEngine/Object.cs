// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares
// equal to null, as in Unity; Instantiate clones a GameObject hierarchy with its components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Once its destroyed flag is set, an object counts as null for ==, !=, Equals and the bool
	/// conversion, and Destroy skips it; two live objects are equal only when they are the same
	/// reference.
	/// </summary>
	public class Object
	{
		internal bool destroyed;
		string objectName = string.Empty;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			if (other is Object o) return this == o;
			return other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		internal virtual Object CloneAsset()
		{
			return (Object)MemberwiseClone();
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineRuntime.ScheduleDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.keptOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			return EngineRuntime.Clone(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = EngineRuntime.Clone(original, null);
			Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			if (t != null) {
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)EngineRuntime.Clone(original, null);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return EngineRuntime.FindObjects(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return EngineRuntime.FindObjects(typeof(T)).Cast<T>().ToArray();
		}
	}

	/// <summary>Marks a private field as serialized (filled by a scene, copied by Instantiate).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	/// <summary>A data asset; its fields are all there is to it.</summary>
	public class ScriptableObject : Object
	{
	}
}

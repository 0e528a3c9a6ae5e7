// Stand-in for Unity's rendering, animation, particle and physics components. Nothing is drawn
// or simulated: each keeps the values set on it. Camera projects points with a plain
// perspective of its field of view; an animator state has no clip, so it is complete at once.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] materialList = { new Material() };

		public Material material
		{
			get { return materialList[0]; }
			set { materialList[0] = value; }
		}

		public Material[] materials
		{
			get { return (Material[])materialList.Clone(); }
			set { materialList = value; }
		}
	}

	public class LineRenderer : Renderer
	{
		public void SetVertexCount(int count) { }

		public void SetPosition(int index, Vector3 position) { }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		public static Camera main
		{
			get
			{
				foreach (Object o in EngineRuntime.FindObjects(typeof(Camera))) {
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		float Focal()
		{
			return Screen.height * 0.5f / (float)System.Math.Tan(fieldOfView * 0.5f * System.Math.PI / 180.0);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			if (System.Math.Abs(v.z) < 1e-6f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
			float f = Focal() / v.z;
			return new Vector3(Screen.width * 0.5f + v.x * f, Screen.height * 0.5f + v.y * f, v.z);
		}

		/// <summary>There is no physics to cast the ray into (Physics.RaycastAll hits nothing), so it carries nothing.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray();
		}
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime;
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;

		public void Play(string stateName) { Play(stateName, 0, 0f); }

		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }

		public void Play(string stateName, int layer, float normalizedTime) { }

		public void SetBool(string name, bool value) { }

		public void SetTrigger(string name) { }

		/// <summary>No state has a clip here, so the current one has always run to its end.</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			return new AnimatorStateInfo { normalizedTime = 1f };
		}
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4,
	}

	public class AnimationState : Object
	{
		public float speed = 1f;
		public float time;
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode) { return false; }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public class Collider : Component
	{
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class BoxCollider : Collider
	{
	}

	/// <summary>There is no physics scene: a ray hits nothing.</summary>
	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return new RaycastHit[0]; }
	}

	public class CanvasRenderer : Component
	{
		public void SetAlpha(float alpha) { }
	}

	/// <summary>There is no Java VM: the activity's package manager lists no installed app.</summary>
	public class AndroidJavaObject
	{
		readonly string className;

		internal AndroidJavaObject(string className) { this.className = className; }

		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName); }

		public T Get<T>(string fieldName) { return Answer<T>(fieldName); }

		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }

		T Answer<T>(string member)
		{
			Debug.Log("AndroidJavaObject " + className + "." + member + ": no Java VM on this device");
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + member);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

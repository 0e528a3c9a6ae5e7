// Stand-in for UnityEngine.Transform and RectTransform: the object hierarchy (parent, children,
// sibling order, Find) and position, rotation and scale, local and world, computed for real.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPositionField = Vector3.zero;
		Quaternion localRotationField = Quaternion.identity;
		Vector3 localScaleField = Vector3.one;

		public Transform parent
		{
			get { return parentField; }
			set { SetParent(value, true); }
		}

		internal Transform root
		{
			get { return parentField == null ? this : parentField.root; }
		}

		public int childCount { get { return children.Count; } }

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(children).GetEnumerator();
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentField) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			parentField?.children.Remove(this);
			parentField = p;
			p?.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScaleField = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive) EngineRuntime.ActiveChanged(gameObject, isActive);
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public void SetSiblingIndex(int index)
		{
			List<Transform> list = parentField != null ? parentField.children : null;
			// A transform with no parent keeps its place in this stub, whereas Unity also reorders
			// root objects among the scene's roots.
			if (list == null) return;
			list.Remove(this);
			list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
		}

		/// <summary>Finds a child by name or by a path of names ("Panel/Button").</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/')) {
				Transform next = t.FindDirect(part);
				// Unlike Unity, which gives null for a missing child, under a placeholder object a
				// missing name is made as a new placeholder child, so the path goes on.
				if (next == null && t.gameObject.isPlaceholder) {
					next = EngineRuntime.NewPlaceholder(part, t).transform;
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		internal Transform FindDirect(string n)
		{
			foreach (Transform c in children) {
				if (c.name == n && !c.destroyed) return c;
			}
			return null;
		}

		public Vector3 localPosition
		{
			get { return localPositionField; }
			set { localPositionField = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationField; }
			set { localRotationField = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleField; }
			set { localScaleField = value; }
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 ps = parentField == null ? Vector3.one : parentField.lossyScale;
				return new Vector3(ps.x * localScaleField.x, ps.y * localScaleField.y, ps.z * localScaleField.z);
			}
		}

		public Vector3 position
		{
			get
			{
				if (parentField == null) return localPositionField;
				Vector3 ps = parentField.lossyScale;
				// The parent's lossyScale is applied per axis and then its rotation; Unity
				// composes full matrices, so results can differ under non-uniform scale above a
				// rotated parent.
				Vector3 scaled = new Vector3(localPositionField.x * ps.x, localPositionField.y * ps.y, localPositionField.z * ps.z);
				return parentField.position + parentField.rotation * scaled;
			}
			set
			{
				if (parentField == null) {
					localPositionField = value;
					return;
				}
				Vector3 v = Quaternion.Inverse(parentField.rotation) * (value - parentField.position);
				Vector3 ps = parentField.lossyScale;
				localPositionField = new Vector3(Div(v.x, ps.x), Div(v.y, ps.y), Div(v.z, ps.z));
			}
		}

		public Quaternion rotation
		{
			get { return parentField == null ? localRotationField : parentField.rotation * localRotationField; }
			set { localRotationField = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationField.eulerAngles; }
			set { localRotationField = Quaternion.Euler(value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }

		public Vector3 up { get { return rotation * Vector3.up; } }

		/// <summary>Rotates by Euler angles (degrees) about the object's own axes.</summary>
		public void Rotate(Vector3 eulers)
		{
			localRotationField = localRotationField * Quaternion.Euler(eulers);
		}

		public void Rotate(float x, float y, float z)
		{
			Rotate(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotationField = localRotationField * Quaternion.AngleAxis(angle, axis);
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.magnitude < 1e-5f) return;
			rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// A plain field in this stub that nothing reads or moves; Unity's anchoredPosition is a
		/// property tied to the transform's position and anchors.
		/// </summary>
		public Vector2 anchoredPosition;
	}
}

// Stand-in for Unity's Transform and RectTransform: the object hierarchy and its poses. Not Unity's code; written from the game's calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component
	{
		// Plain fields only: Instantiate copies a Transform with MemberwiseClone, then ResetHierarchy.
		Transform parentT;
		internal List<Transform> children = new List<Transform>();
		Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;

		public Quaternion localRotation
		{
			get { return lr; }
			set { lr = Quaternion.Normalize(value); }
		}

		public Transform parent
		{
			get { return parentT; }
			set { SetParent(value, true); }
		}

		public Transform root => parentT == null ? this : parentT.root;
		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		/// <summary>The direct child with that name, or null.</summary>
		public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

		public Transform FindChild(string name) => Find(name);

		internal void ResetHierarchy()
		{
			parentT = null;
			children = new List<Transform>();
		}

		public void SetParent(Transform p) => SetParent(p, true);

		/// <summary>worldPositionStays keeps the world position, rotation and (axis by axis) scale.</summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentT))
			{
				return;
			}
			Vector3 pos = position, scale = LossyScale();
			Quaternion rot = rotation;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.LossyScale();
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
		}

		Vector3 LossyScale() => parentT == null ? localScale : Vector3.Scale(parentT.LossyScale(), localScale);

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		/// <summary>Local point to world: scale, rotate, translate, then the same up the parent chain.</summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + lr * Vector3.Scale(localScale, p);
			return parentT == null ? v : parentT.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(lr) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		/// <summary>Turns by Euler angles (degrees) about the object's own axes.</summary>
		public void Rotate(Vector3 eulers) => localRotation = lr * Quaternion.Euler(eulers);

		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

		/// <summary>Points forward at the target with the world up as up; nothing happens when the target is here.</summary>
		public void LookAt(Transform target)
		{
			Vector3 d = target.position - position;
			if (d.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(d, Vector3.up);
			}
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		/// <summary>The rect in local space around the pivot (anchors taken as coinciding, so the size is sizeDelta).</summary>
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
		}
	}
}

// Stand-in for Unity's Camera: a perspective view that turns screen and viewport points into rays. Not Unity's code; written from the game's calls.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>Vertical, in degrees.</summary>
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float aspect => (float)Screen.width / Screen.height;

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main => Host.AllComponents<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

		/// <summary>A ray from the near plane through the pixel (z ignored).</summary>
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));

		/// <summary>A ray from the near plane through the viewport point (0..1 across the view; z ignored).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			Vector3 p = new Vector3((2f * position.x - 1f) * h * aspect, (2f * position.y - 1f) * h, 1f) * nearClipPlane;
			Quaternion r = transform.rotation;
			return new Ray(transform.position + r * p, r * p);
		}
	}
}

// Stand-in for the game engine's Camera (a plain render stand-in: Render fills the target texture with the
// background colour) and Renderer/TrailRenderer (state only).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public Color backgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
		public RenderTexture targetTexture;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;

		public static Camera main
		{
			get
			{
				foreach (Object o in Engine.FindObjects(typeof(Camera), false, false))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		/// <summary>
		/// Setting aspect does nothing here. In Unity, a set aspect overrides the ratio taken from
		/// the pixel size until ResetAspect is called.
		/// </summary>
		public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } set { } }

		// Renders nothing: the target texture (if any) is left filled with the background colour.
		public void Render()
		{
			if (targetTexture != null) targetTexture.Fill(backgroundColor);
		}

		float HalfHeightAt(float distance)
		{
			return orthographic ? orthographicSize : Mathf.Abs(distance) * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float half = HalfHeightAt(position.z);
			float unitsPerPixel = pixelHeight == 0 ? 0f : 2f * half / pixelHeight;
			Vector3 local = new Vector3((position.x - pixelWidth * 0.5f) * unitsPerPixel, (position.y - pixelHeight * 0.5f) * unitsPerPixel, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half = HalfHeightAt(local.z);
			float pixelsPerUnit = half == 0f ? 0f : pixelHeight / (2f * half);
			return new Vector3(local.x * pixelsPerUnit + pixelWidth * 0.5f, local.y * pixelsPerUnit + pixelHeight * 0.5f, local.z);
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; }
		public int sortingOrder { get; set; }
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		/// <summary>
		/// Clear does nothing because this stub keeps no trail points, while Unity's Clear removes
		/// every point of the trail.
		/// </summary>
		public void Clear() { }
	}
}

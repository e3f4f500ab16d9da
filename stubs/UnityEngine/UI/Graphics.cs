// Stand-in for the game engine's UnityEngine.UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage).
// Plain: the values are stored, nothing is drawn. Graphics with raycastTarget are what RaycastAll hits.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Graphics only store their colour, raycast flag, material, text, sprite or texture; a graphic
	/// without its own material shares one default material that is made on first read.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		[SerializeField] protected Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		static Material s_DefaultUI;

		// As the engine: without a material of its own a graphic answers the shared default UI material.
		public virtual Material material
		{
			get
			{
				if (m_Material != null) return m_Material;
				if (s_DefaultUI == null) s_DefaultUI = new Material(Shader.Find("UI/Default"));
				return s_DefaultUI;
			}
			set { m_Material = value; }
		}
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] Font m_Font;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] bool m_FillCenter = true;
		[SerializeField] float m_FillAmount = 1.0f;
		Sprite m_OverrideSprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
		public bool fillCenter { get { return m_FillCenter; } set { m_FillCenter = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}
}

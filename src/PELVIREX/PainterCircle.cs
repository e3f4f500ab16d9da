/*
 * Sizes and colors the circle overlay image from a screen-space drag, and passes a ring thickness
 * to the overlay's material through `_Rad`.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX{
	public class PainterCircle : PainterShape {

		public RectTransform circle;

		private Material material;

		public override void Set(Vector2 start, Vector2 end) {
			float distance = Vector2.Distance(start, end) / painter.canvas.scaleFactor;
			float diameter = distance / sheetScaleTrans.localScale.x;
			float frame;
			if (painter.ToolRadius == 0) {
				frame = 1f - painter.ScaleFactor / diameter;
			} else {
				// The ring is clamped at 0 and the overlay size is twice the scaled drag length,
				// so the drag length acts as the radius.
				frame = 1f - ((painter.ToolRadius * 4 * painter.ScaleFactor + 1f) / diameter);
			}

			if (frame < 0) {
				frame = 0f;
			}
			material.SetFloat("_Rad", frame);

			diameter *= 2;
			circle.sizeDelta = new Vector2(diameter, diameter);
		}

		public void On(Color color, Vector2 start) {
			On();
			painter.canvas.pixelPerfect = false;
			circle.position = UICalc.ScreenToUIposition(start, painter.canvas);
			material = circle.GetComponent<Image>().material;
			circle.sizeDelta = Vector2.zero;
			circle.GetComponent<Image>().color = color;
		}

	}
}

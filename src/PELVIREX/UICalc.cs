using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// Conversions between screen pixels and UI positions, and aspect-ratio fitting.
    /// </summary>
    public static class UICalc
    {
        /// <summary>
        /// The size w x h scaled (up or down) to the largest size that fits maxW x maxH with the same
        /// aspect ratio, e.g. 2000 x 1000 into 500 x 500 gives 500 x 250.
        /// </summary>
        public static Vector2 MatchAspectUpTo(float w, float h, float maxW, float maxH)
        {
            if (w <= 0 || h <= 0)
                return Vector2.zero;
            float scale = Mathf.Min(maxW / w, maxH / h);
            return new Vector2(w * scale, h * scale);
        }

        /// <summary>
        /// The size w x h scaled to the width maxW with the same aspect ratio.
        /// </summary>
        public static Vector2 MatchAspectUpToWidth(float w, float h, float maxW)
        {
            if (w <= 0)
                return Vector2.zero;
            return new Vector2(maxW, h * maxW / w);
        }

        public static Canvas FindMyCanvas(Transform transform)
        {
            return transform.GetComponentInParent<Canvas>();
        }

        /// <summary>
        /// The UI (world) position under the screen point.
        /// </summary>
        public static Vector3 ScreenToUIposition(Vector3 screenPosition, Canvas canvas)
        {
            // On a screen-space overlay canvas UI positions are screen pixels.
            Camera cam = CanvasCamera(canvas);
            if (cam == null)
                return new Vector3(screenPosition.x, screenPosition.y, canvas != null ? canvas.transform.position.z : 0);
            float distance = canvas.transform.position.z - cam.transform.position.z;
            return cam.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, distance));
        }

        /// <summary>
        /// The screen point of the element's pivot; cam is the canvas camera (null for an overlay
        /// canvas).
        /// </summary>
        public static Vector3 UItoScreenPosition(RectTransform rt, Camera cam = null)
        {
            if (cam == null)
                return new Vector3(rt.position.x, rt.position.y, 0);
            return cam.WorldToScreenPoint(rt.position);
        }

        /// <summary>
        /// The box the element covers in UI (world) space.
        /// </summary>
        public static Bounds GetUIBounds(RectTransform rt, Canvas canvas)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Bounds bounds = new Bounds(corners[0], Vector3.zero);
            for (int i = 1; i < 4; i++)
                bounds.Encapsulate(corners[i]);
            return bounds;
        }

        /// <summary>
        /// The image's rectangle in screen pixels.
        /// </summary>
        public static Rect ImagePositionOnScreen(Image image)
        {
            return image.rectTransform.GetScreenRect(FindMyCanvas(image.transform));
        }

        /// <summary>
        /// The pixel of the image's texture under the screen position, for the image shown in
        /// imageRect (from ImagePositionOnScreen).
        /// </summary>
        public static Vector2 ImagePixel(Vector3 position, Image image, Rect imageRect)
        {
            Texture2D texture = image.sprite.texture;
            float x = (position.x - imageRect.x) / imageRect.width * texture.width;
            float y = (position.y - imageRect.y) / imageRect.height * texture.height;
            return new Vector2(Mathf.Clamp((int)x, 0, texture.width - 1), Mathf.Clamp((int)y, 0, texture.height - 1));
        }

        private static Camera CanvasCamera(Canvas canvas)
        {
            if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return null;
            return canvas.worldCamera;
        }
    }
}

/*
 * Holds the working copy of a texture's pixels for a flood fill, with a visited flag per pixel and
 * the two pending-scan queues.
 */
using UnityEngine;	
using System.Collections;

namespace PELVIREX {
	public class FloodFillObject {	
		public Queue 		dirX;
		public Queue 		dirY;
		public Color32[]	colors32;
		public bool[]		visited;
		public int 			width;
		public int			height;

		public FloodFillObject(Texture2D tex) {
			width = tex.width;
			height = tex.height;
			dirX = new Queue();
			dirY = new Queue();
			colors32 = tex.GetPixels32();
			visited = new bool[colors32.Length];
		}
		public Color32 GetFFC(int x, int y) {
			// Row-major index with the bottom row first, as GetPixels32 returns them; e.g. width
			// 100 and (5, 2) give index 205.
			return colors32[width*y+x];
		}

		public bool FillFFC(int x, int y, Color32 newColor, Color32 oldColor) {
			int i = width*y+x;
			// Visited pixels are refused, so the fill ends even when the new colour equals the old
			// one.
			if ( visited[i] ) {
				return false;
			}
			// Alpha is ignored when matching.
			if ( colors32[i].r == oldColor.r &&
				 colors32[i].g == oldColor.g &&
				 colors32[i].b == oldColor.b
				) {
					colors32[i] = newColor;					
					visited[i] = true;
					return true;
			}
			return false;
		}

		public void SetFFC(int x, int y, Color32 color) {
			int i = width*y+x;
			colors32[i] = color;
			visited[i] = true;
		}

		public void Clear() {
			// After Clear the object cannot be used for another fill.
			visited = null;
			colors32 = null;
			dirX.Clear();
			dirY.Clear();
		}

	}
}

/*
 * Flood-fills a region of matching colour on a worker thread and returns the new pixel array
 * through a callback. Execute goes through the static instance set in Awake and is ignored while a
 * fill is running. The fill alternates scans: each horizontal run queues its pixels for vertical
 * scans, and each vertical run queues its pixels for horizontal scans, until both queues are
 * empty.
 */
using UnityEngine;	

namespace PELVIREX {
	public class FloodFill : MonoBehaviour {
		public static FloodFill self;
		FloodFillObject			fo;
		Colors32Method			callback;
		bool					working;

		void Awake() {
			self = this;
		}

		public static void Execute(Texture2D tex, Vector2 p, Color32 newColor, Colors32Method callback) {
			if ( !self.working ) {
				self.working = true;
				self.Fill(tex, p, newColor);
				self.callback = callback;
			}
		}

		void Fill(Texture2D tex, Vector2 p, Color32 newColor) {
			fo = new FloodFillObject(tex);
			Async.OperationToDo( //Do it in another thread
				delegate(object o) {
					try {
						Color32 oldColor = fo.GetFFC((int)p.x, (int)p.y);
						fo.SetFFC((int)p.x, (int)p.y, newColor);
						FillOnTextureDirX((int)p.x, (int)p.y, oldColor, newColor);
						FillOnTextureDirY((int)p.x, (int)p.y, oldColor, newColor);
						// Takes one item from each queue per pass; the loop ends only when both
						// are empty, and the visited flags stop any pixel from being queued twice.
						while( true ) {
							if ( fo.dirX.Count > 0 ) {
								Vector2int v = (Vector2int)fo.dirX.Dequeue();
								FillOnTextureDirX(v.x, v.y, oldColor, newColor);
							}
							if ( fo.dirY.Count > 0 ) {
								Vector2int v = (Vector2int)fo.dirY.Dequeue();
								FillOnTextureDirY(v.x, v.y, oldColor, newColor);
							}
							if ( fo.dirX.Count == 0 && fo.dirY.Count == 0 ) {
								break;
							}
						}
						return true;
					}
					catch (System.Exception e) {
						Debug.Log(e.ToString());
						return false;
					}
				}, null, FillEnd, null
			);
		}

		void FillEnd(object o) {
			working = false;
			// The worker's bool result arrives here; only on success are the pixels delivered and
			// the work buffers released.
			if ( (bool)o ) {
				callback(fo.colors32);
				fo.Clear();
			}
		}

		void FillOnTextureDirY(int x0, int y0, Color32 oldColor, Color32 newColor) {
			int x, y;
			//UP
			x = x0;
			y = y0+1;
			// Stops at the first pixel that differs in colour or was already filled.
			while ( y < fo.height ) {
				if ( fo.FillFFC(x, y, newColor, oldColor) ) {
					fo.dirX.Enqueue(new Vector2int(x,y));
				}
				else {
					break;
				}
				y++;
			}
			//DOWN
			x = x0;
			y = y0-1;
			while ( y >= 0 ) {
				if ( fo.FillFFC(x, y, newColor, oldColor) ) {
					fo.dirX.Enqueue(new Vector2int(x,y));
				}
				else {
					break;
				}
				y--;
			}
		}

		void FillOnTextureDirX(int x0, int y0, Color32 oldColor, Color32 newColor) {
			int x, y;
			
			//RIGHT
			x = x0+1;
			y = y0;
			while ( x < fo.width ) {
				if ( fo.FillFFC(x, y, newColor, oldColor) ) {
					fo.dirY.Enqueue(new Vector2int(x,y));
				}
				else {
					break;
				}
				x++;
			}

			//LEFT
			x = x0-1;
			y = y0;
			while ( x >= 0 ) {
				if ( fo.FillFFC(x, y, newColor, oldColor) ) {
					fo.dirY.Enqueue(new Vector2int(x,y));
				}
				else {
					break;
				}
				x--;
			}
		}
	}
}

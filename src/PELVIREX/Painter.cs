/*
 * Runs a paint screen that edits a texture, `tex`, and returns the result through a callback. Each
 * input frame, `Painting` sends the pointer to the selected tool. Pen and rubber stamp brush
 * pixels straight into `tex`. Line, rect, quad and circle move an overlay shape that becomes a
 * layer when the gesture ends, and the user accepts or cancels that layer. Each finished change is
 * recorded with `events.AddEvent` for undo and redo. `OnAppStart` must set the static `self`
 * before `Open` is called. `OnRun` creates the event history, and on the next frame it computes
 * the sheet corners and selects the pen.
 */
using UnityEngine;
using System.Collections; 
using UnityEngine.UI;

namespace PELVIREX{
	public class Painter : Sheet {

		public PainterSheet painterSheet;
		public GameObject root;
		public Canvas canvas;
		public Button prev, next;
		public Image colorButtonImg;

		/// <summary>
		/// Receives the edited texture on accept, or null on cancel or when nothing changed.
		/// </summary>
		protected Texture2DMethod Callback;

		public RectTransform ShLB, ShRU;

		/// <summary>
		/// Screen positions of the sheet's lower-left and upper-right corner markers, set by
		/// `CalcCorners`; `ScreenToTexture` uses them to map pointer positions into the texture.
		/// </summary>
		private Vector2  screenShLB, screenShRU;
		private int sheetWidth, sheetHeight;

		public GameObject pickerPrefab;

		public Image[] btns;
		public Color choosenToolColor;

		/// <summary>
		/// Square stamp mask built by `ChangeSize`; each true cell is painted around the point
		/// being drawn.
		/// </summary>
		public bool[,] brush;

		/// <summary>
		/// Holds a texture position for pen and rubber, but a screen position for the shape tools,
		/// because `FirstPoint` stores the raw pointer position.
		/// </summary>
		private Vector2 firstDrawPos = Vector3.zero;
		public PS ps;
		private bool active = true;
		public enum Tool{Pen, Rubber, Line, Rect, Quad, Circle, Fill, ColorPick, Hand}

		private Tool tool;
		/// <summary>
		/// Per-stroke mask of pixels already painted, sized to the texture; `PutPixel` needs it to
		/// be non-null.
		/// </summary>
		private bool[,] table;

		public PainterLine line;
		public PainterCircle circle;
		public PainterRect rect;

		[HideInInspector] public int brushWidth;
		private int halfBrushWidth;
		private int size = 1;
		public int ToolRadius{
			get{return size;}
		}
		public GameObject rendererPrefab;

		public Text sizeTxt;

		/// <summary>
		/// Clones the sheet, hides the clone's RawImage and destroys the objects in its `E` array.
		/// It then renders the clone at the texture's size and merges the result into `tex` through
		/// `RenderCallback`.
		/// </summary>
		public void RenderCurrent(){
			GameObject rendererObj = Instantiate(rendererPrefab);
			RenderCanvas rendererCanvas = rendererObj.GetComponent<RenderCanvas>();

			GameObject renderSheet = Instantiate(painterSheet.gameObject);
			renderSheet.GetComponent<RawImage>().enabled = false;
			
			PainterSheet painterSh = renderSheet.GetComponent<PainterSheet>();
			for(int i=0; i<painterSh.E.Length; i++){
				Destroy(painterSh.E[i]);
			}

			rendererCanvas.Render(tex.width, tex.height, RenderCallback, renderSheet.GetComponent<RectTransform>(),
				true, RenderCanvas.Content.Destroy);
		}

		/// <summary>
		/// Destroys the temporary texture only after merging it and recording the change.
		/// </summary>
		private void RenderCallback(Texture2D topTexture){
			tex.Merge(topTexture);
			events.AddEvent();
			Destroy(topTexture);
		}

		/// <summary>
		/// True while a gesture is in progress. It is set by the tools on their first frame and
		/// cleared by `StopPainting` or `CancelCurrentMove`.
		/// </summary>
		private bool gotStart = false;
        
		#region UNITY METHODS
		public override void OnRun() {
			events = new PainterEvents();
			events.Set(tex, this);
			StartCoroutine(RunCo());
		}

		/// <summary>
		/// Waits one frame before measuring the corners, so that the UI layout has been applied.
		/// </summary>
		IEnumerator RunCo() {
			yield return null;
			CalcCorners();
			Painter.self.painterSheet.running = true;
			// The pen is chosen once the sheet runs, since SetTool does nothing before.
			SetTool(0);
			root.SetActive(true);
		}

		public override void OnAppStart() {
			Painter.self = this;
		} 
		#endregion
        
        
		/// <summary>
		/// `Callback` is assigned after `OpenSelf`, so a later open replaces the earlier receiver.
		/// </summary>
		public static void Open(Texture2D texture, Texture2DMethod callback) {
			self.OpenSelf(texture, true);
			self.Callback = callback;
		}

		public static void Open(int width, int height, Texture2DMethod callback) {
			self.OpenSelf(width, height);
			self.Callback = callback;
		}

		public void GetImageFromCamera() {
			Native.LoadImage.FromCamera(DeviceCallback);
		}

		public void GetImageFromGallery() {
			Native.LoadImage.FromGallery(DeviceCallback);
		}

		/// <summary>
		/// Load result from camera or gallery: copy into tex, cap height at 1000 px keeping aspect,
		/// then record undo.
		/// </summary>
		private void DeviceCallback(Texture2D texture) {
			
			if(texture != null) {
				tex.Resize(texture.width, texture.height);
				tex.SetPixels32(texture.GetPixels32());
				tex.Apply();
				Destroy(texture);
                
				if(tex.height > 1000) {
					float ratio = 1000f / tex.height;
					TextureScale.Scale(tex, Mathf.CeilToInt(tex.width * ratio), 1000, FilterMode.Bilinear);              
				}                
				events.AddEvent();
				Adjust();
				CalcCorners();
			} else {
				UI.Dialogs.Information.Create(MyExtensions.LangGet("information"), MyExtensions.LangGet("pickImgFailed"));
			}
		}

		/// <summary>
		/// Same as the single-argument overload, but also treats `success == false` as a failure.
		/// </summary>
		private void DeviceCallback(bool success, Texture2D texture) {

			if(success && texture != null) {
				tex.Resize(texture.width, texture.height);
				tex.SetPixels32(texture.GetPixels32());
				tex.Apply();
				Destroy(texture);

				if(tex.height > 1000) {
					float ratio = 1000f / tex.height;
					TextureScale.Scale(tex, Mathf.CeilToInt(tex.width * ratio), 1000, FilterMode.Bilinear);              
				}
				events.AddEvent();
	
				Adjust();
				CalcCorners();
			} else {
				UI.Dialogs.Information.Create(MyExtensions.LangGet("information"), MyExtensions.LangGet("pickImgFailed"));
			}
		}

		
		public void Adjust() {
			Adjust(painterSheet.GetComponent<RectTransform>(), painterSheet.transform.parent.GetComponent<RectTransform>());
		}
        
		/// <summary>
		/// Copies `t` into `tex`, refits the sheet to its parent, records the change, destroys `t`
		/// and then updates the corner mapping.
		/// </summary>
		public  void Set(Texture2D t) {           
			tex.Resize(t.width, t.height);
			tex.SetPixels32(t.GetPixels32());
			tex.Apply();

			RectTransform rt = painterSheet.GetComponent<RectTransform>();
			RectTransform p = painterSheet.transform.parent.GetComponent<RectTransform>();

			Adjust(rt, p);
			events.AddEvent();
			Destroy(t);
			CalcCorners();
		}


		public bool HasChanges() {
			return events.AreThereAnyMoves();
		}

		/// <summary>
		/// Called repeatedly while input lasts; does nothing while `active` is false, which is the
		/// case while the color picker is open. The rubber is the pen drawing in opaque white.
		/// </summary>
		public void Painting() {
			if(active) {
				switch(tool) {
				case Tool.Pen:
					PenDrawing(colorButtonImg.color);
					break;
				case Tool.Rubber:
					PenDrawing(Color.white);
					break;
				case Tool.Line:
					LineDrawing(colorButtonImg.color);
					break;
				case Tool.Rect:					
					RectDrawing(colorButtonImg.color);                    
					break;
				case Tool.Quad:
					QuadDrawing(colorButtonImg.color);                    
					break;
				case Tool.Circle:
					CircleDrawing(colorButtonImg.color);
					break;
				case Tool.Hand:
					Hand();
					break;
				case Tool.Fill:		
					Fill(colorButtonImg.color);
					break;
				case Tool.ColorPick:		
					ColorPick();
					break;
				}
			}
		}

		/// <summary>
		/// The view has moved, so the screen corners must be measured again.
		/// </summary>
		public void HandStop() {
			ps.oneFingerMovement = false;
			CalcCorners();
		}

		/// <summary>
		/// Turns on one-finger panning in `ps` only on the first frame of the gesture.
		/// </summary>
		void Hand() {
			if(!gotStart) {
				gotStart = true;
				ps.oneFingerMovement = true;
				ps.enabled = true;                
			}
		}

		public void ClearWorkspace(){
			UI.Dialogs.PopUpYesNo.Create(MyExtensions.LangGet("clearWorkspace"), null, ClearWorkspaceAccepted );
		}

		/// <summary>
		/// Fills every pixel with opaque white and records the change as one undo step.
		/// </summary>
		private void ClearWorkspaceAccepted(){
			Color32[] colors = new Color32[tex.width*tex.height];
			Color32 white = new Color32(255, 255, 255, 255);

			for(int i=0; i<colors.Length; i++){
				colors[i] = white;
			}
			tex.SetPixels32(colors);
			tex.Apply();

			events.AddEvent();
		}

		/// <summary>
		/// Records an event only when `ToolStop` reports that pixels were written. The shape tools
		/// return false because they only leave behind a pending layer.
		/// </summary>
		public void StopPainting() {
			if(gotStart) {
				if(ToolStop()) {
					events.AddEvent();
				}
				gotStart = false;
			}
		}

		/// <summary>
		/// Discards the in-progress history entry only when `ToolCancel` returns true. That covers
		/// pen and rubber, and also Fill and ColorPick, which break out to `return true`.
		/// </summary>
		public void CancelCurrentMove() {
			if(gotStart) {
				if(ToolCancel()) {
					events.ResetCurrent();
				}
				gotStart = false;
			}
		}

		/// <summary>
		/// Pen and rubber drop the per-stroke mask. Line, rect, quad and circle turn their overlay
		/// into a layer and show the accept and cancel buttons. Quad reuses the rect overlay.
		/// </summary>
		private bool ToolStop() {
			switch(tool) {
			case Tool.Pen:
				table = null;
				System.GC.Collect();
				return true;
			case Tool.Rubber:
				table = null;
				System.GC.Collect();
				return true;
			case Tool.Line:
				layer = line.Create(this);
				LayerButtonsSetActive(true);
				line.Off();
				return false;
			case Tool.Rect:
				layer = rect.Create(this);
				LayerButtonsSetActive(true);
				rect.Off();
				return false;
			case Tool.Quad:
				layer = rect.Create(this);
				LayerButtonsSetActive(true);
				rect.Off();
				return false;
			case Tool.Circle:
				layer = circle.Create(this);
				LayerButtonsSetActive(true);
				circle.Off();
				return false;
			case Tool.Fill:
				return false;
			case Tool.ColorPick:
				return false;
			case Tool.Hand:
				HandStop();
				return false;
			}
			return true;
		}

		public static Painter self;

		public GameObject layerAcceptBtn, layerCancelBtn;
		private PainterEvents events;
		private PainterLayer layer;
		/// <summary>
		/// Only valid while a layer exists, that is, after a shape gesture ended.
		/// </summary>
		public void LayerAccept() {
			layer.Done();
			LayerButtonsSetActive(false);
		}
		public void LayerCancel() {
			layer.Cancel();
			LayerButtonsSetActive(false);
		}

		private void LayerButtonsSetActive(bool active) {
			layerAcceptBtn.SetActive(active);
			layerCancelBtn.SetActive(active);
		}

		private bool ToolCancel() {
			switch(tool) {
			case Tool.Pen:
				table = null;
				System.GC.Collect();
				return true;
			case Tool.Rubber:
				table = null;
				System.GC.Collect();
				return true;
			case Tool.Line:
				line.Off();
				return false;
			case Tool.Rect:
				rect.Off();
				return false;
			case Tool.Quad:
				rect.Off();
				return false;
			case Tool.Circle:
				circle.Off();
				return false;
			case Tool.Fill:				
				break;
			case Tool.ColorPick:				
				break;
			case Tool.Hand:
				return false;
			}
			return true;
		}

		/// <summary>
		/// On the first call, this allocates a fresh per-stroke mask and stamps one dot. Later
		/// calls draw a segment from the last position to the current one and then move the start.
		/// No pixels are written when the pointer has not moved.
		/// </summary>
		void PenDrawing(Color color) {
			if(gotStart) {
				Vector2 vm = ScreenToTexture(VirtualMouse.Position);
				if(firstDrawPos != vm) {
					DrawLineOnTexture(firstDrawPos, vm, color);
					firstDrawPos = vm;
					tex.Apply();
				}
			} else {
				Vector2 fd = ScreenToTexture(VirtualMouse.Position);
				table = new bool[tex.width, tex.height];
				gotStart = true;
				firstDrawPos = fd;
				DrawPoint((int)fd.x, (int)fd.y, color);                
				tex.Apply();
			}

		}

		void RectDrawing(Color color) {
			if(gotStart) {
				Vector2 vm = ScreenToTexture(VirtualMouse.Position);
				if(firstDrawPos != vm) {
					rect.SetWithScreenPos(firstDrawPos, VirtualMouse.Position);
				}
			} else {
				rect.On(color);
				FirstPoint();
			}
		}

		void LineDrawing(Color color) {
			if(gotStart) {
				Vector2 vm = ScreenToTexture(VirtualMouse.Position);
				if(firstDrawPos != vm) {
					line.Set(firstDrawPos, VirtualMouse.Position);
				}
			} else {
				line.On(color, VirtualMouse.Position);
				FirstPoint();
			}
		}

		/// <summary>
		/// Keeps the rectangle square by using the smaller drag extent on both axes. Example: start
		/// (100,100), pointer (130,160) gives x=30, y=60, and v=(130,130). The corners passed on
		/// are (100,130) and (130,100), which is a 30×30 square.
		/// </summary>
		void QuadDrawing(Color color) {
			if(gotStart) {
				Vector2 vm = ScreenToTexture(VirtualMouse.Position);
				if(firstDrawPos != vm) {

					float x = VirtualMouse.Position.x - firstDrawPos.x;
					float y = VirtualMouse.Position.y - firstDrawPos.y;
					float xx = Mathf.Abs(x);
					float yy = Mathf.Abs(y);

					Vector2 v;

					if(xx < yy) {						
						v = firstDrawPos + new Vector2(x, y<0 ? -xx : xx);
					} else {
						v = firstDrawPos + new Vector2(x<0 ? -yy : yy, y);
					}

					Vector2 v1 = new Vector2(firstDrawPos.x, v.y);
					Vector2 v2 = new Vector2(v.x, firstDrawPos.y);
					
					rect.SetWithScreenPos(v1, v2);
				}
			} else {
				rect.On(color);
				FirstPoint();
			}
		}

		void CircleDrawing(Color color) {
			if(gotStart) {
				Vector2 vm = ScreenToTexture(VirtualMouse.Position);
				if(firstDrawPos != vm) {
					circle.SetWithScreenPos(firstDrawPos, VirtualMouse.Position);
				}
			} else {
				circle.On(color, VirtualMouse.Position);
				FirstPoint();
			}
		}

		/// <summary>
		/// The gesture starts only when the pointer maps to x ≥ 0, so a press left of the sheet
		/// draws nothing.
		/// </summary>
		void FirstPoint() {
			if(ScreenToTexture(VirtualMouse.Position).x >= 0) {
				gotStart = true;
				firstDrawPos = VirtualMouse.Position;
			}           
		}

		/// <summary>
		/// Runs once per gesture, because `gotStart` stays true until the gesture stops. The result
		/// arrives asynchronously in `FillDone`.
		/// </summary>
		void Fill(Color32 newColor) {
			if(!gotStart) {
				Vector2 vm = ScreenToTexture(VirtualMouse.Position);
				if(vm.x > 0 && firstDrawPos != vm) {					
					FloodFill.Execute(tex, vm, newColor, FillDone);
				}
				gotStart = true;
			}
		}

		/// <summary>
		/// Runs every frame while the pointer is down, so the picked color follows the finger.
		/// </summary>
		void ColorPick() {
			Vector2 vm = ScreenToTexture(VirtualMouse.Position);
			if(vm.x > 0 && firstDrawPos != vm) {
				colorButtonImg.color = tex.GetPixel((int)vm.x, (int)vm.y);
			}
		}

		void FillDone(Color32[] colors) {
			if(gameObject.activeSelf) {
				StartCoroutine(FillDoneCoroutine(colors));
			}
		}

		/// <summary>
		/// Waits until the gesture has ended, and then applies the fill only if fewer than two
		/// touches are active.
		/// </summary>
		IEnumerator FillDoneCoroutine(Color32[] colors) {
			while(gotStart) {
				yield return null;
			}
			if(Input.touchCount < 2) {
				tex.SetPixels32(colors);
				tex.Apply();
				events.AddEvent();
			}
		}


		/// <summary>
		/// Example: size 2 gives `brushWidth` 6 and `halfBrushWidth` 3. Cells within distance 2 of
		/// (3,3) are set, and the label reads "5 px". Size 0 gives a single-pixel brush labelled "1
		/// px". `halfWidth` uses integer division before it is converted to float.
		/// </summary>
		public void ChangeSize(int newSize) {
			size = newSize;
			if(size == 0) {				
				brushWidth = 1;
				halfBrushWidth = 0;
				brush = new bool[1, 1];
				brush[0, 0] = true;
			} else {
				brushWidth = size * 2 + 2;
				halfBrushWidth = brushWidth / 2; 
				brush = new bool[brushWidth, brushWidth];
				float halfWidth = brushWidth / 2;
				for(int i = 0; i < brushWidth; i++) {
					for(int j = 0; j < brushWidth; j++) {
						brush[j, i] = (Mathf.Sqrt(Mathf.Pow(halfWidth - j, 2) + Mathf.Pow(halfWidth - i, 2)) <= size);
					}
				}
			}
			sizeTxt.text = (size*2+1).ToString()+" px";
		}


		public void ColorChange() {
			GameObject pickerObj = Instantiate(pickerPrefab);
			ColorPicker picker = pickerObj.GetComponent<ColorPicker>();

			picker.Run(colorButtonImg.color, canvas, ColorCallBack);
			pickerObj.transform.SetParent(transform.parent, false);
			pickerObj.transform.localScale = Vector3.one;

			active = false;
			gameObject.SetActive(false);
		}

		public void ColorCallBack(Color color) {
			active = true;
			gameObject.SetActive(true);
			this.colorButtonImg.color = color;
		}

		/// <summary>
		/// When the canvas is in screen-space-camera mode, its world camera is used to convert the
		/// positions; otherwise null is passed. This must be re-run whenever the sheet moves or
		/// resizes, or pointer positions will map to the wrong pixels.
		/// </summary>
		public void CalcCorners() {
			Camera canvasCamera = null;
			if(canvas.renderMode == RenderMode.ScreenSpaceCamera) {
				canvasCamera = canvas.worldCamera;
			}
			screenShLB = UICalc.UItoScreenPosition(ShLB, canvasCamera);
			screenShRU = UICalc.UItoScreenPosition(ShRU, canvasCamera);

			sheetHeight = (int)(screenShRU.y - screenShLB.y);
			sheetWidth = (int)(screenShRU.x - screenShLB.x);
		}     

		/// <summary>
		/// While the sheet is not running and a layer is waiting, the layer buttons are animated
		/// instead, prompting the user to accept or cancel first.
		/// </summary>
		public void Undo() {
			if(painterSheet.running) {
				events.Undo();
			} else if(layerAcceptBtn.activeSelf) {
				layerAcceptBtn.GetComponentInChildren<Animation>().Play();
				layerCancelBtn.GetComponentInChildren<Animation>().Play();
			}
		}

		public void Redo() {
			if(painterSheet.running) {
				events.Redo();
			} else if(layerAcceptBtn.activeSelf) {
				layerAcceptBtn.GetComponentInChildren<Animation>().Play();
				layerCancelBtn.GetComponentInChildren<Animation>().Play();
			}
		}

		/// <summary>
		/// The index is cast to `Tool` and also indexes `btns`, so the button order must follow the
		/// enum order.
		/// </summary>
		public void SetTool(int tool) {
			if(painterSheet.running) {
				this.tool = (Tool)tool;
				foreach(Image i in btns) {
					i.color = Color.white;
				}
				btns[tool].color = choosenToolColor;
			} else if(layerAcceptBtn.activeSelf) {
				layerAcceptBtn.GetComponentInChildren<Animation>().Play();
				layerCancelBtn.GetComponentInChildren<Animation>().Play();
			}
		}


		#region CALLBACKS
		/// <summary>
		/// `Clear` destroys `tex`, so anything that still needs the pixels must copy them before
		/// this call.
		/// </summary>
		public static void Close() {
			self.ps.ViewReset();			
			self.root.SetActive(false);
			Clear();
		}

		public static void Clear() {
			if(self.layer != null) {
				Destroy(self.layer.gameObject);
			}
			if(self.tex != null) {
				Destroy(self.tex);
			}
			if(self.layer != null) {
				Destroy(self.layer.gameObject);
				self.LayerButtonsSetActive(false);
			}
			self.events = null;

			System.GC.Collect();
			self.painterSheet.running = false;
		}

		/// <summary>
		/// Steps one pixel at a time along the longer axis. At each step it stamps one brush row or
		/// column across the stroke, or a rotated row when `brushWidth &gt; 20`. Only the two
		/// endpoints get the full round brush. Example: (10,10) to (14,12) gives dx=4, dy=2, and
		/// steps x=11,12,13 with y=10,11,11.
		/// </summary>
		void DrawLineOnTexture(Vector2 start, Vector2 end, Color color) {

			float dx = end.x - start.x;
			float dy = end.y - start.y; 
			float xx = Mathf.Abs(dx);
			float yy = Mathf.Abs(dy); 
			
			float strokeAngle = Vector2.SignedAngle(Vector2.up, (end - start));

			if(xx>yy) {
				int y, x;
				if(dx>0) {					
					x = Mathf.FloorToInt(start.x);
					DrawPoint(x++, Mathf.FloorToInt(start.y), color);
					DrawPoint(Mathf.FloorToInt(end.x), Mathf.FloorToInt(end.y), color);
					if(brushWidth>20) {
						while(x<end.x) {
							y = Mathf.FloorToInt(start.y+(x-start.x)/dx*dy);
							DrawRotatedLine(x, y, color, strokeAngle);
							x++;
						}
					} else {
						while(x<end.x) {
							y = Mathf.FloorToInt(start.y+(x-start.x)/dx*dy); 
							DrawVerticalLine(x, y, color);
							x++;
						}
					}
				} else if(dx<0) {
					x = Mathf.FloorToInt(end.x);
					DrawPoint(x++, Mathf.FloorToInt(end.y), color);
					DrawPoint(Mathf.FloorToInt(start.x), Mathf.FloorToInt(start.y), color);
					if(brushWidth>20) {
						while(x<start.x) {
							y = Mathf.FloorToInt(end.y+(x-end.x)/dx*dy);
							DrawRotatedLine(x, y, color, strokeAngle);
							x++;
						}
					} else {
						while(x<start.x) {
							y = Mathf.FloorToInt(end.y+(x-end.x)/dx*dy);
							DrawVerticalLine(x, y, color);
							x++;
						}
					}
				} else {
					DrawPoint((int)start.x, (int)start.y, color);
				}
			} else {
				int y, x;
				if(dy>0) {
					y = Mathf.FloorToInt(start.y);
					DrawPoint(Mathf.FloorToInt(start.x), y++, color);					
					DrawPoint(Mathf.FloorToInt(end.x), Mathf.FloorToInt(end.y), color);					
					if(brushWidth>20) {
						while(y<end.y) {
							x = Mathf.FloorToInt(start.x+(y-start.y)/dy*dx);
							DrawRotatedLine(x, y, color, strokeAngle);
							y++;
						}
					} else {
						while(y<end.y) {
							x = Mathf.FloorToInt(start.x+(y-start.y)/dy*dx); 
							DrawHorizontalLine(x, y, color);
							y++;
						}
					}
				} else if(dy<0) {
					y = Mathf.FloorToInt(end.y);
					DrawPoint(Mathf.FloorToInt(end.x), y++, color);					
					DrawPoint(Mathf.FloorToInt(start.x), Mathf.FloorToInt(start.y), color);
					if(brushWidth>20) {
						while(y<start.y) {
							x = Mathf.FloorToInt(end.x+(y-end.y)/dy*dx);
							DrawRotatedLine(x, y, color, strokeAngle);
							y++;
						}
					} else {
						while(y<start.y) {
							x = Mathf.FloorToInt(end.x+(y-end.y)/dy*dx);
							DrawHorizontalLine(x, y, color);
							y++;
						}
					}
				} else {
					DrawPoint((int)start.x, (int)start.y, color);
				}
			}
		}

		/// <summary>
		/// Takes the brush's middle row, rotates each of its points about (x,y) by the stroke
		/// angle, and paints the six neighbours as well. Casting to int truncates the rotated
		/// positions, which would otherwise leave holes.
		/// </summary>
		void DrawRotatedLine(int x, int y, Color color, float rotation) {
			int x0 = x-halfBrushWidth;
			for(int i=0; i<brushWidth; i++) {
				if(brush[i, halfBrushWidth]) {
					int xi = x0+i;
					Vector2int v = RotatePoint(new Vector2int(xi, y), new Vector2int(x, y), rotation);
					PutPixel(v.x, v.y, color);

					PutPixel(v.x+1, v.y+1, color);
					PutPixel(v.x-1, v.y-1, color);
					PutPixel(v.x+1, v.y, color);
					PutPixel(v.x-1, v.y, color);
					PutPixel(v.x, v.y-1, color);
					PutPixel(v.x, v.y+1, color);
				}
			}
		}

		/// <summary>
		/// Uses standard 2D rotation about `centerPoint`; the (int) cast truncates toward zero.
		/// </summary>
		Vector2int RotatePoint(Vector2int pointToRotate, Vector2int centerPoint, float angleInDegrees) {
			float angleInRadians = angleInDegrees * (Mathf.PI / 180);
			float cosTheta = Mathf.Cos(angleInRadians);
			float sinTheta = Mathf.Sin(angleInRadians);
			return new Vector2int (
				(int)(cosTheta * (pointToRotate.x - centerPoint.x) -
				sinTheta * (pointToRotate.y - centerPoint.y) + centerPoint.x),
				(int)(sinTheta * (pointToRotate.x - centerPoint.x) +
				cosTheta * (pointToRotate.y - centerPoint.y) + centerPoint.y));
		}

		void DrawCircleOnTexture(Vector2 start, Vector2 end, Color color) {
			int y0 = (int)start.x;
			int x0 = (int)start.y;
			int radius = (int)Vector2.Distance(start, end);
			int x = radius;
			int y = 0;
			int err = 0;
			table = new bool[tex.width, tex.height];	

			while(x >= y) {
				DrawPoint(y0 + x, x0 + y, color);
				DrawPoint(y0 + y, x0 + x, color);
				DrawPoint(y0 - y, x0 + x, color);
				DrawPoint(y0 - x, x0 + y, color);
				DrawPoint(y0 - x, x0 - y, color);
				DrawPoint(y0 - y, x0 - x, color);
				DrawPoint(y0 + y, x0 - x, color);
				DrawPoint(y0 + x, x0 - y, color);

				if(err <= 0) {
					y += 1;
					err += 2*y + 1;
				}
				if(err > 0) {
					x -= 1;
					err -= 2*x + 1;
				}
			}
			table = null;
		}

		/// <summary>
		/// Centres the brush mask on (x,y), so with `brushWidth` 6 it covers x-3 to x+2.
		/// </summary>
		void DrawPoint(int x, int y, Color color) {
			int y0 = y-halfBrushWidth;
			int x0 = x-halfBrushWidth;             
			for(int i=0; i<brushWidth; i++) {
				for(int j=0; j<brushWidth; j++) {
					if(brush[j, i] == true) {
						int xi = x0+j;
						int yi = y0+i;

						PutPixel(xi, yi, color);

					}
				}
			}
		}

		void DrawHorizontalLine(int x, int y, Color color) {
			int x0 = x-halfBrushWidth;
			for(int i=0; i<brushWidth; i++) {
				if(brush[i, halfBrushWidth] == true) {
					int xi = x0+i;

					PutPixel(xi, y, color);

				}
			}
		}

		void DrawVerticalLine(int x, int y, Color color) {
			int y0 = y-halfBrushWidth;
			for(int i=0; i<brushWidth; i++) {
				if(brush[halfBrushWidth, i] == true) {
					int yi = y0+i;

					PutPixel(x, yi, color);

				}
			}
		}
		/// <summary>
		/// Ignores coordinates outside the texture, and writes each pixel at most once per stroke
		/// by marking it in `table`.
		/// </summary>
		void PutPixel(int tx, int ty, Color color) {
			if(tx >= 0 && tx < tex.width && ty >= 0 && ty < tex.height) {
				if(!table[tx, ty]) {                    
					tex.SetPixel(tx, ty, color);
					table[tx, ty] = true;
				}
			}
		}
		/// <summary>
		/// Linear map from the sheet's screen rectangle to texture pixels. Example: sheet left edge
		/// 100, width 400, texture width 800, pointer x 300 gives (200/400)·800 = 400. Points left
		/// of the sheet give negative x.
		/// </summary>
		Vector2 ScreenToTexture(Vector2 sp) {

			return new Vector2(
				(sp.x - screenShLB.x) / sheetWidth * tex.width, 
				(sp.y - screenShLB.y) / sheetHeight * tex.height);
		}

		Vector2[] GetEdges(Vector2 start, Vector2 end) {
			Vector2[] v = new Vector2[2];

			if(start.x > end.x) {
				v[1].x = start.x;
				v[0].x = end.x;
			} else {
				v[1].x = end.x;
				v[0].x = start.x;
			}
			if(start.y > end.y) {
				v[1].y = start.y;
				v[0].y = end.y;
			} else {
				v[1].y = end.y;
				v[0].y = start.y;
			}
			return v;
		}

		bool IsOnScreen(Vector2 s) {
			return (s.x < Screen.width && s.x > 0 && s.y < Screen.height && s.y > 0);
		}
		#endregion

		#region HANDLERS
		public void Accept() {
			Accepted();
		}

		/// <summary>
		/// Hands over a new texture copy because `Close` destroys `tex`. With no changes recorded,
		/// the callback receives null.
		/// </summary>
		private void Accepted(){
			if(Callback!=null) {
				if(events.AreThereAnyMoves()) {
					Color32[] pixels = tex.GetPixels32();

					Texture2D t =  new Texture2D(tex.width, tex.height);
					t.SetPixels32(pixels);
					t.Apply();
					Callback( t );
				} else {
					Callback( null );
				}
			}
			Close();
		}

		/// <summary>
		/// Asks for confirmation only when there are unsaved changes.
		/// </summary>
		public void Cancel() {
			if(events.AreThereAnyMoves()) {
				UI.Dialogs.PopUpYesNo.Create(Lang.Get("dismiss"), null, Canceled );
			} else {
				Canceled();
			}
		}

		private void Canceled() {
			if(Callback!=null) Callback(null);
			Close();
		}
		#endregion
	}
}

/*
 * Drives a resizable crop frame over a sheet and renders what lies inside it. The selection is
 * kept as anchor fractions (xMin..xMax, yMin..yMax) of the frame container. Pointer drags, the
 * edge and corner handles, and the centre handle each rewrite those fractions; SetAnchors then
 * applies them and SetCurtains widens the top and bottom masks. Each handle is used in order: its
 * TriggerStart method records the pointer-to-handle offset, then its Trigger method runs on every
 * drag event. Cut copies the framed area into a render prefab at end of frame and passes Callback
 * on to the render.
 */
using UnityEngine;	
using System.Collections;

namespace PELVIREX {
	public class FrameCtrl : MonoBehaviour {
		public GameObject 			rendererPrefab;
		public float				minValue = 0.3f;
		public Transform			sheet;
		public RectTransform		frameContainer;
		public RectTransform 		frame;
		public RectTransform		r;
		public RectTransform		l;
		public RectTransform		u;
		public RectTransform		b;
		public RectTransform		lu;
		public RectTransform		ru;
		public RectTransform		lb;
		public RectTransform		rb;
		public RectTransform		c;
		public bool					whiteBackground = true;
		public bool					autoInit = true;
		public Texture2DMethod		Callback;
		public RectTransform		urt;
		public RectTransform		brt;
		public GameObject			panel;

		/// <summary>
		/// True once the user has grabbed a handle or pressed; Select and InitValues clear it.
		/// </summary>
		bool						used;
		float 						xMin;
		float 						xMax;
		float						yMax;
		float						yMin;
		/// <summary>
		/// Last selection set by Select or Start; ResetAnchors restores the working fractions from
		/// these.
		/// </summary>
		float 						rxMin;
		float 						rxMax;
		float						ryMax;
		float						ryMin;
		/// <summary>
		/// Half the container size, used to turn pivot-centred local points into 0..1 fractions.
		/// </summary>
		float						hw;
		float						hh;
		/// <summary>
		/// Screen offset from the pointer to the grabbed handle, added in ReadPoint so the edge
		/// does not jump to the pointer.
		/// </summary>
		Vector2						delta;
		Vector2						dragStart;
		Vector2						point;

		bool						initialized = false;
		Vector2						minValues;

		public bool Used {
			get {
				return used;
			}
		}

		IEnumerator Start() {
			// Waits a frame so the container has its layout size before it is measured.
			yield return null;
			InitValues();
			initialized = true;
			// With the panel hidden, the selection starts as the whole container, the panel is
			// shown and this frame object is hidden.
			if ( !panel.activeSelf ) {
				rxMin = xMin = 0;
				rxMax = xMax = 1;
				ryMax = yMax = 1;
				ryMin = yMin = 0;
				panel.SetActive(true);
				gameObject.SetActive(false);				
			}
		}

		void InitValues() {
			used = false;
			RectTransform myRT = frameContainer.GetComponent<RectTransform>();
			hw = myRT.rect.width / 2f;
			hh = myRT.rect.height / 2f;
			// minValue is in container units; dividing by the size makes it a fraction, e.g. 0.3
			// on a 600-wide container is 0.0005.
			minValues = new Vector2(minValue/myRT.rect.width, minValue/myRT.rect.height);
		}
	

		public void Select(RectTransform rt) {
			// Centres a selection sized to rt relative to the frame: rt 200 wide in an 800-wide
			// frame gives x = 0.25, so xMin = 0.375 and xMax = 0.625.
			float x = rt.rect.width/frame.rect.width;
			float y = rt.rect.height/frame.rect.height;
			rxMin = xMin = (1f - x) / 2f;
			rxMax = xMax = xMin + x;
			ryMin = yMin = (1f - y) / 2f;
			ryMax = yMax = yMin + y;
			gameObject.SetActive(true);
			SetAnchors();
			SetCurtains();
			used = false;
			if ( !panel.activeSelf ) {
				panel.SetActive(true);
			}
		}

		public void CloseOpen() {
			gameObject.SetActive(!gameObject.activeSelf);
			ResetAnchors();
		}

		public void Close() {
			gameObject.SetActive(false);
			ResetAnchors();
		}

		void ResetAnchors() {
			// The frame fills its container again, while the working fractions go back to the last
			// Select or Start values.
			frame.anchorMin = new Vector2(0,0);
			frame.anchorMax = new Vector2(1,1);
			xMin = rxMin;
			yMin = ryMin;
			xMax = rxMax;
			yMax = ryMax;
		}

		public void Cut() {
			StartCoroutine(CutActionAccepted());
		}

		IEnumerator CutActionAccepted() {
			yield return new WaitForEndOfFrame(); //If we don't wait any action then we'll recieve a ghost in texture
			GameObject renderer = Instantiate(rendererPrefab);
			RenderCanvas renderCanvas = renderer.GetComponent<RenderCanvas>();

			RectTransform frameCopyRT = renderCanvas.CopyRectTransformNoChildren(frame.GetComponent<RectTransform>());
			// The sheet's parent is copied under the frame copy at the same offset, so the render
			// covers the same framed area.
			RectTransform sheetCopyRT = renderCanvas.CopyRectTransform(sheet.parent.GetComponent<RectTransform>(), frameCopyRT, sheet.parent.position - frame.transform.position);

			renderCanvas.RectTransformChildrenOptions(sheetCopyRT, new RenderCanvasOption("E", whiteBackground ? RenderCanvasOption.Option.enable : RenderCanvasOption.Option.disable), new RenderCanvasOption("D", RenderCanvasOption.Option.destroyGameObject));
			frameCopyRT.transform.SetParent(renderer.transform);
			frameCopyRT.transform.localPosition = Vector3.zero;

			renderCanvas.Render(RenderCanvas.Dimension.Height, 1000, Callback, frameCopyRT);
			gameObject.SetActive(false);
		}


		public void MoveRightTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(r));
		}

		public void MoveLeftTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(l));
		}

		public void MoveUpTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(u));
		}

		public void MoveBottomTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(b));
		}

		public void MoveLeftBottomTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(lb));
		}

		public void MoveRightBottomTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(rb));
		}

		public void MoveLeftUpTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(lu));
		}

		public void MoveRightUpTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(ru));
		}
		
		public void MoveAllTriggerStart() {
			CalcDelta(UICalc.UItoScreenPosition(c));
		}

		void CalcDelta(Vector2 handle) {
			Vector2 pointer = VirtualMouse.Position;
			// Offset from the pointer to the handle's screen position, kept for the whole drag.
			delta = new Vector2(handle.x-pointer.x, handle.y-pointer.y);
			used = true;
		}

		public void PointerDown() {
			if ( initialized ) {
				used = true;
				gameObject.SetActive(true);
				Vector2 local;
				Vector2 p = VirtualMouse.Position;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(frameContainer, p, null, out local);	
				// Start point as a fraction of the container: with width 800 and local x -200,
				// (400 - 200) / 800 = 0.25.
				dragStart = new Vector2((hw+local.x)/frameContainer.rect.width, (hh+local.y)/frameContainer.rect.height);
				PointerDrag();
			}
		}

		public void PointerDrag() {
			Vector2 local;
			Vector2 p = VirtualMouse.Position;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(frameContainer, p, null, out local);				
			Vector2 current = new Vector2((hw+local.x)/frameContainer.rect.width, (hh+local.y)/frameContainer.rect.height);
			// Orders the edges so Min stays below Max whichever way the pointer moves; a span that
			// is too small is widened away from the start point, which stays fixed.
			if ( dragStart.x > current.x )  {
				xMax = dragStart.x;
				xMin = current.x;
				if ( xMax - xMin < minValues.x ) {
					xMin = xMax - minValues.x;
				}
			}
			else {
				xMax = current.x;
				xMin = dragStart.x;
				if ( xMax - xMin < minValues.x ) {
					xMax = xMin + minValues.x;
				}
			}
			if ( dragStart.y > current.y ) {
				yMax = dragStart.y;
				yMin = current.y;	
				if ( yMax - yMin < minValues.y ) {
					yMin = yMax - minValues.y;
				}
			}
			else {
				yMax = current.y;
				yMin = dragStart.y;
				if ( yMax - yMin < minValues.y ) {
					yMax = yMin + minValues.y;
				}
			}
			SetAnchors();
			SetCurtains();
		}

		void ReadPoint() {
			Vector2 p = VirtualMouse.Position;
			p += delta;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(frameContainer, p, null, out point);		
		}

		void SetRightSide() {
			xMax = (hw+point.x)/frameContainer.rect.width;
			// A frame that is too narrow is widened by moving this same edge, keeping the opposite
			// edge fixed.
			if ( xMax - xMin < minValues.x ) {
				xMax = xMin + minValues.x;
			}
		}

		void SetLeftSide() {
			xMin = (hw+point.x)/frameContainer.rect.width;
			if ( xMax - xMin < minValues.x ) {
				xMin = xMax - minValues.x;
			}
		}

		void SetUpSide() {
			yMax = (hh+point.y)/frameContainer.rect.height;
			if ( yMax - yMin < minValues.y ) {
				yMax = yMin + minValues.y;
			}
		}

		void SetBottomSide() {
			yMin = (hh+point.y)/frameContainer.rect.height;	
			if ( yMax - yMin < minValues.y ) {
				yMin = yMax - minValues.y;
			}
		}

		/// <summary>
		/// Centres the frame on the pointer plus offset while keeping its width and height; the
		/// result is not clamped to the container.
		/// </summary>
		void SetAllSides() {
			float y = (hh+point.y)/frameContainer.rect.height;
			float x = (hw+point.x)/frameContainer.rect.width;	
			float lx = (xMax-xMin)/2f;
			float ly = (yMax-yMin)/2f;
			xMax = x+lx;
			xMin = x-lx;
			yMax = y+ly;
			yMin = y-ly;
		}
			
		void SetAnchors() {
			frame.anchorMax = new Vector2(xMax, yMax);
			frame.anchorMin = new Vector2(xMin, yMin);
		}
		
		void SetCurtains() {
			// Top and bottom masks take the frame's width and keep their own heights.
			urt.sizeDelta = brt.sizeDelta = new Vector2(frame.rect.width, urt.sizeDelta.y);
		}

		public void MoveRightTrigger() {
			ReadPoint();
			SetRightSide();
			SetAnchors();
			SetCurtains();
		}

		public void MoveLeftTrigger() {
			ReadPoint();
			SetLeftSide();
			SetAnchors();
			SetCurtains();
		}

		/// <summary>
		/// Only the height changes here, so the curtain widths are left alone.
		/// </summary>
		public void MoveUpTrigger() {
			ReadPoint();
			SetUpSide();
			SetAnchors();
		}

		public void MoveBottomTrigger() {
			ReadPoint();
			SetBottomSide();
			SetAnchors();
		}

		public void MoveLeftUpTrigger() {
			ReadPoint();
			SetLeftSide();
			SetUpSide();
			SetAnchors();
			SetCurtains();
		}

		public void MoveLeftBottomTrigger() {
			ReadPoint();
			SetLeftSide();
			SetBottomSide();
			SetAnchors();
			SetCurtains();
		}

		public void MoveRightUpTrigger() {
			ReadPoint();
			SetRightSide();
			SetUpSide();
			SetAnchors();
			SetCurtains();
		}

		public void MoveRightBottomTrigger() {
			ReadPoint();
			SetRightSide();
			SetBottomSide();
			SetAnchors();
			SetCurtains();
		}
		
		public void MoveAllTrigger() {
			ReadPoint();
			SetAllSides();
			SetAnchors();
			SetCurtains();
		}		
	}
}

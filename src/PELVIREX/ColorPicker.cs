/*
 * Lets the user pick a colour in three ways: by dragging over a colour-plane texture, by moving
 * R/G/B sliders, or by typing channel numbers. Every view is kept in step with one chosen colour.
 * Run seeds the colour and the canvas scale, and a coroutine one frame later measures the plane
 * and places the marker. Each change handler sets the blocked flag while it rewrites other
 * widgets, so the change events those writes raise return at once instead of feeding back. Done
 * hands the final colour to the callback and destroys the picker.
 */
using UnityEngine;	
using System.Collections;
using UnityEngine.UI;

namespace PELVIREX {
	public class ColorPicker: MonoBehaviour {
		public Texture2D colorsPlane;
		public RectTransform plane;
		Vector2 planeSize;
		public Image sample;
		public Image choosen;
		public Image grayscale;
		public Slider rSlider;
		public Slider gSlider;
		public Slider bSlider;
		public Slider graySlider;
		public InputField rField;
		public InputField gField;
		public InputField bField;
		public RectTransform point;
		[HideInInspector]
		public ColorCallBack	callback;

		Canvas myCanvas;
		/// <summary>
		/// Canvas units per screen pixel on each axis; TakeColor divides pixel offsets by it and
		/// RefreshHSV multiplies by it.
		/// </summary>
		Vector2 myCanvasScale;
		bool choose;
		Color choosenColor;
		/// <summary>
		/// Colour at the marker, either the chosen colour at brightness 0.5 or the raw sampled
		/// texel; the brightness slider derives the chosen colour from it.
		/// </summary>
		Color markedColor;
		Vector2 markedPosition;
		Vector2 pointStart;
		/// <summary>
		/// Re-entrancy guard: true while a handler writes sliders or fields, so the change events
		/// those writes raise are ignored.
		/// </summary>
		bool blocked;
	
		void Start() {
			// Update should only run while sampling, so the component starts disabled and
			// SamplingStart turns it on.
			enabled = false;
		}
	
		public void Run(Color color, Canvas canvas, ColorCallBack fun) {
			myCanvas = canvas;
			RectTransform myCanvasRT = canvas.GetComponent<RectTransform>();
			// Ratio of canvas size to screen size, e.g. a 1080-unit-wide canvas on a
			// 2160-pixel-wide screen gives 0.5.
			myCanvasScale = new Vector2(myCanvasRT.rect.width/Screen.width, myCanvasRT.rect.height/Screen.height);

			SetChoosen(color);
			SetSampleColor();
			RefreshFields();
			RefreshSliders();
			RefreshHSV();

			callback = fun;
			StartCoroutine(scale());
		}

		IEnumerator scale() {
			yield return new WaitForEndOfFrame();

			RectTransform rt = GetComponent<RectTransform>();
			rt.offsetMin = new Vector2(0,0);
			rt.offsetMax = new Vector2(0,0);

			markedPosition = point.position;
			// Plane size in screen pixels: its layout size times the canvas scale factor.
			planeSize = new Vector2(plane.rect.width*myCanvas.scaleFactor, plane.rect.height*myCanvas.scaleFactor);
			// The marker placed by Run used a zero plane size; it is placed again with the real one.
			RefreshHSV();
			
		}

	public void Done() {
		if ( callback != null ) {
			callback( choosenColor );
		}
		if ( gameObject != null ) {
			Destroy(gameObject);
		}
	}

	public void GrayscaleSliderChanged(float f) {
		if ( !blocked ) {
			blocked = true;
			// Rescales the marked colour rather than the current one, so moving this slider back
			// and forth never drifts; RefreshHSV is not run, so the marker stays put.
			choosenColor = ColorCalc.GetColorWithNewBrightness(markedColor, f);
			choosen.color = choosenColor;
			RefreshFields();
			SetSampleColor();
			RefreshSliders();
			blocked = false;
		}
	}

	public void ColorSliderChangedRed(float f) {
		if ( !blocked ) {
			blocked = true;
			// SetChoosen also runs RefreshHSV, which moves the marker and resets the marked colour
			// and brightness slider to match the new mix.
			SetChoosen(f, 'r');		
			RefreshField('r');
			SetGrayscaleColor();
			SetSampleColor();
			blocked = false;
		}
	}

	public void ColorSliderChangedGreen(float f) {
		if ( !blocked ) {
			blocked = true;
			SetChoosen(f, 'g');		
			RefreshField('g');
			SetGrayscaleColor();
			SetSampleColor();
			blocked = false;
		}
	}

	public void ColorSliderChangedBlue(float f) {
		if ( !blocked ) {
			blocked = true;
			SetChoosen(f, 'b');		
			RefreshField('b');
			SetGrayscaleColor();
			SetSampleColor();
			blocked = false;
		}
	}

	public void ColorFieldValueChangedRed(string s) {
		if ( !blocked ) {
			blocked = true;
			int val;
			// Text that does not parse as an integer changes nothing; the field keeps what was
			// typed.
			if ( int.TryParse(s, out val) ) {
				SetChoosen(ColorCalc.ToNorm(val), 'r');		
				RefreshSlider('r');
				SetGrayscaleColor();
				SetSampleColor();
			}
			blocked = false;
		}
	}

	public void ColorFieldValueChangedGreen(string s) {
		if ( !blocked ) {
			blocked = true;
			int val;
			if ( int.TryParse(s, out val) ) {
				SetChoosen(ColorCalc.ToNorm(val), 'g');		
				RefreshSlider('g');
				SetGrayscaleColor();
				SetSampleColor();
			}
			blocked = false;
		}
	}

	public void ColorFieldValueChangedBlue(string s) {
		if ( !blocked ) {
			blocked = true;
			int val;
			if ( int.TryParse(s, out val) ) {
				SetChoosen(ColorCalc.ToNorm(val), 'b');		
				RefreshSlider('b');
				SetGrayscaleColor();
				SetSampleColor();
			}
			blocked = false;
		}
	}

	public void ChooseColor() {
		// Marks the next TakeColor as a commit rather than a preview, then stops per-frame
		// sampling.
		choose = true;
		TakeColor();
		enabled = false;
	}

	public void SamplingStart() {
		enabled = true;
	}

	public void SamplingStop() {
		enabled = false;
		SetSampleColor();
		// Ending a sampling gesture puts the preview back to the chosen colour and returns the
		// marker to the last committed spot.
		point.position = markedPosition;
	}

	void Update() {
		//UNITY ISSUE: ON TOUCH-SCREEN MOUSE UP EVENT OFTEN HAPPEN 1 FRAME BEFORE MOUSE DOWN EVENT !!!
		if ( Input.touchCount == 0 ) {
			// No touches means the gesture has ended or a mouse is in use, so the colour under the
			// pointer is committed now.
			ChooseColor();
		}	
		// The pointer colour is also read at end of frame as a preview.
		StartCoroutine(ITakeColor());
	}

	IEnumerator ITakeColor() {
		yield return new WaitForEndOfFrame();
		TakeColor();
	}

	void TakeColor() {
		Vector3 memLastPos = point.position;
		// An overlay canvas takes screen coordinates directly; other render modes need them
		// converted into UI space first.
		if ( myCanvas.renderMode == RenderMode.ScreenSpaceOverlay ) {
			point.position = VirtualMouse.Position;
		}
		else {
			point.position = UICalc.ScreenToUIposition(VirtualMouse.Position, myCanvas);
		}
		if ( RectTransformUtility.RectangleContainsScreenPoint(plane, point.position) ) {
			// Offset to texel: x = offset / plane width * texture width / canvas scale, and y
			// counts down from the top because the anchored y is negative. E.g. a 256x256 texture,
			// 512x512 plane, scale 1 and offset (256, -128) read texel (128, 192).
			Color c = colorsPlane.GetPixel((int)(point.anchoredPosition.x/planeSize.x*colorsPlane.width / myCanvasScale.x), colorsPlane.height+(int)(point.anchoredPosition.y/planeSize.y*colorsPlane.height / myCanvasScale.y)); 
			if ( c.a == 1 ) {
				// Gray texels (all channels equal) are skipped, yet the method still returns,
				// leaving the marker where it moved.
				if ( c.r != c.g || c.g != c.b || c.r !=c.g ) {
					if ( choose ) {
						blocked = true;
						choose = false;
						SetChoosen(c);						
						SetMarked(c, point.position);						
						RefreshFields();
						SetGrayscaleColor();	
						// A freshly picked colour is treated as mid-brightness, so the brightness
						// slider is centred.
						graySlider.value = 0.5f;						
						RefreshSliders();
						blocked = false;
					}
					else {
						sample.color = c;
					}
				}
				return;
			}
		}
		// Outside the plane or on a non-opaque texel, the marker snaps back and any pending commit
		// is dropped.
		point.position = memLastPos;
		if ( choose ) {
			choose = false;
		}
	}

	void RefreshHSV() {
		Vector3 hsv = ColorCalc.GetHSV(choosenColor);
		markedColor = ColorCalc.GetColorWithNewBrightness(choosenColor, .5f);
		// The hue component divided by 6 gives the horizontal fraction and the second component
		// the vertical one, measured down from the top; e.g. hsv (3, 0.5, z), a 400x200 plane and
		// scale 1 give anchored position (200, -100).
		float xPos = hsv.x/6;
		float yPos = hsv.y;
		float graycolor = hsv.z;
		point.anchoredPosition = new Vector2(xPos*planeSize.x*myCanvasScale.x, (yPos*planeSize.y-planeSize.y)*myCanvasScale.y);
		markedPosition = point.position;
		graySlider.value = graycolor;
		SetGrayscaleColor();
	}

	void RefreshSliders() {
		rSlider.value = choosen.color.r;
		gSlider.value = choosen.color.g;
		bSlider.value = choosen.color.b;
	}

	void RefreshSlider(char c) {
		switch(c) {
			case('r'): rSlider.value = choosen.color.r; break;
			case('g'): gSlider.value = choosen.color.g; break;
			case('b'): bSlider.value = choosen.color.b; break;
		}
	}

	void RefreshFields() {
		rField.text = ColorCalc.ToDec(choosen.color.r).ToString();
		gField.text = ColorCalc.ToDec(choosen.color.g).ToString();
		bField.text = ColorCalc.ToDec(choosen.color.b).ToString();
	}
	
	void RefreshField(char c) {
		switch(c) {
			case('r'): rField.text = ColorCalc.ToDec(choosen.color.r).ToString(); break;
			case('g'): gField.text = ColorCalc.ToDec(choosen.color.g).ToString(); break;
			case('b'): bField.text = ColorCalc.ToDec(choosen.color.b).ToString(); break;
		}
	}

	void SetGrayscaleColor() {
		grayscale.color = markedColor;
	}

	void SetSampleColor() {
		sample.color = choosen.color;
	} 

	void SetChoosen(Color color) {
		choosen.color = color;
		choosenColor = color;
	} 

	void SetMarked(Color color, Vector3 pos) {
		markedColor = color;
		markedPosition = pos;
	}
	
	void SetChoosen(float f, char c) {
		Color cc = choosen.color;
		switch(c) {
			// Any other character leaves the colour unchanged, though the views and marker are
			// still refreshed.
			case('r'): cc.r = f; break;
			case('g'): cc.g = f; break;
			case('b'): cc.b = f; break;
		}
		SetChoosen(cc);
		RefreshHSV();
	} 
}

}

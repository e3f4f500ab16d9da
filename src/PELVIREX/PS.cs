/*
 * Lets the user move and pinch-scale a UI element with touches, driven each frame from Update
 * through Touch. While a gesture runs, the element is a child of this object's transform (root),
 * which is placed at the touch point or at the midpoint of two touches and then scaled. When the
 * gesture ends, the element goes back to root's parent and keeps the resulting world transform.
 * Switching between one and two fingers fires OnPSRStop and then OnPSRStart. SetElement must run
 * before ViewReset so there are starting RectTransform values to restore, and subclasses hook in
 * through the four empty virtual methods.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PELVIREX
{
	// position , scale
	// or just scale

	public class PS : MonoBehaviour
	{
		/// <summary>
		/// The element being manipulated; it is reparented under root for the length of each
		/// gesture.
		/// </summary>
		public Transform element;

		protected Transform root;

		public UnityEvent OnPSRStart;
		public UnityEvent OnPSRStop;

		public GameObject resetBtn;
		public float minScale = 0.1f;//使用場景：儀器探究
		public float maxScale = 5f;//使用場景：儀器探究
		public bool autoDisable = true;
		public int mouseBtnId = 1;
		protected bool working;//PSR全開
		protected Canvas myCanvas;

		/// <summary>
		/// Captured by SetElement and written back by ViewReset.
		/// </summary>
		protected Vector2 startSizeDelta;
		protected Vector2 startOffsetMin;
		protected Vector2 startOffsetMax;
		protected FloatMethod ScalingFun;//使用場景：儀器探究

		protected RectTransform elementRT;
		public bool oneFingerMovement;
		/// <summary>
		/// dir and length are the finger-to-finger vector and distance at gesture start; dir1 and
		/// length1 hold the current ones, which subclasses read in OnWorking.
		/// </summary>
		protected Vector2 dir, dir1;
		protected float length, length1;
		protected bool oneFingerWorking;//移動(一隻手)

		//--------
		//function declaration
		private void Awake()
		{
			root = transform;
			myCanvas = UICalc.FindMyCanvas(transform);

		}
		public void SetElement(Transform e, bool scaleRectTransformSize = false)
		{
			element = e;
			var rt = element.GetComponent<RectTransform>();
			startSizeDelta = rt.sizeDelta;
			startOffsetMin = rt.offsetMin;
			startOffsetMax = rt.offsetMax;
		}

		public void Touch()
		{
			// Two or more touches take priority over a one-finger drag, and only the first two
			// touches are read.
			if (Input.touchCount > 1)
			{
				ViewCtrl();
			}
			else if (oneFingerMovement && Input.touchCount > 0)
			{
				ViewCtrlOneFinger();
			}
			else if (working || oneFingerWorking || autoDisable)
			{//working => 當上一偵，有用到手指，執行的函式
			 //return of touch end
				if (Input.touchCount == 0)
				{
					// This runs on any frame with no touches while the condition holds; with
					// autoDisable the stop disables the component, so Update stops calling it.
					ViewPosCtrlStop();
					OnPSRStop?.Invoke();
				}
			}
		}
		void Update()
		{
			Touch();
		}
		void ViewCtrlOneFinger()
		{
			if (!oneFingerWorking)
			{
				//interrupt other motions
				if (working)
				{
					// The element is handed back to root's parent before root is repositioned, so
					// the reset of root does not move it.
					element.SetParent(root.parent);
					OnPSRStop?.Invoke();
					working = false;
				}

				oneFingerWorking = true;
				if (resetBtn != null)
					resetBtn.SetActive(false);
				OnPSRStart?.Invoke();
				//root position
				root.position = UICalc.ScreenToUIposition(Input.touches[0].position, myCanvas);
				//pscale
				root.localScale = Vector3.one;
				//rotation
				root.localEulerAngles = Vector3.zero;
				// Parenting after root is reset keeps the element's world position, so later moves
				// of root carry it along.
				element.SetParent(root);


				//other
				OnWorkStart();
			}
			else
			{

				//root position
				root.position = UICalc.ScreenToUIposition(Input.touches[0].position, myCanvas);

				OnWorking();

			}
		}
		void ViewCtrl()
		{
			if (!working)
			{
				//interrupt other motions
				if (oneFingerWorking)
				{
					element.SetParent(root.parent);
					OnPSRStop?.Invoke();
					oneFingerWorking = false;
				}

				working = true;
				if (resetBtn != null)
					resetBtn.SetActive(false);
				OnPSRStart?.Invoke();
				// The starting distance taken here is the divisor for every later scale factor in
				// this gesture.
				var p1 = Input.touches[0].position;
				var p2 = Input.touches[1].position;
				var center = (p1 + p2) / 2;
				dir = p2 - p1;
				length = dir.magnitude;
				//root position
				root.position = UICalc.ScreenToUIposition(center, myCanvas);

				//pscale
				root.localScale = Vector3.one;
				//rotation
				root.localEulerAngles = Vector3.zero;
				//element as child
				element.SetParent(root);
				//other
				OnWorkStart();
			}
			else
			{
				//dir calc
				var t1 = Input.touches[0].position;
				var t2 = Input.touches[1].position;
				dir1 = t2 - t1;
				length1 = dir1.magnitude;
				//pos ctrl
				var center = (t1 + t2) / 2;
				root.position = UICalc.ScreenToUIposition(center, myCanvas);

				//scale calc
				var scale = length1 / length;

				//limit
				var scale1 = scale * element.localScale.x;
				// Clamps so that root scale times the element's own local scale stays within
				// minScale and maxScale; e.g. element scale 2, maxScale 5 and fingers spread 3x
				// gives 6, so scale becomes 2.5 and the result is 5.
				if (scale1 > maxScale)
				{
					scale = maxScale / element.localScale.x;
				}
				else if (scale1 < minScale)
				{
					scale = minScale / element.localScale.x;
				}
				//pscale
				root.localScale = Vector3.one * scale;
				OnWorking();
			}
		}

		public void ViewPosCtrlStop()
		{
			oneFingerWorking = false;
			working = false;
			// Detaching bakes root's position, scale and any rotation into the element's own
			// transform, and SetAsFirstSibling puts it first in draw order.
			element.SetParent(root.parent);
			element.SetAsFirstSibling();
			if (resetBtn != null)
			{
				resetBtn.SetActive(true);
				resetBtn.transform.SetAsFirstSibling();
			}

			if (autoDisable)
				Disable();
		}
		public void Disable()
		{
			enabled = false;
			OnWorkEnd();
		}
		public void ViewReset()
		{
			if (enabled)
				ViewPosCtrlStop();
			// Detaching first means the restored values apply under the element's usual parent
			// rather than under root.
			element.position = Vector3.zero;
			//size 會跟著放大
			var rt = element.GetComponent<RectTransform>();
			// If SetElement has not run, these fields hold zero vectors.
			rt.sizeDelta = startSizeDelta;
			rt.offsetMin = startOffsetMin;
			rt.offsetMax = startOffsetMax;

			element.localScale = Vector3.one;
			OnViewReset();
			OnPSRStop?.Invoke();
			if (resetBtn != null)
				resetBtn.SetActive(false);
		}


		/// <summary>
		/// These hooks run at gesture start, on each later gesture frame, on Disable and on
		/// ViewReset.
		/// </summary>
		protected virtual void OnWorkStart() { }
		protected virtual void OnWorking() { }
		protected virtual void OnWorkEnd() { }
		protected virtual void OnViewReset() { }
	}
}

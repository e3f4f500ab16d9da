/*
 * Scrolls a registered ScrollRect while the virtual pointer keeps pressing against a screen edge,
 * showing a fill gauge and one direction arrow over the chosen scroll. Each OnBound call either
 * shows the helper and picks a scroll, or, once the helper is shown, adds the frame time to
 * boundTimer. Update compares boundTimer with the value it saw in the previous frame. While the
 * timer grows, the gauge fills and then scrolling starts; when it stalls and b is set, Stop hides
 * the helper and clears the timers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace PELVIREX {
    public class GCScrollHelper : MonoBehaviourPELVIREX {
        /// <summary>
        /// Pairs a scroll view with a priority; in GetNearestScroll a higher level always beats a
        /// closer scroll, and distance only decides between equal levels.
        /// </summary>
        public class Level {
            public ScrollRect scroll;
            public int level;
            public Level(ScrollRect scroll, int level) {
                this.scroll = scroll;
                this.level = level;
            }
        }

        /// <summary>
        /// Candidates for the up and down edges, while horizontalScrolls serves left and right;
        /// only the values are read here, so the key plays no part in the choice.
        /// </summary>
        public Dictionary<string, Level> verticalsScrolls = new Dictionary<string, Level>();
        public Dictionary<string, Level> horizontalScrolls = new Dictionary<string, Level>();

        /// <summary>
        /// The scroll being driven; Update treats null as nothing to scroll and falls through to
        /// its stop branch.
        /// </summary>
        private ScrollRect bestScroll;

        public Image fillImage;

        public GameObject arrowUp;
        public GameObject arrowDown;
        public GameObject arrowLeft;
        public GameObject arrowRight;

        private float speed;

        private Transform firstParent;

        /// <summary>
        /// Seconds of edge contact since the helper was shown; Update compares it with lastTimer to
        /// tell whether contact goes on.
        /// </summary>
        private float boundTimer;

        private float lastTimer;


        ///<summary>
        ///Activate auto stopping when boundTimer is no longer advancing.
        ///</summary>
        public bool b = true;

        private bool horizontal;

        /// <summary>
        /// Code of the last edge (1 up, 2 right, 3 down, 4 left, 0 none); a change of edge calls
        /// Stop, so the next Run picks a scroll for the new axis and the dwell starts over.
        /// </summary>
        private ushort lastBound;

        public static GCScrollHelper self;

        public GCScrollHelper() {
        }

        public override void OnAppStart() {
            GCScrollHelper.self = this;
        }

        /// <summary>
        /// Repeated calls on the same edge skip Stop, so the dwell time keeps adding up across
        /// frames; horizontal is set before Run because GetNearestScroll reads it.
        /// </summary>
        public void OnBoundUp() {
            if(this.lastBound != 1) {
                this.lastBound = 1;
                this.Stop();
            }
            this.horizontal = false;
            this.Run(100f);
        }

        public void OnBoundRight() {
            if(this.lastBound != 2) {
                this.lastBound = 2;
                this.Stop();
            }
            this.horizontal = true;
            this.Run(100f);
        }

        public void OnBoundDown() {
            if(this.lastBound != 3) {
                this.lastBound = 3;
                this.Stop();
            }
            this.horizontal = false;
            this.Run(-100f);
        }

        public void OnBoundLeft() {
            if(this.lastBound != 4) {
                this.lastBound = 4;
                this.Stop();
            }
            this.horizontal = true;
            this.Run(-100f);
        }

        private void Run(float speed) {
            // The helper's own active state marks the phase: hidden means a scroll must be picked,
            // shown means only dwell time is counted.
            if(!gameObject.activeSelf && (verticalsScrolls.Count > 0 || horizontalScrolls.Count > 0)) {
                    bestScroll = this.GetNearestScroll();
                    if(bestScroll != null) {
                        this.firstParent = transform.parent;

                        this.speed = speed;
                        // Parenting with local space kept puts the helper at the scroll's pivot
                        // once its local position is zeroed; the later SetParent keeps that world
                        // position and restores the original parent.
                        transform.SetParent(bestScroll.transform, false);
                        transform.SetAsLastSibling();
                        RectTransform rectTransform = GetComponent<RectTransform>();
                        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                        rectTransform.anchoredPosition = Vector3.zero;
                        rectTransform.localPosition = Vector3.zero;

                        gameObject.SetActive(true);
                        // With a speed of ±100 exactly one arrow shows; for example, -100 with
                        // horizontal set lights only arrowLeft.
                        this.arrowUp.SetActive(speed > 0 && horizontal == false);
                        this.arrowDown.SetActive(speed < 0 && horizontal == false);
                        this.arrowRight.SetActive(speed > 0 && horizontal == true);
                        this.arrowLeft.SetActive(speed < 0 && horizontal == true);

                        transform.SetParent(firstParent);
                    }
                } else boundTimer += Time.deltaTime;
        }

        private void Update() {
            // In any frame where boundTimer has not grown since the last one, b decides whether
            // the helper stops.
            if(boundTimer > lastTimer && bestScroll != null) {
                // With SelectTime 2 and 1 s of dwell, the fill is 0.5; from then on, it scrolls by
                // speed (UI units a second) on every frame the timer keeps advancing.
                float percentage = boundTimer / VirtualMouse.SelectTime;
                if(percentage >= 1) {
                    if(horizontal) bestScroll.ScrollHorizontally(speed);
                    else bestScroll.ScrollVertically(speed);
                    fillImage.fillAmount = 1;
                } else fillImage.fillAmount = percentage;
                lastTimer = boundTimer;
            } else if(b) {
                Stop();
                lastBound = 0;
            }
        }

        /// <summary>
        /// Hiding the object is what lets the next Run pick a scroll again.
        /// </summary>
        private void Stop() {
            bestScroll = null;
            fillImage.fillAmount = 0;
            gameObject.SetActive(false);
            boundTimer = 0;
            lastTimer = 0;
        }

        /// <summary>
        /// Returns null when no scroll of the current axis is active in the hierarchy.
        /// </summary>
        private ScrollRect GetNearestScroll() {
            Dictionary<string, Level> scrollRects;
            if(horizontal) scrollRects = horizontalScrolls;
            else scrollRects = verticalsScrolls;

            int i = 0;
            ScrollRect scroll = null;
            float nearestDistance = 0;
            int level = 0;
            List<Level> values = scrollRects.Values.ToList();
            for(int j = 0; j < scrollRects.Count; j++) {
                if(values[j].scroll.gameObject.activeInHierarchy) {
                    scroll = values[j].scroll;
                    level = values[j].level;
                    nearestDistance = Vector3.Distance(VirtualMouse.VirtualPosition, scroll.transform.position);
                    i = j + 1;
                    break;
                }
            }

            for(int j = i; j < scrollRects.Count; j++) {
                if(values[j].scroll.gameObject.activeInHierarchy) {
                    float distance = Vector3.Distance(VirtualMouse.VirtualPosition, values[j].scroll.transform.position);
                    // Example: a level 1 scroll 50 units away loses to a level 2 scroll 300 units
                    // away; between two level 2 scrolls the nearer one wins, and an exact tie
                    // keeps the earlier entry.
                    if(values[j].level > level || (values[j].level == level && distance < nearestDistance)) {
                        scroll = values[j].scroll;
                        level = values[j].level;
                        nearestDistance = distance;
                    }
                }
            }

            return scroll;
        }
    }
}

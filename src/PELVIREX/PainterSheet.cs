/*
 * Routes pointer events on the sheet to the painter while running is true. A second touch or the
 * ps mouse button enables ps instead. EnableTools resumes painting only when no layer is waiting
 * for acceptance.
 */
using System.Collections;
using UnityEngine;

namespace PELVIREX
{
public class PainterSheet : MonoBehaviour
{
    public Painter painter;
    public bool running=false;
    public PS ps;

    public GameObject [] E;

	IEnumerator Start ()
	{
		// Waits one frame before passing the sheet's parent to ps.
		yield return null;
		ps.SetElement (transform.parent,false);
	}
	
	public void OnMouseDrag ()
    {
        if (running)
        {
            // A multi-touch drag enables ps and skips painting, but only while the shared layer
            // PSR exists and is idle.
            if (Input.touchCount > 1 && PainterLayer.psr != null && !PainterLayer.psr.enabled)
            {
                ps.enabled=true;
                return;
            }
                painter.Painting ();
        }
    }

    public void OnMouseDown ()
    {
        if (Input.GetMouseButton(ps.mouseBtnId))
        {
            ps.enabled=true;
            // DisableTools also cancels the painter's current move.
            DisableTools();
            return;
        }
        if (running)
        painter.Painting (); 
    }

    public void OnMouseUp ()
    {
        if (running)
        {
            // One final Painting call runs with the release position before StopPainting ends the
            // stroke.
            painter.Painting ();
            painter.StopPainting();
        }
    }

    bool updateEnabled;
    public void EnableTools ()
    {


        if (!painter.layerAcceptBtn.activeSelf) 
        {
            running=true;

            painter.CalcCorners();
        }
    }
    public void DisableTools ()
    {
        running = false;

        painter.CancelCurrentMove();
    }
}
}

/*
 * Manages a movable overlay layer above the painter's sheet. Create clones this object as a
 * sibling, pauses sheet painting and wires input. Every layer shares one static PSR that is
 * created lazily. A pointer click with PSR's button hands this layer's transform to PSR and
 * disables the sheet's EventTrigger until OnPSRStop. Done lets the painter render the current
 * state and resumes painting; Cancel resumes painting without rendering. Both destroy the layer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVIREX
{
public class PainterLayer : MonoBehaviour
{
    //Elements
    [HideInInspector]
    public Painter painter;
    Transform sheet;
    Transform element;

    //Create
    public static PSR psr;

    /// <summary>
    /// A counter shared by all layers that only gives clones unique names ("0", "1", …).
    /// </summary>
    public static int id;
    public PainterLayer Create (Painter painter)
    {
        GameObject newObject = Instantiate (gameObject);
        newObject.name = (id++).ToString ();
        Transform tr = newObject.transform;
        tr.SetParent (transform.parent);
        tr.position = transform.position;
        tr.localEulerAngles = transform.localEulerAngles;
        tr.localScale = transform.localScale;
        
        // Painting on the sheet stays paused until Done or Cancel sets running back to true.
        painter.painterSheet.running = false;
        PainterLayer newPainterLayer = newObject.GetComponent<PainterLayer>();

        newPainterLayer.SetLayerParameters(painter);

        return newPainterLayer;
    }

    List <Outline> outlines = new List <Outline> ();

    public void SetLayerParameters (Painter painter)
    {
        this.painter = painter;
        sheet = painter.img.transform;
        var imgs = GetComponentsInChildren<Image> ( );
        foreach (Image i in imgs)
        {
            var o = i.GetComponent<Outline>();
            // The collected outlines are destroyed later through ClearAndDestroy in Done and
            // Cancel.
            if (o != null)
                outlines.Add (o);
        }

        // The PSR is static, so only the first layer creates it. It starts disabled, reacts to
        // mouse button 0, and has oneFingerMovement set.
        if (psr == null)
        {
            var psrgo = new GameObject("PSR");
            psrgo.transform.SetParent(transform.parent);
            psr=psrgo.AddComponent<PSR> ();
            psr.mouseBtnId=0;
            psr.oneFingerMovement=true;
            psr.enabled=false;
        }
        AddEventTrigger();
    }

    public void AddEventTrigger ()
    {
        EventTrigger trigger = this.gameObject.AddComponent <EventTrigger> ();
        EventTrigger.Entry click = new EventTrigger.Entry ();
        //start
        click.eventID = EventTriggerType.PointerClick;
        click.callback.AddListener ((eventData) =>
        {
           
                // Clicks are ignored while PSR or the sheet's ps is already active.
                if (!psr.enabled && !painter.painterSheet.ps.enabled)
                {


                    if (((PointerEventData)eventData).button == (PointerEventData.InputButton)psr.mouseBtnId)
                    {
                        psr.SetElement(transform,false);
                        painter.painterSheet.GetComponent<EventTrigger>().enabled=false;
                        psr.enabled=true;
                    }
                    else
                    {
                        // Any other button is passed to the sheet, which enables ps when its own
                        // button is held.
                        painter.painterSheet.OnMouseDown();
                    }
                }
            
        });
        
        // These events are replaced rather than added to, so the shared PSR only calls the
        // listeners of the layer wired most recently.
        psr.OnPSRStart=new UnityEngine.Events.UnityEvent();
        psr.OnPSRStart.AddListener(()=>
        {
            painter.painterSheet.GetComponent<EventTrigger>().enabled=false;
            psr.enabled=true;
        });
        psr.OnPSRStop=new UnityEngine.Events.UnityEvent();
        psr.OnPSRStop.AddListener(()=>
        {
            psr.enabled=false;
              painter.painterSheet.GetComponent<EventTrigger>().enabled=true;
              
              // When manipulation ends the layer is moved to the front of its siblings.
              transform.SetAsLastSibling();
        });
          

        trigger.triggers.Add (click);
    }
    public void Done ()
    {
        outlines.ClearAndDestroy ( );

        painter.RenderCurrent ();

        // Reparenting happens before Destroy, which Unity defers to the end of the frame.
        transform.SetParent (sheet);
        
        painter.painterSheet.running = true;

        Destroy (gameObject);
    }

    public void Cancel ()
    {
        outlines.ClearAndDestroy ( );

        painter.painterSheet.running = true;

        Destroy (gameObject);
    }
}
}

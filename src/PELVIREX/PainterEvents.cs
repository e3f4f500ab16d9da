/*
 * Keeps an undo/redo history of full texture snapshots for the painter and keeps the previous and
 * next buttons in sync with it. Set records the starting image, and each AddEvent drops any redo
 * branch and appends a new snapshot. Undo and Redo move the id cursor and write the chosen
 * snapshot back into the shared texture, resizing it if needed. The history is capped by dropping
 * its oldest entry, and historyTrimmed records that this has happened.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace PELVIREX
{
public class PainterEvents
{
    //Texture
    public Texture2D tex;

    //System
    private int id= 0;
    /// <summary>
    /// Snapshots ordered oldest to newest; id indexes the one currently shown.
    /// </summary>
    private List <PainterUndoEvent> list = new List <PainterUndoEvent> ();
    private bool redoMoves=false;
    private bool undoMoves = false;
    private bool historyTrimmed = false;

    private Painter painter;

    /// <summary>
    /// A trimmed history counts as changed, because the original image is no longer in the list
    /// even when undo is at its start.
    /// </summary>
    public bool AreThereAnyMoves ()
    {
        return (historyTrimmed || undoMoves);
    }

    public void Set (Texture2D t, Painter p)
    {
        painter = p;
        tex= t;
        // The first snapshot is the base state, so undo stays off until a real edit is added.
        AddNewEvent ();
        UndoMovesEnabled (false);
    }

    public void AddEvent ()
    {
        AddNewEvent ();
        UndoMovesEnabled (true);
    }

    void AddNewEvent ()
    {
        RemoveRedos ();
        list.Add (new PainterUndoEvent (tex.GetPixels32 ( ), tex.width, tex.height));
        // The cursor always moves to the newest snapshot, so undo returns to the state before this
        // edit.
        id = list.Count - 1;
    }

    public void RemoveRedos ()
    {
        // Example: with 5 entries and id 2, entries 3 and 4 are removed, leaving 3.
        if (id < list.Count - 1)
        {
            list.RemoveRange (id + 1, list.Count - 1 - id);
        }
        // This check runs before the Add, so the list can hold 51 entries at most, and only one
        // entry is dropped per call.
        if (list.Count > 50)
        {
            list.RemoveAt (0);
            historyTrimmed = true;
        }
        RedoMovesEnabled (false);
    }

    public void Undo ()
    {
        if (undoMoves)
        {
            PainterUndoEvent u = list [id - 1];
            RedoMovesEnabled (true);
            id--;
            // Index 0 is the oldest kept state, so nothing is left to undo.
            if (id == 0) UndoMovesEnabled (false);
            UseEvent (u);
        }
    }

    void UseEvent (PainterUndoEvent undoevent)
    {
        bool needAdjustment=false;
        //size
        if(undoevent.w!=tex.width||undoevent.h!=tex.height)
        {
            // The resize must come before SetPixels32, whose array length has to match
            // width*height.
            tex.Resize(undoevent.w, undoevent.h);
            needAdjustment=true;
        }
        //apply color
        tex.SetPixels32 (undoevent.colors);
        tex.Apply ();
        //adjustment
        if (needAdjustment)
        {
            painter.Adjust ( );
        }
    }

    /// <summary>
    /// Rewrites the current snapshot into the texture without moving the cursor.
    /// </summary>
    public void ResetCurrent ()
    {
        tex.SetPixels32 (list[id].colors);
        tex.Apply ();

    }

    public void Redo ()
    {
        if (redoMoves)
        {
            PainterUndoEvent r = list [id + 1];
            UndoMovesEnabled (true);
            id++;
            // Redo turns off once id reaches the last index. Example: with 3 entries, id moving to
            // 2 gives 2 > 1.
            if (id > list.Count - 2)
                RedoMovesEnabled (false);
            UseEvent (r);

        }
    }

    public void Clear ()
    {
        list.Clear ( );
        id = 0;
        historyTrimmed = false;
        UndoMovesEnabled (false);
        RedoMovesEnabled (false);
    }

    void RedoMovesEnabled (bool enabled)
    {
        redoMoves = enabled;
        // Besides the flag, the static Painter.self button is updated so the UI matches the
        // history state.
        Painter.self.next.interactable = enabled;
    }

    void UndoMovesEnabled (bool enabled)
    {
        undoMoves = enabled;
        Painter.self.prev.interactable = enabled;
    }
}
}

/// <summary>
/// Holds one snapshot. The constructor stores the colors array reference as it is given.
/// </summary>
public class PainterUndoEvent
{
    public Color32 [] colors;
    public int w;
    public int h;

    public PainterUndoEvent (Color32 [] colors, int width, int height)
    {
        w = width;
        h = height;
        this.colors = colors;
    }

}

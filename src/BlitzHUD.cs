/*
 * A HUD whose initialization, start, stop, error, color change and grid view hooks all have empty
 * bodies, so it reacts to none of those events.
 */
using UnityEngine;

public class BlitzHUD : HUD
{
    protected override void OnInitialization()
    {
    }
    protected override void OnStart()
    {

    }
    protected override void OnStop()
    {
    }

    protected override void OnError()
    {
        //No error on blitz
    }
    protected override void OnColorChanged(int colorIndex, Color color, bool bShowFeedback)
    {
    }
    protected override void OnGridViewSet(GridView gridView)
    {
    }
}

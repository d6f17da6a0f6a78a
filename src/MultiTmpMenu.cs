using UnityEngine;

public class MultiTmpMenu : GameMenu
{

    /// <summary>
    /// The tutorial finger is hidden while the menu sleeps, and on wake it is shown again as long
    /// as shuffle is still locked.
    /// </summary>
    public override void SleepMenu()
    {
        base.SleepMenu();
        StopTutoHomeFinger();
    }

    public override void WakeUpMenu()
    {
        base.WakeUpMenu();
        m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu, 0.0f);
        m_pGame.StopSample(WatchTimers.Context.TreasureHunt);
        if (!m_pGame.tutoManager.bShuffleUnlocked) ShowTutoHomeFinger(5f);
    }
}

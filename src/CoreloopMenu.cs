/// <summary>
/// Menu that wakes itself up as soon as its base start logic has run.
/// </summary>
public class CoreloopMenu : GameMenu
{
    protected override void Start()
    {
        base.Start();
        WakeUpMenu();
    }
}

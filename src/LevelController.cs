using UnityEngine;

/// <summary>
/// LevelController class
/// This manages a level through its grid controller and forwards the grid events to the level callback.
/// Be careful to create a new level, you need to create and give a model which is an instance of LevelModel object.
/// </summary>
public class LevelController : lwBase {
    // view
    private GridController m_gridController;
    private EventDelegate m_cbkEvent;

    //---------------------------------------------------------------------------------------
    //-PUBLIC METHODS--------------------------------------------------------------------
    /// <summary>
    /// Create and setup level.
    /// The level references the model LevelModel and the view LevelView.
    /// </summary>
    /// <param name="eventDlg">Callback to call when events appear.</param>
    public LevelController( LevelModel model, LevelView view, bool bOptionNoGrey, bool bLastColorMode, GameManager.GetCellGridFromPosDlg getCellGridFromPos, EventDelegate eventDlg ) {
        // The callback is stored before the grid controller is built, so events raised while it is
        // being built already reach the level callback.
        m_cbkEvent = eventDlg;
        // Only the grid part of each model and view is used; the level keeps no other reference to
        // them.
        InitLevelController( model.gridModel, view.gridView, bOptionNoGrey, bLastColorMode, getCellGridFromPos );
    }

    // Properties
    public GridController gridController {
        get {
            return( m_gridController );
        }
    }

    // Methods
    public override void Destroy() {
        // Destroy may be called more than once; the grid controller is released only on the first
        // call and later calls skip it.
        if ( m_gridController != null ) {
            m_gridController.Destroy();
            m_gridController = null;
        }
        // Dropping the callback stops any late grid event from reaching the owner once the level
        // is torn down.
        m_cbkEvent = null;
        base.Destroy();
    }

    /// <summary>
    /// Calling this again replaces the grid controller without destroying the previous one.
    /// </summary>
    public void InitLevelController( GridModel model, GridView gridView, bool bOptionNoGrey, bool bLastColorMode, GameManager.GetCellGridFromPosDlg getCellGridFromPos ) {
        // grid controller
        m_gridController = new GridController( model, gridView, bOptionNoGrey, bLastColorMode, getCellGridFromPos, OnGameControllerEvent );
    }

    public void ShowGrid( byte nSelectedColor ) {
        // Every forwarding method needs a live grid controller and throws after Destroy has set it
        // to null.
        m_gridController.ShowGrid( nSelectedColor );
    }

    public void PrepareHUD() {
        m_gridController.PrepareHUD();
    }

    public void StartGame() {
        // The grid always starts with 0 as its argument.
        m_gridController.StartGame( 0 );
    }

    public void QuitGame() {
        m_gridController.QuitGame();
    }
    
    //---------------------------------------------------------------------------------------
    //-PRIVATE METHODS--------------------------------------------------------------------
    private void OnGameControllerEvent( LevelEvent nEvent, object data ) {
        // With a null callback, grid events are dropped silently rather than failing.
        if ( m_cbkEvent != null ) {
            m_cbkEvent( nEvent, data );
        }
    }
    //-------------------------------------------------------------------------------------
    //-DELEGATE-------------------------------------------------------------------------
    public delegate void EventDelegate( LevelEvent nEvent, object data );
    //-------------------------------------------
    //-ENUM--------------------------------------------------------------------------
    public enum LevelEvent {
        // Selection
        SLCT,  // Select a cell
        DRAW,  // Draw a cell
        // Errors
        ERROR, // Error detected
        ERROR_TYPE,  // Error type
        // Color
        COLR,      // Set a cell color
        COLR_END,  // End set a cell color
        // Clue
        CLUE,      // Set clue
        CLUE_END,  // End set clue
        // Rows & Cols 
        ROWS,  // Set row validation
        COLS,  // Set col validation
        // Grid
        LOCK,  // Set lock state to a block
        // User interaction
        SLCT_FIRST_CELL,  // Select the first cell on help time
        COUNTER_CHANGE,   // Counter remaining changed
        RESTART,          // Restart with the same user data
        RESTART_INTRO,    // Restart with the same user data
        // Game state 
        SHOW_GRID,    // Show the completed grid on game over
        PREPARE_HUD,  // Prepare the hud to be used in the level
        START,        // Start game
        GRID_SHOWED,  // Grid showed at the beginning 
        START_INPUTS, // Start game inputs
        TOUCH_ON,     // Enable touch inputs
        TOUCH_OFF,    // Disable touch inputs
        TOUCH_CELL,   // Enable cell touch inputs
        ANIM_CELL,    // Animate cell
        BUMP_CELL,    // Animate sel mask cell
        PAUSE,        // Pause game
        RESUME,       // Resume game
        WIN,          // Win game
        WIN_PATTERN,  // Win game
        GAME_OVER,    // Game over
        MENU,         // Open menu
        NEXT_LEVEL,     // New level message to let time to prepare HUD difference between levels
        IDLE_TIME,    // Idle time don't touch the screen to launch this event. Data contains the idle Duration
        ASK_HELP,     // help
        CRITICALMODE, // Critical mode
        CLOSE_POPUP,  // Close popup
        SELECTION_SHAPE_INIT, // Selection shape init
        SELECTION_SHAPE,  // Selection shape
        POPUP_IN,     // Popup in
        POPUP_OUT,    // Popup out
        REVEAL,       // Reveal
        ASK_FOR_CONTINUE, // ask for continue
        LAST_COLOR_MODE,  // last color mode triggering
        WELL_DONE_MODE,   // Well done popup show
        ADD_SCORE,    // Add score because of color last color mode
        MORE_BOMB_TURNS,  // A new cometObject appeared with more turns than the actual
        MORE_TIME,        // filling more power with the time object

        // BONUS part
        BONUS_POINT_SPAWN, // a bonus point appeared with a value and a position
        BONUS_POWER_SPAWN, // a comet object appeared on the grid and will be drawn until the limit of turns. At the end, a SELECT_POWER_CELL will be send to the Gameplay
        BONUS_POWER_DRAWN, // comet object has been drawn and disappeared
        BONUS_POWER_LAST_TURN, // reach the last turn before destruction
        LAUNCH_FIRST_POWER,    // a power with the time object
        TRIGGER_POWER,         // a power is trigger (bomb, time...)
        SELECT_POWER_CELL,     // has been drawn and need to select cell to apply the power (comet object)
        SELECT_POWER_MODE,     // enabled disabled
        POWER_FILLED,          // power marker filled

        SCORE_RESULT,                // before the score count animation

        QUIT,  // quit level don't save the score

        FEEDBACK, // Feedback event 

        /// <summary>
        /// Count is not an event; it stays last so that it equals the number of real events.
        /// </summary>
        Count,
    };
}

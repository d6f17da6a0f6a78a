/*
 * Holds shared game-wide values: grid limits and color indices, grid and clue layout sizes,
 * scoring values, reference screen dimensions with canvas sizes derived from them, UI colors, the
 * chest reward order, slot counts, timings and external link strings. Each value is either const,
 * fixed at compile time, or static readonly, evaluated once when the class is first used. The
 * static readonly values derived from other fields depend on the order of their initializers.
 */
using UnityEngine;
using System;


public static class GameConstants
{
    public const byte GRID_SIZE_MAX = 8;
    public const byte COLOR_MAX = 7;
    /// <summary>
    /// Because it equals COLOR_MAX, a loop over colors below COLOR_MAX never reaches the empty
    /// value.
    /// </summary>
    public const byte COLOR_EMPTY = 7; //color = color_max

    /// <summary>
    /// INVALID_COLOR is const but HID_CLUE is static readonly, so only INVALID_COLOR can serve as a
    /// switch case label or an attribute argument.
    /// </summary>
    public const byte INVALID_COLOR = 255;
    public static readonly byte HID_CLUE = 255;

    public const float GRID_SPACE_AT_RIGHT = 0;
    public const float CELL_COEF_TO_DONT_OVERRIDE = 0.9999f;
    public const float GRID_PATTERN_OUTLINE_SIZE = 46.0f;
    public const float GRID_SHAPE_PADDING_SIZE = 60.0f;
    public const float CELL_PADDING = 0.0f;
    public const float CLUES_OFFSET = 25.0f;
    public const float CLUES_ROWS_OFFSET = 0.29f;
    public const float CLUES_COLS_OFFSET = 0.29f;
    public const float CLUES_REDUCED_ROWS_COEF = 0.7f;
    public const float CLUES_REDUCED_COLS_COEF = 0.7f;
    public const float CLUES_REDUCED_ROWS_COEF_DYNAMIC_LEN = 0.2f;
    public const float CLUES_REDUCED_COLS_COEF_DYNAMIC_LEN = 0.2f;

    public const int STAR_COUNT = 3;
    public const float SCORE_COEF = 2.0f;

    public const int CURRENCY_PER_STAR = 1;

    /// <summary>
    /// The MAX constant holds the smaller number (8) and the MIN constant the larger one (12).
    /// </summary>
    public const int POWER_MAX_PACE = 8;
    public const int POWER_MIN_PACE = 12;

    public static readonly float FADE_DURATION = 0.2f;
    public static readonly Color FADE_COLOR = Color.black;

    public static readonly float SCREEN_DEFAULT_WIDTH = 1080;
    public static readonly float SCREEN_DEFAULT_HEIGHT = 1920;
    public static readonly float SCREEN_RATIO_MIN = 1.3f;
    public static readonly float SCREEN_RATIO_MAX = 1.8f;
    /// <summary>
    /// Static readonly fields initialize in textual order, so this must stay below the two fields
    /// it reads, or it would compute from zeros; 1080 / 1920 gives 0.5625, width over height.
    /// </summary>
    public static readonly float CANVAS_RATIO_MIN = SCREEN_DEFAULT_WIDTH / SCREEN_DEFAULT_HEIGHT;

    /// <summary>
    /// 1080 - 60 / 2 gives 1050; the Y size is 1920 * 0.535 = 1027.2, truncated to 1027, and the
    /// grid canvas Y position is 60 / 2 = 30.
    /// </summary>
    public static readonly int GRID_CANVAS_SIZE_X = (int)(SCREEN_DEFAULT_WIDTH - GRID_SHAPE_PADDING_SIZE / 2);
    public static readonly int GRID_CANVAS_SIZE_Y = (int)(SCREEN_DEFAULT_HEIGHT * 0.535f);
    public static readonly float GRID_CANVAS_POS_Y = GRID_SHAPE_PADDING_SIZE / 2;

    public static readonly Color COLOR_RED = new Color32(226, 2, 26, 255);
    public static readonly Color COLOR_ANTHRACITE = new Color32(77, 77, 79, 255);
    public static readonly Color COLOR_GREY = new Color32(112, 121, 121, 255);
    public static readonly Color COLOR_SILVER = new Color32(167, 167, 167, 255);
    public static readonly Color COLOR_VIOLET = new Color32(141, 4, 105, 255);
    public static readonly Color COLOR_GREEN = new Color32(210, 208, 3, 255);
    public static readonly Color COLOR_ORANGE = new Color32(241, 147, 0, 255);
    public static readonly Color COLOR_LIGHTGREY = new Color32(237, 237, 237, 255);
    public static readonly Color COLOR_GRID_MESH_LIGHT = Color.white;
    public static readonly Color COLOR_GRID_MESH_DARK = new Color32(220, 220, 220, 220);
    public static readonly Color COLOR_GRID_MAGNETS = new Color32(255, 255, 255, 255);
    public static readonly Color COLOR_CLUE_MAGNETS = new Color32(13, 45, 58, 255);
    public static readonly Vec2i DEFAULT_GRID_SIZE = new Vec2i(8, 8);

    public static readonly int TUTO_LEVEL_BASE = 0;

    public static readonly int DEFAULT_CELL_SCORE = 100;
    public static readonly int FEVERMODE_STARS_COUNT = 3;

    public static readonly GameInventory.Chest[] CHEST_REWARD_TYPES =
    {
    	GameInventory.Chest.Tutorial,
    	GameInventory.Chest.Bag,

    	GameInventory.Chest.Starter,
    	GameInventory.Chest.Common,

    	GameInventory.Chest.Bag2,
    	GameInventory.Chest.Rare,

    	GameInventory.Chest.Bag3,
        GameInventory.Chest.Epic,
        GameInventory.Chest.Legendary
    };

    public static readonly String COMPANY_NAME = "Zenlevel";
    public static readonly String GAME_NAME = "Axon";
    public const int BP_PROJECT_ID = 1286;
    public const uint CHEST_SLOT_COUNT = 4;
    public const uint CARD_DECK_SLOT_COUNT = 4;
    public const int DEFAULT_CARD_POINTS = 100;

    public const float MENU_SHINE_ROTATION_SPEED = 30f;
    public const float CAMERA_TRANSITION_DURATION = 0.25f;
    public const float LAUNCH_CORELOOP_DELAY = 0.5f;
    public const string GUEST_NAME = "Guest";

    public const string SERVER_URL = "https://api.puzzle-game.example/";
    public const string SURVEY_URL = "";
    public const string LEGAL_URL = "https://legal.publisher.example/";
    public const string SUPPORT_URL = "http://www.puzzle-game.example/support/";
    public const string FAQ_URL = "http://www.puzzle-game.example/faq/";
    public const string RATE_APP_URL = "market://details?id=com.example.puzzlegame";
}

/*
 * Holds one level's grid, option data, level name and tutorial name, and reports which gameplay
 * bricks the level uses. Bricks tied to cell states come from the grid's brick flags, while Timed
 * and Turning come from the option dictionary. With no grid, a flag set of 0 is used, so only the
 * option-based bricks can be reported.
 */
using System.Collections.Generic;
using UnityEngine;

//---------------------------------------------------------------
public class LevelModel : lwBase
{
    GridModel m_gridModel;

    Level.OptionDataDictionary m_optionsDataDictionary;

    string m_sLevelName;
    string m_sTutoName;
    
    //--------------------------------------------------
	public LevelModel()   
	{
        m_gridModel = null;

        m_optionsDataDictionary = new Level.OptionDataDictionary();

        m_sLevelName = null;
        m_sTutoName = null;
    }

    //--------------------------------------------------
    public LevelModel(LevelModel source)
    {
        // Deep copy: the grid goes through GridModel's copy constructor and the options through a
        // serialize and deserialize round trip, so the copy shares no OptionData objects with the
        // source.
        m_gridModel = new GridModel(source.m_gridModel);

        m_optionsDataDictionary = new Level.OptionDataDictionary( );
        m_optionsDataDictionary.Deserialize( source.m_optionsDataDictionary.Serialize( ) );

        m_sLevelName = source.sLevelName;
        m_sTutoName = source.m_sTutoName;
    }

    //--------------------------------------------------
    public GridModel gridModel                                  { get { return m_gridModel; } }

    /// <summary>
    /// The setter stores the given dictionary reference itself, so later changes made through
    /// either reference show in both.
    /// </summary>
    public Level.OptionDataDictionary optionsDataDictionary     { get { return m_optionsDataDictionary; } set { m_optionsDataDictionary = value; } }

    public string sLevelName                                    { get { return m_sLevelName; } set { m_sLevelName = value; } }
    public string sTutoName                                     { get { return m_sTutoName; } set { m_sTutoName = value; } }
    
    //--------------------------------------------------
    public void Init( GridModel gridModel )
    {
        // The names are reset, but the option dictionary is kept as it was.
        base.Init();

        m_gridModel = gridModel;

        m_sLevelName = null;
        m_sTutoName = null;
    }

    //--------------------------------------------------
    public bool HasOptionsDefined( Level.Options options )
    {
        return m_optionsDataDictionary.HasOptions( options );
    }

    //--------------------------------------------------
    public bool HasBrick( GameEnums.GridBrick eGridBrick )
    {
        // A missing grid is treated as a flag set of 0, so each flag-based case below gives false.
        DifficultyBrickFlag cellStateFlag = m_gridModel != null ? m_gridModel.brickFlag : new DifficultyBrickFlag(0);
        switch( eGridBrick )
        {
            case GameEnums.GridBrick.Freeze:   return cellStateFlag.HasFlag( GameEnums.CellSpecialState.Freeze );
            case GameEnums.GridBrick.Timed:    return HasOptionsDefined( Level.Options.Timed );
            case GameEnums.GridBrick.Hidden:   return cellStateFlag.HasFlagHiddenClues( );
            case GameEnums.GridBrick.Turning:  return HasOptionsDefined( Level.Options.Turning );
            case GameEnums.GridBrick.Bomb:     return cellStateFlag.HasFlag( GameEnums.CellSpecialState.GameOverBomb );
            case GameEnums.GridBrick.Pattern:  return cellStateFlag.HasFlag( GameEnums.CellSpecialState.Pattern );
            // Shape bricks are marked by Hole cells.
            case GameEnums.GridBrick.Shape:    return cellStateFlag.HasFlag( GameEnums.CellSpecialState.Hole );
        }
        // Brick values not listed above are never reported.
        return false;
    }

    //--------------------------------------------------
    public GameEnums.GridBrick[] GetGridBricks( bool bIncludeShape )
    {
        List<GameEnums.GridBrick> bricks = new List<GameEnums.GridBrick>( );

        DifficultyBrickFlag cellStateFlag = m_gridModel != null ? m_gridModel.brickFlag : new DifficultyBrickFlag(0);

        // Every index below brickCount is cast to a brick, so bricks must be numbered from 0 to
        // brickCount - 1, and the result comes out in brick value order.
        for( int i = 0; i < GameEnums.brickCount; i++ )
        {
            GameEnums.GridBrick brick = (GameEnums.GridBrick) i;

            bool bHasBrick = false;
            switch( brick )
            {
                case GameEnums.GridBrick.Freeze:   bHasBrick = cellStateFlag.HasFlag( GameEnums.CellSpecialState.Freeze ); break;
                case GameEnums.GridBrick.Timed:    bHasBrick = HasOptionsDefined( Level.Options.Timed ); break;
                case GameEnums.GridBrick.Hidden:   bHasBrick = cellStateFlag.HasFlagHiddenClues( ); break;
                case GameEnums.GridBrick.Turning:  bHasBrick = HasOptionsDefined( Level.Options.Turning ); break;
                case GameEnums.GridBrick.Bomb:     bHasBrick = cellStateFlag.HasFlag( GameEnums.CellSpecialState.GameOverBomb ); break;
                case GameEnums.GridBrick.Pattern:  bHasBrick = cellStateFlag.HasFlag( GameEnums.CellSpecialState.Pattern ); break;
                // Shape is reported only when the caller asks for it, even if the grid has Hole
                // cells.
                case GameEnums.GridBrick.Shape:    bHasBrick = bIncludeShape && cellStateFlag.HasFlag( GameEnums.CellSpecialState.Hole ); break;
            }

            if( bHasBrick ) 
            { 
                bricks.Add( brick );
            }
        }
        return bricks.ToArray();
    }

    //--------------------------------------------------
    public bool[] GetActiveGridBricks()
    {
        //build the array of active bricks
        bool[] b = new bool[GameEnums.brickCount];
        for( int i = 0; i < b.Length; i++ ) { b[i] = false; }
        GameEnums.GridBrick[] biEligible = this.GetGridBricks( true );
        for( int i = 0; i < biEligible.Length; i++ )
        {
            // Each eligible brick is flagged at its own enum value, with Shape included. A level
            // with only the Timed option sets just b[(int)Timed].
            b[(int)biEligible[i]] = true;
        }
        return b;
    }
}

/*
 * Counts player errors per error type and keeps the most recent detail object for each type that
 * carries one. AddErrorType stores that detail and increments both a resettable counter and a
 * session counter for the type. CanTriggerErrorTutoType then reports whether the resettable
 * counter has reached the type's cycle, and ResetCounterType or Reset clears it. Session counters
 * are only ever increased here. Every public method does nothing, or returns false or 0, while the
 * serialized array is null.
 */
using UnityEngine;

public class ErrorManager : lwBaseBehaviour {
    [System.Serializable]
    public class ErrorTypeData {
        /// <summary>
        /// Counts errors since the last ResetCounter and is compared against m_nCycle.
        /// </summary>
        int m_nCounter;
        /// <summary>
        /// ResetCounter never clears this, so it keeps counting across cycles.
        /// </summary>
        int m_nSessionCounter;
        bool m_bLastErrorInRow;
        [SerializeField]
        int m_nCycle = 5;
        
        public bool bLastErrorInRow {
            get {
                return( m_bLastErrorInRow );
            }
        }

        public int nSessionCounter {
            get {
                return( m_nSessionCounter );
            }
        }

        public void IncCounter( bool bInRow ) {
            ++m_nCounter;
            ++m_nSessionCounter;
            // Only the flag from the latest error is kept.
            m_bLastErrorInRow = bInRow;
        }

        public void ResetCounter() {
            m_nCounter = 0;
        }

        public bool CanTriggerErrorTuto() {
            return( m_nCounter >= m_nCycle );
        }
    }

    [System.Serializable]
    class ErrorTypeDataArray : lwEnumArray<GameEnums.ErrorType, ErrorTypeData> {}

    [SerializeField]
    ErrorTypeDataArray m_errorTypeDataArray;

    ErrorDataTools.DeltaZeroErrorData m_lastDeltaZeroErrorData;
    ErrorDataTools.WrongPos1ClueErrorData m_lastWrongPos1ClueErrorData;
    ErrorDataTools.TooFarErrorData m_lastTooFarErrorData;
    ErrorDataTools.TooBigBlockErrorData m_lastTooBigBlockErrorData;
    ErrorDataTools.ExtremGrayedClueErrorData m_lastExtremGrayedClueErrorData;
    ErrorDataTools.SevPos1ClueErrorData m_lastSevPos1ClueErrorData;
    ErrorDataTools.RandomWithSolutionErrorData m_lastRandomWithSolutionErrorData;
    ErrorDataTools.NeedChangeColorErrorData m_lastNeedChangeColorErrorData;
        
    public ErrorDataTools.DeltaZeroErrorData lastDeltaZeroErrorData {
        get {
            return( m_lastDeltaZeroErrorData );

        }
    }
    
    public ErrorDataTools.WrongPos1ClueErrorData lastWrongPos1ClueErrorData {
        get {
            return( m_lastWrongPos1ClueErrorData );

        }
    }
    
    public ErrorDataTools.TooFarErrorData lastTooFarErrorData {
        get {
            return( m_lastTooFarErrorData );

        }
    }
    
    public ErrorDataTools.TooBigBlockErrorData lastTooBigBlockErrorData {
        get {
            return( m_lastTooBigBlockErrorData );

        }
    }
    
    public ErrorDataTools.ExtremGrayedClueErrorData lastExtremGrayedClueErrorData {
        get {
            return( m_lastExtremGrayedClueErrorData );

        }
    }
    
    public ErrorDataTools.SevPos1ClueErrorData lastSevPos1ClueErrorData {
        get {
            return( m_lastSevPos1ClueErrorData );

        }
    }
    
    public ErrorDataTools.RandomWithSolutionErrorData lastRandomWithSolutionErrorData {
        get {
            return( m_lastRandomWithSolutionErrorData );

        }
    }
    
    public ErrorDataTools.NeedChangeColorErrorData lastNeedChangeColorErrorData {
        get {
            return( m_lastNeedChangeColorErrorData );

        }
    }

    /// <summary>
    /// The data argument is cast to the detail type that matches eType, so passing an object of
    /// another type throws an InvalidCastException.
    /// </summary>
    public void AddErrorType( GameEnums.ErrorType eType, object data ) {
        if ( m_errorTypeDataArray != null ) {            
            // Stays false for NeedChangeColor and for any type without a case, so those errors
            // count as not in a row.
            bool bInRow = false;
            switch ( eType ) {
            case GameEnums.ErrorType.Delta02c:
                m_lastDeltaZeroErrorData = (ErrorDataTools.DeltaZeroErrorData)data;
                bInRow = m_lastDeltaZeroErrorData.bInRow;
                break;
            case GameEnums.ErrorType.WrongPos1Clue:
                m_lastWrongPos1ClueErrorData = (ErrorDataTools.WrongPos1ClueErrorData)data;
                bInRow = m_lastWrongPos1ClueErrorData.bInRow;
                break;
            case GameEnums.ErrorType.TooFar:
                m_lastTooFarErrorData = (ErrorDataTools.TooFarErrorData)data;
                bInRow = m_lastTooFarErrorData.bInRow;
                break;
            case GameEnums.ErrorType.TooBigBlock:
                m_lastTooBigBlockErrorData = (ErrorDataTools.TooBigBlockErrorData)data;
                // This reads the TooBigBlock data just received.
                bInRow = m_lastTooBigBlockErrorData.bInRow;
                break;
            case GameEnums.ErrorType.ExtremGrayedClue:
                m_lastExtremGrayedClueErrorData = (ErrorDataTools.ExtremGrayedClueErrorData)data;
                bInRow = m_lastExtremGrayedClueErrorData.bInRow;
                break;
            case GameEnums.ErrorType.SevPos1Clue:
                m_lastSevPos1ClueErrorData = (ErrorDataTools.SevPos1ClueErrorData)data;
                bInRow = m_lastSevPos1ClueErrorData.bInRow;
                break;
            case GameEnums.ErrorType.RandomWithSolution:
                m_lastRandomWithSolutionErrorData = (ErrorDataTools.RandomWithSolutionErrorData)data;
                bInRow = m_lastRandomWithSolutionErrorData.bInRow;
                break;
            case GameEnums.ErrorType.NeedChangeColor:
                m_lastNeedChangeColorErrorData = (ErrorDataTools.NeedChangeColorErrorData)data;
                break;
            }

            // Runs for every type, including ones with no detail case, after the matching
            // last-error field has been replaced.
            m_errorTypeDataArray[eType].IncCounter( bInRow );
        }
    }

    /// <summary>
    /// Reads the per-cycle counter; after ResetCounterType the type needs another full cycle of
    /// errors before this returns true.
    /// </summary>
    public bool CanTriggerErrorTutoType( GameEnums.ErrorType eType ) {
        if ( m_errorTypeDataArray != null ) {
            return(m_errorTypeDataArray[eType].CanTriggerErrorTuto() );
        }
        return( false );
    }

    public void ResetCounterType( GameEnums.ErrorType eType ) {
        if ( m_errorTypeDataArray != null ) {
            m_errorTypeDataArray[eType].ResetCounter();
        }
    }

    public int GetSessionCounterType( GameEnums.ErrorType eType ) {
        if ( m_errorTypeDataArray != null ) {
            return(m_errorTypeDataArray[eType].nSessionCounter );
        }
        return( 0 );
    }

    /// <summary>
    /// Clears only the per-cycle counters of all types by integer position; session counters and
    /// the stored last-error details keep their values.
    /// </summary>
    public void Reset() {
        if ( m_errorTypeDataArray != null ) {
            for ( int c = 0, nLength = m_errorTypeDataArray.nLength; c < nLength; ++c ) {
                m_errorTypeDataArray[c].ResetCounter();
            }
        }
    }
}

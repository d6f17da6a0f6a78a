/*
 * Defines the level option flags and a data object for each option, stored in an
 * OptionDataDictionary that can be written to and read back from a string. A static table maps
 * each option to its data class and default constructor arguments: 3 moves for Turning and 2 * 60
 * = 120 seconds for Timed. AddData(Options) and Deserialize use that table to build instances
 * through reflection. The dictionary indexes each data object twice, by option flag and by
 * concrete class, and fills and empties both indexes together.
 */
using System;
using System.Text;
using System.Collections.Generic;

//---------------------------------------------------------------
public static class Level
{
    //--------------------------------------------------------
    // Options
    [Flags]
    public enum Options      : int   
    {
        /// <summary>
        /// Flag values double as serialization keys, so Turning is written as 1 and Timed as 2.
        /// </summary>
        None  = 0,

        Turning = 1 << 0,
        Timed   = 1 << 1
    }

    //--------------------------------------------------------
    public class TurningOptionData : OptionData
    {
        /// <summary>
        /// Moves per turning period; data built from the creation table starts at 3.
        /// </summary>
        uint m_nMoveCountPeriod;

        //--------------------------------------------------
        public TurningOptionData( uint nMoveCountPeriod )
        {
            m_nMoveCountPeriod = nMoveCountPeriod;
        }

        //--------------------------------------------------
        public uint nMoveCountPeriod    { get { return m_nMoveCountPeriod; } }

        //--------------------------------------------------
        public override void Serialize( ref StringBuilder sbData )
        {
            sbData.Append( m_nMoveCountPeriod.ToString( ) );
        }

        //--------------------------------------------------
        public override void Deserialize( string sData )
        {
            // Parsed through lwParseTools with 0 as the default argument.
            m_nMoveCountPeriod = lwParseTools.ParseUIntSafe( sData, 0 );
        }
    }

    //--------------------------------------------------------
    public class TimedOptionData : OptionData
    {
        float m_fDurationInSeconds;

        //--------------------------------------------------
        public TimedOptionData( float fDurationInSeconds )
        {
            m_fDurationInSeconds = fDurationInSeconds;
        }

        //--------------------------------------------------
        public float fDurationInSeconds    { get { return m_fDurationInSeconds; } }

        //--------------------------------------------------
        public override void Serialize( ref StringBuilder sbData )
        {
            // Invariant culture keeps the decimal separator a '.' whatever the device locale, so
            // 90.5 is written as "90.5".
            sbData.Append( m_fDurationInSeconds.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
        }

        //--------------------------------------------------
        public override void Deserialize( string sData )
        {
            m_fDurationInSeconds = lwParseTools.ParseFloatSafe( sData, 0.0f );
        }
    }

    //--------------------------------------------------------
    // Primary interface

    static readonly Dictionary<Options, KeyValuePair<Type, object[]>> m_optionDataCreationDictionary = new Dictionary<Options, KeyValuePair<Type, object[]>>( )
    {
        { Options.Turning,  new KeyValuePair<Type, object[]>( typeof(TurningOptionData), new object[]{ 3u /* Move count */ } ) },
        { Options.Timed,    new KeyValuePair<Type, object[]>( typeof(TimedOptionData), new object[]{ 2 * 60.0f /* Seconds */ } ) }
    };

    /// <summary>
    /// Base for option payloads: each subclass writes its value with Serialize and reads that same
    /// text back with Deserialize. A subclass needs a public constructor matching its argument
    /// array in the creation table, because Activator.CreateInstance picks the constructor from
    /// those arguments.
    /// </summary>
    public abstract class OptionData
    {
        //--------------------------------------------------
        protected OptionData()
        {
        }

        //--------------------------------------------------
        public abstract void Serialize( ref StringBuilder sbData );
        public abstract void Deserialize( string sData );
    }

    //--------------------------------------------------------
    public class OptionDataDictionary
    {
        /// <summary>
        /// Separates entries in the serialized string, while ':' separates an option number from
        /// its data inside one entry.
        /// </summary>
        const char SERIALIZATIONOPTIONSEPARATOR = '#';

        Dictionary<Options, OptionData> m_dataDictionary;
        /// <summary>
        /// The same data keyed by concrete class, for GetData&lt;T&gt;. Each option has its own
        /// class, so both dictionaries hold the same entries.
        /// </summary>
        Dictionary<Type, OptionData> m_templateDataDictionary;

        //--------------------------------------------------
        public OptionDataDictionary()
        {
            // The capacity is the count of enum values, None included, which is 3 here.
            int nOptionCount = Enum.GetValues( typeof(Options) ).Length;
            m_dataDictionary = new Dictionary<Options, OptionData>( nOptionCount );
            m_templateDataDictionary = new Dictionary<Type, OptionData>( nOptionCount );
        }

        //--------------------------------------------------
        public Options GetOptions( )
        {
            // An option counts as defined when data of its class is present. None is skipped
            // because it has no table entry and the lookup would throw.
            Options optionsResult = Options.None;
            foreach( Options optionsIter in Enum.GetValues( typeof(Options) ) )
            {
                if( optionsIter == Options.None ) { continue; }

                KeyValuePair<Type,object[]> optionTypeInfos = m_optionDataCreationDictionary[optionsIter];
                Type dataType = optionTypeInfos.Key;
                if( m_templateDataDictionary.ContainsKey( dataType ) )
                {
                    optionsResult |= optionsIter;
                }
            }
            return optionsResult;
        }

        //--------------------------------------------------
        public bool HasOptions( Options options )
        {
            Options definedOptions = GetOptions( );
            // True only when every requested flag is defined. With only Turning defined, a query
            // for Turning | Timed gives false, and a query for None always gives true.
            return ( definedOptions & options ) == options;
        }

        //--------------------------------------------------
        public t_Data GetData<t_Data>() where t_Data: OptionData
        {
            OptionData baseResultData;
            // The lookup uses the exact runtime class, so asking for the base OptionData type
            // finds nothing and returns null.
            if( m_templateDataDictionary.TryGetValue( typeof(t_Data), out baseResultData ) )
            {
                return ( baseResultData ) as t_Data;
            }
            return null;
        }
        
        //--------------------------------------------------
        public OptionData GetData( Options eOption )
        {
            OptionData resultData;
            if( m_dataDictionary.TryGetValue( eOption, out resultData ) )
            {
                return resultData;
            }
            return null;
        }

        //--------------------------------------------------
        public OptionData[] GetDataArray( Options xOptions )
        {
            List<OptionData> dataArray = new List<OptionData>();

            foreach( Options optionIter in Enum.GetValues(typeof(Options)) )
            {
                OptionData data;
                // Enum values are walked in declaration order, so results come out Turning then
                // Timed. None never matches because its AND with anything is 0.
                if( ( xOptions & optionIter ) != 0 && m_dataDictionary.TryGetValue( optionIter, out data ) )
                {
                    dataArray.Add( data );
                }
            }

            return dataArray.ToArray();
        }
        
        //--------------------------------------------------
        public void AddData( Options eOption, OptionData data )
        {
            // Dictionary.Add throws on a duplicate key, so adding an option that is already
            // present throws ArgumentException.
            m_dataDictionary.Add( eOption, data );
            m_templateDataDictionary.Add( data.GetType(), data ); 
        }

        //--------------------------------------------------
        internal void Clear( )
        {
            m_dataDictionary.Clear( );
            m_templateDataDictionary.Clear( );
        }
        
        //--------------------------------------------------
        public string Serialize( )
        {
            StringBuilder sbResult = new StringBuilder();

            // Entries follow enum order. Turning with 3 moves and Timed with 120 s serialize as
            // "1:3#2:120", and a dictionary with no data gives an empty string.
            foreach( Options eOptionIter in Enum.GetValues( typeof(Options) ) )
            {
                if( eOptionIter == Options.None ) { continue; }

                OptionData dataOption = GetData( eOptionIter );
                if( dataOption != null )
                {
                    if( sbResult.Length > 0 ) { sbResult.Append( SERIALIZATIONOPTIONSEPARATOR ); }

                    sbResult.Append( (int)eOptionIter );
                    sbResult.Append( ':' );
                    dataOption.Serialize( ref sbResult );
                }
            }

            return sbResult.ToString();
        }
        
        //--------------------------------------------------
        public void Deserialize( string sData )
        {
            // Existing data is dropped first, so afterwards the dictionary holds only what the
            // string describes.
            Clear( );

            // Empty entries are skipped, so an empty string or doubled separators add no data.
            string[] sOptionDatas = sData.Split( new char[]{ SERIALIZATIONOPTIONSEPARATOR }, StringSplitOptions.RemoveEmptyEntries );
            for( int i = 0; i < sOptionDatas.Length; i++ )
            {
                // Each entry must hold a ':' followed by its data, and its number must name a
                // single option in the creation table; otherwise the index or the table lookup
                // below throws.
                string[] sOptionParams = sOptionDatas[i].Split( new char[]{ ':' } );

                int nOption = lwParseTools.ParseIntSafe( sOptionParams[0], 0 );

                Options eOption = (Options)nOption;
                // A fresh instance is built with the table's default arguments, and Deserialize
                // then overwrites its value from the text.
                OptionData optionData = Activator.CreateInstance( m_optionDataCreationDictionary[eOption].Key, m_optionDataCreationDictionary[eOption].Value ) as OptionData;
                optionData.Deserialize( sOptionParams[1] );

                AddData( eOption, optionData );
            }
        }
        
        //--------------------------------------------------
        public void AddData( Options eOption )
        {
            // Adds the option with its default data: 3 moves for Turning or 120 seconds for Timed.
            OptionData optionData = Activator.CreateInstance( m_optionDataCreationDictionary[eOption].Key, m_optionDataCreationDictionary[eOption].Value ) as OptionData;
            AddData( eOption, optionData );
        }

        //--------------------------------------------------
        public void RemoveData( Options eOption )
        {
            OptionData oldData = GetData( eOption );

            // Both indexes are removed together to keep them in step. The option must be present,
            // since GetData returns null for a missing one.
            m_templateDataDictionary.Remove( oldData.GetType( ) );
            m_dataDictionary.Remove( eOption );
        }
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

//----------------------------------------------------------------------------
// lwXmlReader
// Forward-only reader over an XML string. Init parses the whole text; Read
// then walks its elements in document order: an element with content gives an
// Element node and, after its content, an EndElement node; an empty element
// (<X/>) gives only its Element node (HasEndElement is true: the element
// holds its own end). Text, comments
// and declarations are skipped. Attribute getters read the current element
// and give the default for a missing or malformed value.
//----------------------------------------------------------------------------
public class lwXmlReader
{
	public enum lwXmlNodeType
	{
		None,
		Element,
		EndElement,
	}

	public delegate void ItemParseDelegate( lwXmlReader reader );

	private class Node
	{
		public lwXmlNodeType m_eType;
		public string m_sName;
		public int m_nDepth;
		public bool m_bEmpty;
		public int m_nEndIndex;			// Element: index of its EndElement (itself when empty)
		public Dictionary<string, string> m_attributes;
	}

	private static readonly Dictionary<string, string> s_noAttributes = new Dictionary<string, string>();

	private List<Node> m_nodes = null;
	private int m_nStart;			// first node of this reader
	private int m_nEnd;				// one past the last node of this reader
	private int m_nCurrent;			// current node, m_nStart - 1 before the first Read
	private int m_nSkipTo = -1;		// end of a subtree handed out by ReadSubtree

	//------------------------------------------------
	// Init / Close
	//------------------------------------------------
	public bool Init( string sXml )
	{
		m_nodes = null;
		m_nSkipTo = -1;
		if( string.IsNullOrEmpty( sXml ) )
			return false;

		List<Node> nodes = new List<Node>();
		List<int> openElements = new List<int>();
		try
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.ConformanceLevel = ConformanceLevel.Fragment;

			using( XmlReader xr = XmlReader.Create( new StringReader( sXml.TrimStart( '\uFEFF' ) ), settings ) )
			{
				while( xr.Read() )
				{
					if( xr.NodeType == XmlNodeType.Element )
					{
						Node node = new Node();
						node.m_eType = lwXmlNodeType.Element;
						node.m_sName = xr.Name;
						node.m_nDepth = xr.Depth;
						node.m_bEmpty = xr.IsEmptyElement;
						node.m_nEndIndex = nodes.Count;
						node.m_attributes = s_noAttributes;
						if( xr.HasAttributes )
						{
							node.m_attributes = new Dictionary<string, string>();
							while( xr.MoveToNextAttribute() )
								node.m_attributes[xr.Name] = xr.Value;
							xr.MoveToElement();
						}
						if( !node.m_bEmpty )
							openElements.Add( nodes.Count );
						nodes.Add( node );
					}
					else if( xr.NodeType == XmlNodeType.EndElement )
					{
						Node node = new Node();
						node.m_eType = lwXmlNodeType.EndElement;
						node.m_sName = xr.Name;
						node.m_nDepth = xr.Depth;
						node.m_attributes = s_noAttributes;
						node.m_nEndIndex = nodes.Count;
						if( openElements.Count > 0 )
						{
							nodes[openElements[openElements.Count - 1]].m_nEndIndex = nodes.Count;
							openElements.RemoveAt( openElements.Count - 1 );
						}
						nodes.Add( node );
					}
				}
			}
		}
		catch( XmlException e )
		{
			Debug.LogError( "lwXmlReader: " + e.Message );
			return false;
		}

		m_nodes = nodes;
		m_nStart = 0;
		m_nEnd = nodes.Count;
		m_nCurrent = -1;
		return true;
	}

	public void Close()
	{
		m_nodes = null;
		m_nSkipTo = -1;
	}

	//------------------------------------------------
	// Moving
	//------------------------------------------------
	/// <summary>
	/// Moves to the next node; false at the end (of the document, or of the subtree).
	/// </summary>
	public bool Read()
	{
		if( m_nodes == null )
			return false;

		if( m_nSkipTo >= 0 )
		{
			m_nCurrent = m_nSkipTo;
			m_nSkipTo = -1;
		}

		if( m_nCurrent + 1 >= m_nEnd )
		{
			m_nCurrent = m_nEnd;
			return false;
		}
		++m_nCurrent;
		return true;
	}

	/// <summary>
	/// A reader over the content of the current element (the element itself and its end are not
	/// part of it). This reader then goes on after the element's end.
	/// </summary>
	public lwXmlReader ReadSubtree()
	{
		lwXmlReader subtree = new lwXmlReader();
		Node node = GetCurrentNode();
		if( node == null || node.m_eType != lwXmlNodeType.Element )
			return subtree;

		subtree.m_nodes = m_nodes;
		subtree.m_nStart = m_nCurrent + 1;
		subtree.m_nEnd = node.m_bEmpty ? m_nCurrent + 1 : node.m_nEndIndex;
		subtree.m_nCurrent = subtree.m_nStart - 1;

		if( !node.m_bEmpty )
			m_nSkipTo = node.m_nEndIndex;
		return subtree;
	}

	/// <summary>
	/// Calls parseItem for each child element of the current element (named sElementName), in
	/// document order, and stops on the element's end. parseItem may read further (e.g. a child's
	/// own children).
	/// </summary>
	public void ParseElement( string sElementName, ItemParseDelegate parseItem )
	{
		Node node = GetCurrentNode();
		if( node == null || node.m_eType != lwXmlNodeType.Element || node.m_bEmpty )
			return;

		int nDepth = node.m_nDepth;
		while( Read() )
		{
			Node current = GetCurrentNode();
			if( current.m_eType == lwXmlNodeType.EndElement && current.m_nDepth <= nDepth )
				return;
			if( current.m_eType == lwXmlNodeType.Element && current.m_nDepth == nDepth + 1 && parseItem != null )
				parseItem( this );
		}
	}

	//------------------------------------------------
	// Current node
	//------------------------------------------------
	private Node GetCurrentNode()
	{
		if( m_nodes == null || m_nCurrent < m_nStart || m_nCurrent >= m_nEnd )
			return null;
		return m_nodes[m_nCurrent];
	}

	public lwXmlNodeType NodeType
	{
		get
		{
			Node node = GetCurrentNode();
			return ( node != null ) ? node.m_eType : lwXmlNodeType.None;
		}
	}

	public lwXmlNodeType GetNodeType()
	{
		return NodeType;
	}

	public string Name
	{
		get
		{
			Node node = GetCurrentNode();
			return ( node != null ) ? node.m_sName : string.Empty;
		}
	}

	public bool IsNodeElement()
	{
		return NodeType == lwXmlNodeType.Element;
	}

	/// <summary>
	/// True for <X/>, which holds its own end; false for an element with content (callers
	/// read its children only then: XpManager LEVELDEF, UnlockData UNLOCK).
	/// </summary>
	public bool HasEndElement()
	{
		Node node = GetCurrentNode();
		return node != null && node.m_eType == lwXmlNodeType.Element && node.m_bEmpty;
	}

	//------------------------------------------------
	// Attributes
	//------------------------------------------------
	public string GetAttribute( string sName, string sDefault = null )
	{
		Node node = GetCurrentNode();
		string sValue;
		if( node != null && sName != null && node.m_attributes.TryGetValue( sName, out sValue ) )
			return sValue;
		return sDefault;
	}

	public int GetAttributeInt( string sName, int nDefault )
	{
		int nValue;
		string sValue = GetAttribute( sName );
		if( sValue != null && int.TryParse( sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue ) )
			return nValue;
		return nDefault;
	}

	public uint GetAttributeUint( string sName, uint nDefault )
	{
		uint nValue;
		string sValue = GetAttribute( sName );
		if( sValue != null && uint.TryParse( sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue ) )
			return nValue;
		return nDefault;
	}

	public float GetAttributeFloat( string sName, float fDefault )
	{
		float fValue;
		string sValue = GetAttribute( sName );
		if( sValue != null && float.TryParse( sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue ) )
			return fValue;
		return fDefault;
	}

	/// <summary>
	/// "true"/"false" in any case, or an integer (non zero is true).
	/// </summary>
	public bool GetAttributeBool( string sName, bool bDefault )
	{
		return lwParseTools.ParseBoolSafe( GetAttribute( sName ), bDefault );
	}

	/// <summary>
	/// Enum member by name (any case) or by number.
	/// </summary>
	public T GetAttributeEnum<T>( string sName, T eDefault ) where T : struct
	{
		return lwParseTools.ParseEnumSafe<T>( GetAttribute( sName ), eDefault );
	}

	/// <summary>
	/// The attributes "x" and "y" of the current element.
	/// </summary>
	public Vector2 GetAttributeVector2( Vector2 vDefault )
	{
		return new Vector2( GetAttributeFloat( "x", vDefault.x ), GetAttributeFloat( "y", vDefault.y ) );
	}
}

/*
 * Maps a normalized time to a 2D position, sampled either from a Playground spline or from a
 * looping spline built on the local positions of control objects. Init builds that spline, IsInit
 * checks the selected source, and GetPosAtTime remaps time through m_curve before sampling; the
 * gizmo calls Init on each draw.
 */
using UnityEngine;
using System.Collections.Generic;
using PlaygroundSplines;

[ExecuteInEditMode]
public class SplineComponent : MonoBehaviour
{
  public PlaygroundSpline m_pgSpline;
  public GameObject[]     m_goControlPointArray;
  /// <summary>
  /// Remaps input time before sampling; the default linear curve leaves time unchanged, so 0.5
  /// stays 0.5.
  /// </summary>
  public AnimationCurve   m_curve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );
  public bool             m_bUsePlayground;
  public bool             m_bUseLocalScale = true;

  //Debug being public is fine
  public int m_nDebugPointCount = 50;
  public bool m_bDebugShowGizmos = true;
 
  private SplineController m_spline;
  public SplineController spline { get { return m_spline; } }

  public void Init()
  {
    //Backward compatibility
    if (m_curve == null)
    {
      m_curve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );
    }
    // If Playground is selected but unset, the control point branch runs instead, yet IsInit still
    // reports false.
    if ( m_bUsePlayground && m_pgSpline != null)
    {
      //Nothing to do
    }
    else if ( m_goControlPointArray != null && m_goControlPointArray.Length > 2 )
    {
      //Local scale to apply to control points
      Vector3 vScaleToApply = m_bUseLocalScale ? transform.localScale : Vector3.one;
      List<Vector2> listControlPoints = new List<Vector2>();
      int nPointCount = m_goControlPointArray.Length;
      for (int i = 0; i < nPointCount; i++)
      {
        // Only x and y are kept; local scale is baked in here rather than at sampling time.
        Vector2 vPos = m_goControlPointArray[i].transform.localPosition;
        if ( m_bUseLocalScale )
        {
          //apply local scale
          vPos.x *= vScaleToApply.x;
          vPos.y *= vScaleToApply.y;
        }
        listControlPoints.Add( vPos );
      }
      m_spline = new SplineController();
      m_spline.Init( listControlPoints, WrapMode.LOOP, 1, true, true );
    }
  }

  public bool IsInit()
  {
    if (m_bUsePlayground)
    {
      return m_pgSpline != null;
    }
    else
    {
      return m_spline != null;
    }
  }

  public Vector2 GetPosAtTime(float fTime)
  {
    float fSplineTime = ( m_curve != null )
      ? m_curve.Evaluate( fTime )
      : fTime;
    if (m_bUsePlayground)
    {
      Vector2 vScaleToApply = Vector2.one;
      if ( m_bUseLocalScale )
      {
        vScaleToApply = transform.localScale;
      }
      return Vector2.Scale( m_pgSpline.GetPoint( fSplineTime ), vScaleToApply );
    }
    else
    {
      return m_spline.GetPositionAtTime( fSplineTime );
    }
  }

  void OnDestroy()
  {
    m_pgSpline = null;
    m_goControlPointArray = null;
    m_curve = null;
  }

  void OnDrawGizmos()
  {
    if ( m_bDebugShowGizmos )
    {
      Init();

      if ( IsInit() )
      {
        Gizmos.color = Color.red;
        
        Vector3 vPos = transform.position;
        
        // Sampled points already carry local scale, so dividing it out of lossyScale avoids
        // applying it twice; with local scale (2,2) under an unscaled parent the ratio is (1,1).
        Vector3 vSizeRatio = transform.lossyScale;
        if (m_bUseLocalScale)
        {
          vSizeRatio.x /= transform.localScale.x;
          vSizeRatio.y /= transform.localScale.y;
          vSizeRatio.z = 1.0f;
        }
        
        // Draws m_nDebugPointCount segments between times i/N and (i+1)/N, so with 50 the path is
        // covered in steps of 0.02 ending at time 1.
        for (int i = 0; i < m_nDebugPointCount; i++)
        {
          Vector2 vTestedPosA = GetPosAtTime( (i + 0) / (float)m_nDebugPointCount );
          Vector2 vTestedPosB = GetPosAtTime( (i + 1) / (float)m_nDebugPointCount );

          Vector3 pointA = Vector3.Scale( vTestedPosA, vSizeRatio ) + vPos;
          Vector3 pointB = Vector3.Scale( vTestedPosB, vSizeRatio ) + vPos;

          Gizmos.DrawLine(pointA, pointB);
        }
      }
    }
  }
}

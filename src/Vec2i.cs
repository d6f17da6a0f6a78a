/*
 * Integer 2D vector with value equality, addition and negation, built from ints or by truncating a
 * Vector2.
 */
using UnityEngine;


public struct Vec2i
{
  public int x, y;

  public Vec2i(Vector2 vPos)
  {
    // The cast truncates toward zero, so (1.7, -1.7) becomes (1, -1).
    x = (int)vPos.x;
    y = (int)vPos.y;
  }

  public Vec2i(int nX, int nY)
  {
    x = nX;
    y = nY;
  }

  // zero Property
  public static Vec2i zero
  {
    get { return new Vec2i(0, 0); }
  }

  // one Property
  public static Vec2i one
  {
    get { return new Vec2i(1, 1); }
  }

  public override bool Equals(object obj)
  {
    // Boxed values of other types, including Vector2, never compare equal.
    return obj is Vec2i && this == (Vec2i)obj;
  }

  public override int GetHashCode()
  {
    // Equal vectors hash the same, since the hash uses only x and y.
    return x.GetHashCode() ^ y.GetHashCode();
  }

  public override string ToString()
  {
    return "(" + x + ", " + y + ")";
  }
  public int[] ToArray()
  {
    return new int[] { x, y };
  }

  public static bool operator ==(Vec2i lhs, Vec2i rhs)
  {
    return lhs.x == rhs.x && lhs.y == rhs.y;
  }

  public static bool operator !=(Vec2i lhs, Vec2i rhs)
  {
    return lhs.x != rhs.x || lhs.y != rhs.y;
  }

  public static Vec2i operator +(Vec2i lhs, Vec2i rhs)
  {
    return new Vec2i(lhs.x + rhs.x, lhs.y + rhs.y);
  }

  public static Vec2i operator -(Vec2i source)
  {
    return new Vec2i(-source.x, -source.y);
  }
}

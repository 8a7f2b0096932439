using UnityEngine;

namespace MiteVik
{
  /// Extensions on [Unity's](http://docs.unity3d.com/ScriptReference/Bounds.html) bounds class to make it easier to work with bounds objects.
  public static class BoundsExtensions
  {
      /// Convert world space bounds to screen space.
      /// /param name="bounds">Bounds.
      /// /param name="camera">Camera.
      public static Rect ToScreenSpace (this Bounds bounds, Camera camera)
      {
          // After projection, min and max can swap on either axis, for example under a rotated or
          // mirrored camera, so each axis is reordered below to keep the width and height
          // non-negative.
          Vector3 screenBoundsMin = camera.WorldToScreenPoint (bounds.min);
          Vector3 screenBoundsMax = camera.WorldToScreenPoint (bounds.max);

          if (screenBoundsMin.x > screenBoundsMax.x)
          {
              var temp = screenBoundsMin.x;
              screenBoundsMin.x = screenBoundsMax.x;
              screenBoundsMax.x = temp;
          }

          if (screenBoundsMin.y > screenBoundsMax.y)
          {
              var temp = screenBoundsMin.y;
              screenBoundsMin.y = screenBoundsMax.y;
              screenBoundsMax.y = temp;
          }

          // Only the two corners min and max are projected. Under perspective, other corners may
          // fall outside this rect.
          return new Rect (screenBoundsMin.x, screenBoundsMin.y, screenBoundsMax.x - screenBoundsMin.x, screenBoundsMax.y - screenBoundsMin.y);
      }

     /// Offset the bounds so they are relative to the given point.
     /// /param name="bounds">Bounds.
     /// /param name="point">Point.      
      public static Bounds RelativeTo (this Bounds bounds, Vector3 point)
      {
          // Bounds is a struct, so this shifts a copy and the caller's value is unchanged.
          bounds.center -= point;
          return bounds;
      }
  }
}

/*
 * Wraps an entire texture in a sprite with a centred pivot at 100 pixels per unit.
 */
using UnityEngine;

namespace BradeVik.KillerQueenX.Extensions
{
    public static class Texture2DExtensions
    {
        public static Sprite ToSprite(this Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
        }
    }
}

using System;
using System.Collections.Generic;
using GameLogic;
using UnityEngine;

namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// The small league icons, loaded once from the asset system and kept by league.
    /// </summary>
    public static class LeagueSpriteUtility
    {
        private static readonly Dictionary<League.Type, Sprite> smallSprites = new Dictionary<League.Type, Sprite>();

        /// <summary>
        /// Loads only the icons not yet held, so calling it again after more assets have loaded
        /// fills the gaps and costs nothing otherwise.
        /// </summary>
        public static void LoadSprites()
        {
            foreach (League.Type type in Enum.GetValues(typeof(League.Type)))
            {
                if (GetSmallSpriteForLeague(type) == null)
                {
                    smallSprites[type] = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("League" + type + "Small");
                }
            }
        }

        public static Sprite GetSmallSpriteForLeague(League.Type type)
        {
            Sprite sprite;
            smallSprites.TryGetValue(type, out sprite);
            return sprite;
        }
    }
}

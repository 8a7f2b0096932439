using UnityEngine;

namespace BradeVik.KillerQueenX.Utility
{
    public static class GameObjectUtil
    {
        public delegate void ChildHandler(GameObject child);

        /// <summary>
        /// Hands each child of the object, not the object itself, to the handler, parents before
        /// their children; with recursive false only the direct children.
        /// </summary>
        public static void IterateChildren(GameObject gameObject, ChildHandler childHandler, bool recursive)
        {
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                GameObject child = gameObject.transform.GetChild(i).gameObject;
                childHandler(child);
                if (recursive)
                {
                    IterateChildren(child, childHandler, true);
                }
            }
        }
    }
}

/*
 * Merges the bounds of all given renderers into one box, each first passed through RelativeTo with
 * the same position.
 */
using UnityEngine;

namespace MiteVik {
    public static class RendererExtensions {

        public static Bounds GetRelativeBounds(this Renderer[] renderers, Vector3 position) {
            Bounds? bounds = null;
            foreach (var renderer in renderers) {
                if (bounds == null) {
                    bounds = renderer.bounds.RelativeTo(position);
                } else {
                    // Bounds is a struct, so it is copied out of the nullable, grown and stored
                    // back; Encapsulate on bounds.Value would change only a temporary.
                    var b = bounds.Value;
                    b.Encapsulate(renderer.bounds.RelativeTo(position));
                    bounds = b;
                }
            }
            if(bounds != null) {
                return bounds.Value;
            } else {
                // Reached only for an empty array.
                return new Bounds(position, Vector3.zero);
            }
        }
    }
}

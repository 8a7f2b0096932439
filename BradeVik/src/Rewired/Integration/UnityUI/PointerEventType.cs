/*
 * Tells whether a pointer event in the Rewired Unity UI integration came from a mouse or from
 * touch.
 */
namespace Rewired.Integration.UnityUI
{
    public enum PointerEventType
    {
        Mouse,
        Touch
    }
}

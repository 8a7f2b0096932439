// Stand-in for the Unity engine: namespaces the client imports without using anything from them. Each
// holds only an internal marker, so that the imports resolve.
namespace UnityEngine.SocialPlatforms { internal static class NamespaceMarker { } }
namespace UnityEngine.U2D { internal static class NamespaceMarker { } }
namespace UnityEngine.Playables { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEditor { internal static class NamespaceMarker { } }

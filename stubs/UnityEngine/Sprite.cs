// Stand-in for UnityEngine.Sprite, Texture and Texture2D: art references held by components and assets (nothing draws).
namespace UnityEngine
{
    public sealed class Sprite : Object { }

    public class Texture : Object { }

    public class Texture2D : Texture { }
}

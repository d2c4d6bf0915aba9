// Plain stand-in for the game engine's assemblies, not the engine.
namespace TaleWorlds.DotNet
{
    /// <summary>
    /// Base of the engine objects.
    /// </summary>
    public abstract class NativeObject {
    }
}

namespace TaleWorlds.Library
{
    /// <summary>
    /// The game folder, ending in '/', set by the host.
    /// </summary>
    public static class BasePath {
        public static string Name { get; set; } = "";
    }

    public struct Vec3 {
        public float x, y, z, w;

        public Vec3(float x, float y, float z, float w = -1f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Mat3 {
        public Vec3 s, f, u;

        public static Mat3 Identity {
            get { return new Mat3 { s = new Vec3(1f, 0f, 0f), f = new Vec3(0f, 1f, 0f), u = new Vec3(0f, 0f, 1f) }; }
        }
    }

    public struct MatrixFrame {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }

        /// <summary>
        /// The frame raised by the given amount along its up axis.
        /// </summary>
        public MatrixFrame Elevate(float amount)
        {
            Vec3 u = rotation.u;
            return new MatrixFrame(rotation, new Vec3(origin.x + u.x * amount, origin.y + u.y * amount, origin.z + u.z * amount, origin.w));
        }
    }
}

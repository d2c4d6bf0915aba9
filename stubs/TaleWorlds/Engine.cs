// Plain stand-in for the game engine's assemblies, not the engine.
using System.Collections.Generic;
using TaleWorlds.DotNet;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    public abstract class GameEntityComponent : NativeObject {
    }

    public class Light : GameEntityComponent {
        public float Radius { get; set; }
        public float Intensity { get; set; }
        public Vec3 LightColor { get; set; }

        public static Light CreatePointLight(float radius)
        {
            return new Light { Radius = radius };
        }
    }

    public class ParticleSystem : GameEntityComponent {
        public string Name { get; private set; }

        /// <summary>
        /// Attaches a particle system of that name to the bone.
        /// </summary>
        public static ParticleSystem CreateParticleSystemAttachedToBone(string name, Skeleton skeleton, int boneIndex, ref MatrixFrame frame)
        {
            // The frame argument is ignored in this stub. The engine uses it to place the particle
            // system relative to the bone.
            ParticleSystem particleSystem = new ParticleSystem { Name = name };
            skeleton.AddComponentToBone(boneIndex, particleSystem);
            return particleSystem;
        }
    }

    public class Skeleton : NativeObject {
        private readonly Dictionary<int, List<GameEntityComponent>> _bones = new Dictionary<int, List<GameEntityComponent>>();

        public void AddComponentToBone(int boneIndex, GameEntityComponent component)
        {
            if (!_bones.ContainsKey(boneIndex)) {
                _bones[boneIndex] = new List<GameEntityComponent>();
            }
            _bones[boneIndex].Add(component);
        }

        public void RemoveComponent(GameEntityComponent component)
        {
            foreach (List<GameEntityComponent> components in _bones.Values) {
                components.Remove(component);
            }
        }

        /// <summary>
        /// What the bone holds.
        /// </summary>
        public IReadOnlyList<GameEntityComponent> GetBoneComponents(int boneIndex)
        {
            List<GameEntityComponent> components;
            return _bones.TryGetValue(boneIndex, out components) ? components : new List<GameEntityComponent>();
        }
    }

    public class Scene {
        public float TimeOfDay { get; set; }
    }

    public class MBAgentVisuals {
        private readonly Skeleton _skeleton;

        public MBAgentVisuals(Skeleton skeleton)
        {
            _skeleton = skeleton;
        }

        public Skeleton GetSkeleton()
        {
            return _skeleton;
        }
    }
}

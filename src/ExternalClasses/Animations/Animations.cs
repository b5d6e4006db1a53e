// The game's character animations: the skeleton comes from the character model's bones, the takes from
// characters/default/character.takes.xml, and the player mixes several takes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ExternalClasses.Animations
{
    /// <summary>
    /// The character's skeleton (as in the XNA SkinnedModel sample): bone indices by name, local bind pose,
    /// inverse absolute bind pose and parent index of every bone.
    /// </summary>
    public class SkinningData
    {
        public Dictionary<string, int> BoneIndices;
        public Matrix[] BindPose;
        public Matrix[] InverseBindPose;
        public int[] SkeletonHierarchy;
    }

    /// <summary>
    /// A key of one bone: rotation in degrees about X, Y, Z and offset of the joint from its bind position.
    /// </summary>
    internal struct Keyframe
    {
        public float Time;
        public Vector3 Rotation;
        public Vector3 Offset;
    }

    /// <summary>
    /// A named animation: the keys, sorted by time, of every bone it moves.
    /// </summary>
    internal class Take
    {
        public string Name;
        public TimeSpan Duration;
        public Dictionary<int, Keyframe[]> Bones;

        /// <summary>
        /// Writes the local transforms of the bones this take moves at the given time (seconds).
        /// </summary>
        public void Pose(float time, Matrix[] bindPose, Matrix[] boneTransforms)
        {
            foreach (KeyValuePair<int, Keyframe[]> bone in Bones)
            {
                Keyframe[] keys = bone.Value;
                int next = 0;
                while (next < keys.Length && keys[next].Time <= time)
                {
                    next++;
                }
                Keyframe a = keys[Math.Max(next - 1, 0)];
                Keyframe b = keys[Math.Min(next, keys.Length - 1)];
                float amount = b.Time > a.Time ? (time - a.Time) / (b.Time - a.Time) : 0f;
                Vector3 rotation = Vector3.Lerp(a.Rotation, b.Rotation, amount);
                boneTransforms[bone.Key] = Matrix.CreateRotationX(MathHelper.ToRadians(rotation.X))
                    * Matrix.CreateRotationY(MathHelper.ToRadians(rotation.Y))
                    * Matrix.CreateRotationZ(MathHelper.ToRadians(rotation.Z))
                    * Matrix.CreateTranslation(Vector3.Lerp(a.Offset, b.Offset, amount))
                    * bindPose[bone.Key];
            }
        }
    }

    /// <summary>
    /// The skeleton of the character model (its bones) and the takes of the file next to it.
    /// </summary>
    public class Animations
    {
        private const string ModelAsset = "characters/default/character";

        public Animations(ContentManager content)
        {
            Model model = content.Load<Model>(ModelAsset);
            int count = model.Bones.Count;
            Matrix[] absolute = new Matrix[count];
            model.CopyAbsoluteBoneTransformsTo(absolute);
            skinningData = new SkinningData
            {
                BoneIndices = new Dictionary<string, int>(),
                BindPose = new Matrix[count],
                InverseBindPose = new Matrix[count],
                SkeletonHierarchy = new int[count]
            };
            foreach (ModelBone bone in model.Bones)
            {
                skinningData.BoneIndices[bone.Name] = bone.Index;
                skinningData.BindPose[bone.Index] = bone.Transform;
                skinningData.InverseBindPose[bone.Index] = Matrix.Invert(absolute[bone.Index]);
                skinningData.SkeletonHierarchy[bone.Index] = bone.Parent == null ? -1 : bone.Parent.Index;
            }

            Takes = new Dictionary<string, Take>();
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(content.RootDirectory, ModelAsset + ".takes.xml")))
            {
                foreach (XElement take in XDocument.Load(stream).Root.Elements("Take"))
                {
                    Takes[(string)take.Attribute("Name")] = new Take
                    {
                        Name = (string)take.Attribute("Name"),
                        Duration = TimeSpan.FromSeconds((double)take.Attribute("Duration")),
                        Bones = take.Elements("Bone").ToDictionary(
                            bone => skinningData.BoneIndices[(string)bone.Attribute("Name")],
                            bone => bone.Elements("Key").Select(key => new Keyframe
                            {
                                Time = (float)key.Attribute("Time"),
                                Rotation = ParseVector(key.Attribute("Rotation")),
                                Offset = ParseVector(key.Attribute("Offset"))
                            }).OrderBy(key => key.Time).ToArray())
                    };
                }
            }
        }

        public SkinningData skinningData;

        internal Dictionary<string, Take> Takes { get; private set; }

        private static Vector3 ParseVector(XAttribute attribute)
        {
            if (attribute == null)
            {
                return Vector3.Zero;
            }
            float[] v = attribute.Value.Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
    }

    /// <summary>
    /// Plays several takes at once: every running take, in start order (later ones win), sets the bones it moves;
    /// the other bones keep the bind pose.
    /// </summary>
    public class MultiAnimationPlayer
    {
        private class RunningTake
        {
            public Take Take;
            public TimeSpan Time;
            public bool Once;
        }

        private readonly List<RunningTake> running = new List<RunningTake>();
        private readonly Matrix[] boneTransforms;
        private readonly Matrix[] worldTransforms;
        private readonly Matrix[] skinTransforms;

        public MultiAnimationPlayer(Animations data)
        {
            AnimData = data;
            int count = data.skinningData.BindPose.Length;
            boneTransforms = new Matrix[count];
            worldTransforms = new Matrix[count];
            skinTransforms = new Matrix[count];
            Update(TimeSpan.Zero, true, Matrix.Identity);
        }

        public Animations AnimData { get; private set; }

        /// <summary>
        /// Starts (or restarts) a looping take.
        /// </summary>
        public void StartTake(string take)
        {
            StartTake(take, false);
        }

        /// <summary>
        /// Starts (or restarts) a take; once: it stops at its end, otherwise it loops. Unknown names are ignored.
        /// </summary>
        public void StartTake(string take, bool once)
        {
            Take data;
            if (!AnimData.Takes.TryGetValue(take, out data))
            {
                return;
            }
            StopTake(take);
            running.Add(new RunningTake { Take = data, Once = once });
        }

        public void StopTake(string take)
        {
            running.RemoveAll(r => r.Take.Name == take);
        }

        public void StopAllTakes()
        {
            running.Clear();
        }

        public bool IsTakeRunning(string take)
        {
            return running.Exists(r => r.Take.Name == take);
        }

        /// <summary>
        /// The played part (0..1) of the take's duration; 0 when it is not running.
        /// </summary>
        public float GetTakeProgress(string take)
        {
            RunningTake r = running.Find(t => t.Take.Name == take);
            return r == null ? 0f : (float)(r.Time.TotalSeconds / r.Take.Duration.TotalSeconds);
        }

        /// <summary>
        /// Advances (or sets) the time of every running take and recomputes the bone transforms.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            foreach (RunningTake r in running)
            {
                r.Time = relativeToCurrentTime ? r.Time + time : time;
                if (!r.Once && r.Time >= r.Take.Duration)
                {
                    r.Time = TimeSpan.FromTicks(r.Time.Ticks % r.Take.Duration.Ticks);
                }
            }
            running.RemoveAll(r => r.Time >= r.Take.Duration);

            SkinningData skeleton = AnimData.skinningData;
            skeleton.BindPose.CopyTo(boneTransforms, 0);
            foreach (RunningTake r in running)
            {
                r.Take.Pose((float)r.Time.TotalSeconds, skeleton.BindPose, boneTransforms);
            }

            worldTransforms[0] = boneTransforms[0] * rootTransform;
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                worldTransforms[bone] = boneTransforms[bone] * worldTransforms[skeleton.SkeletonHierarchy[bone]];
            }
            for (int bone = 0; bone < skinTransforms.Length; bone++)
            {
                skinTransforms[bone] = skeleton.InverseBindPose[bone] * worldTransforms[bone];
            }
        }

        /// <summary>
        /// Model-space transform of every bone.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }

        /// <summary>
        /// Bone transforms for SkinnedEffect.SetBoneTransforms.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}

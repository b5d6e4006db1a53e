using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ExternalClasses.Animations
{
    public class SkinningData
    {
        public Dictionary<string, int> BoneIndices;
    }

    public class Animations
    {
        public Animations(ContentManager content)
        {
            throw new NotImplementedException();
        }

        public SkinningData skinningData;
    }

    public class MultiAnimationPlayer
    {
        public MultiAnimationPlayer(Animations data)
        {
            AnimData = data;
        }

        public Animations AnimData { get; private set; }

        public void StartTake(string take) { throw new NotImplementedException(); }
        public void StartTake(string take, bool once) { throw new NotImplementedException(); }
        public void StopTake(string take) { throw new NotImplementedException(); }
        public void StopAllTakes() { throw new NotImplementedException(); }
        public bool IsTakeRunning(string take) { throw new NotImplementedException(); }
        public float GetTakeProgress(string take) { throw new NotImplementedException(); }
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform) { throw new NotImplementedException(); }
        public Matrix[] GetWorldTransforms() { throw new NotImplementedException(); }
        public Matrix[] GetSkinTransforms() { throw new NotImplementedException(); }
    }
}

using Microsoft.Xna.Framework.Graphics;

namespace ExternalClasses.Animations
{
    public static class ChangeEffect
    {
        /// <summary>
        /// Puts the effect on every mesh part of the model.
        /// </summary>
        public static void ReplaceEffectsUsedByModel(Model model, Effect effect)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
            }
        }
    }
}

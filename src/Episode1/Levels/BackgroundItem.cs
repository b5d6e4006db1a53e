/*
 * Draws one decorative 3D model of a level from a BackgroundItemConfig. ReloadConfig rebuilds the
 * world matrix from the config transforms, loads the model and caches its absolute bone
 * transforms. Draw combines each mesh's bone transform with that world matrix and the game's view
 * and projection, choosing lighting by whether the item is textured. A failed model load is
 * written to the error stream; if no model has ever loaded, Draw skips the item.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using BrariTro.Episode1.Components;

namespace BrariTro.Episode1.Levels
{
    public class BackgroundItem : DrawableGameComponent, IConfigComponent
    {
        public BackgroundItemConfig Config { get; private set; }

        Matrix worldMatrix;
        GameBrariTro game;

        public Model ItemModel { get; private set; }

        Matrix[] transforms;

        public BackgroundItem(GameBrariTro game, BackgroundItemConfig config)
            : base(game)
        {
            Config = config;
            this.game = game;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            ReloadConfig(Game.Content);
        }

        public void ReloadConfig(ContentManager content)
        {
            UpdateWorld();

            // An alpha of 0 is read as unset and replaced by fully opaque, so an item cannot be
            // configured as fully transparent.
            if (Config.Alpha == 0)
            {
                Config.Alpha = 1.0f;
            }

            try
            {
                ItemModel = content.Load<Model>(Config.ModelPath);                
                // Bone transforms are cached once here because Draw indexes them by each mesh's
                // parent bone on every frame.
                transforms = new Matrix[ItemModel.Bones.Count];
                ItemModel.CopyAbsoluteBoneTransformsTo(transforms);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }


        public void UpdateWorld()
        {
            worldMatrix = Config.Transforms.CreateTransform();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            if (ItemModel != null)
            {
                foreach (ModelMesh mesh in ItemModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.Alpha = Config.Alpha;
                        effect.LightingEnabled = true;
                        // Untextured models use the default three-light rig with a bluish ambient
                        // tint and per-pixel lighting; textured ones use a single white
                        // directional light pointing down and toward negative Z, with a dim
                        // specular and a grey ambient.
                        if (Config.NotTextured)
                        {
                            effect.EnableDefaultLighting();
                            effect.AmbientLightColor = new Vector3(0.6f, 0.6f, 0.8f);
                            effect.PreferPerPixelLighting = true;
                            effect.TextureEnabled = false;
                        }
                        else
                        {
                            effect.TextureEnabled = true;
                            effect.DirectionalLight0.DiffuseColor = Vector3.One;
                            effect.DirectionalLight0.Direction = new Vector3(0, -3, -5);
                            effect.DiffuseColor = Vector3.One;
                            effect.SpecularColor = new Vector3(0.2f, 0.2f, 0.2f);
                            effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                        }
                        // Bone transform first, then the item's world matrix, so each mesh is
                        // placed within the model before the whole model is positioned in the
                        // level.
                        effect.World = transforms[mesh.ParentBone.Index] * worldMatrix;
                        effect.View = game.ViewMatrix;
                        effect.Projection = game.ProjectionMatrix;
                    }
                    mesh.Draw();
                }
            }
        }


        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }
    }
}

/*
 * Builds and owns every component of one level from a LevelConfig: background, fluid, background
 * items, platforms and, outside network games, power-ups. Initialize(components) adds each of
 * these to the game's component collection, then initializes every member of that collection
 * except this level. The Reload methods remove and dispose the old platforms or power-ups before
 * recreating them from config. ReloadConfig and UpdateWorld forward to each child so edited
 * settings or transforms take effect, and Dispose removes and disposes the children it added.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BrariTro.Components;
using BrariTro.Episode1.Components;
using FarseerPhysics.Dynamics;

namespace BrariTro.Episode1.Levels
{
    public class Level : DrawableGameComponent,IExternalInitilizer
    {
        /// <summary>
        /// Forwarded unchanged to each PlatformTile and PowerUp constructor.
        /// </summary>
        private bool loadPhysics;

        Texture2D tmptexture;
        
        public LevelConfig Config { get; set; }

        public Background BackgroundModel { get; private set; }

        public List<BackgroundItem> BackgroundItems { get; set; }
        /// <summary>
        /// Lista de los Powerups a dibujar
        /// </summary>
        public List<PowerUp> PowerupItems { get; set; }
        /// <summary>
        /// Todos los platformas del juego actual
        /// </summary>
        public List<PlatformTile> PlatformModels { get; set; }
        /// <summary>
        /// Fluido del modelo
        /// </summary>
        public FluidDeath Fluid { get; set; }

        public PlatformEdges Edges { get; private set; }
        
        public Level(GameBrariTro game, LevelConfig levelConfig, bool loadPhysics)
            : base(game)
        {
            Config = levelConfig;
            // Capacity 32 only presizes the list; ReloadPlatforms clears and refills it.
            PlatformModels = new List<PlatformTile>(32);
            BackgroundItems = new List<BackgroundItem>();
            this.loadPhysics = loadPhysics;
        }

        public override void Initialize()
        {
            base.Initialize();
            Initialize(Game.Components);            
        }

        public void Initialize(GameComponentCollection components)
        {
            // The collection is kept so Dispose can later remove the children from it.
            this.components = components;
            BackgroundModel = new Background(Game as GameBrariTro, this);
            components.Add(BackgroundModel);

            Fluid = new FluidDeath(Game as GameBrariTro, Config.Fluid);
            components.Add(Fluid);

            // One BackgroundItem per config entry, in config order, each added both to the level's
            // list and to the game components.
            Config.BackgroundItems.ForEach(bic => {
                BackgroundItem backItem = new BackgroundItem(Game as GameBrariTro, bic);
                BackgroundItems.Add(backItem);
                components.Add(backItem);
            });

            ReloadPlatforms(components);

            // If Game is not a GameBrariTro, the null access throws and is swallowed, so the level
            // counts as a local game and gets power-ups.
            bool networkGame = false;
            try
            {
                networkGame = (Game as GameBrariTro).NewtworkGame;
            }
            catch { }
            if (!networkGame)
            {
                ReloadPowerups(components);
            }

            // The children added above are initialized here explicitly; this level is skipped
            // because calling its Initialize again would re-enter this method and recurse.
            foreach (IGameComponent item in components)
            {
                if (item != this)
                    item.Initialize();
            }
        }

        public void ReloadPowerups(GameComponentCollection components)
        {
            if (PowerupItems != null)
            {
                PowerupItems.ForEach(pu =>
                {
                    components.Remove(pu);
                    pu.Dispose();
                });
                PowerupItems.Clear();
            }
            else
            {
                PowerupItems = new List<PowerUp>(4);
            }

            // Each power-up receives its position in the config list as an index, starting at 0.
            int indexp = 0;
            foreach (var puconfig in Config.PowerUpConfigs)
            {                
                PowerUp pu = new PowerUp(Game as GameBrariTro, puconfig, loadPhysics,indexp++);
                PowerupItems.Add(pu);
                components.Add(pu);
            }
        }

        public void ReloadPlatforms(GameComponentCollection components)
        {
            if (PlatformModels != null)
            {
                PlatformModels.ForEach(pt =>
                {
                    components.Remove(pt);
                    pt.Dispose();
                });

                PlatformModels.Clear();
            }
            else
            {
                PlatformModels = new List<PlatformTile>(32);
            }

            foreach (var config in Config.Platforms)
            {
                PlatformTile pt = new PlatformTile(Game as GameBrariTro, config,loadPhysics);
                PlatformModels.Add(pt);
                components.Add(pt);
            }

            // Edges is rebuilt from the new platform list so it reflects the recreated tiles.
            Edges = new PlatformEdges(PlatformModels);
        }

        private void DebugDistance(string message, Func<PlatformEdge, PlatformEdge, float> distance)
        {
            for (int i = 0; i < PlatformModels.Count; i++)
            {
                PlatformEdge e0 = PlatformModels[i].edge;
                for (int j = 0; j < PlatformModels.Count; j++)
                {
                    if (i != j)
                    {
                        float d = distance(e0, PlatformModels[j].edge);
                    }
                }
            }
        }

        /// <summary>
        /// Assumes Initialize has run and created power-ups, since PowerupItems is only created in
        /// ReloadPowerups.
        /// </summary>
        public void ReloadConfig(ContentManager content)
        {            
            PlatformModels.ForEach(pt => pt.ReloadConfig(content)); 

            BackgroundItems.ForEach(bi => bi.ReloadConfig(content));

            PowerupItems.ForEach(pu => pu.ReloadConfig(content));

            Fluid.ReloadConfig(content);
            BackgroundModel.ReloadConfig(content);            
        }

        public void UpdateWorld()
        {
            PlatformModels.ForEach(pt => pt.UpdateWorld());

            BackgroundItems.ForEach(bi => bi.UpdateWorld());

            PowerupItems.ForEach(pu => pu.UpdateWorld());

            Fluid.UpdateWorld();
            BackgroundModel.UpdateWorld(); 
        }

        private Microsoft.Xna.Framework.GameComponentCollection components;

        /// <summary>
        /// Children are removed from the saved collection before disposal; power-ups are only
        /// touched outside network games, matching the condition in Initialize.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            components.Remove(BackgroundModel);
            BackgroundModel.Dispose();
            components.Remove(Fluid);
            Fluid.Dispose();
            PlatformModels.ForEach(pt =>
            {                
                components.Remove(pt);
                pt.Dispose();
            });
            BackgroundItems.ForEach(bi =>
            {
                components.Remove(bi);
                bi.Dispose();
            });
            bool networkGame = false;
            try
            {
                networkGame = (Game as GameBrariTro).NewtworkGame;
            }
            catch { }
            if (!networkGame)
            {
                PowerupItems.ForEach(pu =>
                {
                    components.Remove(pu);
                    pu.Dispose();
                });
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Fluid surface height, read straight from the Y of the configured fluid position.
        /// </summary>
        public float FluidTop { get { return Config.Fluid.Position.Y; } }
    }
}

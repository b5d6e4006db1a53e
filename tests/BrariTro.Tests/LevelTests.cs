/*
 * Loads levels through the menus or straight from their XML map files and checks what they build:
 * platform bodies, respawns, fluid and power-ups against the file, a saved and reloaded editor
 * configuration against the first, a drawn platform corner against its physics body, and the
 * dynamic camera against the local fighter. A cloned platform configuration is also checked to
 * share no transforms with its source.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Levels;
using BrariTro.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BrariTro.Tests
{
    public class LevelTests
    {
        [Fact]
        public void EachMapLoadsTheLevelOfItsFile()
        {
            using (GameHarness harness = new GameHarness())
            {
                foreach (string map in new[] { "Arena", "Towers" })
                {
                    harness.StartMatch(map, "Frag limit", false, false);
                    Level level = harness.Game.ActualLevel;
                    // The selected map option's parameter is the map file's path, so the XML is
                    // read from the same file the level was built from.
                    XElement file = XDocument.Load(harness.Game.ListMaps.SelectedValue.Param).Root;

                    var platforms = file.Element("Platforms").Elements("PlatformConfig").ToList();
                    Assert.Equal(platforms.Count, level.PlatformModels.Count);
                    // Platforms are matched in file order: the X and Y translation of the i-th
                    // PlatformConfig element must equal the i-th body's position.
                    for (int i = 0; i < platforms.Count; i++)
                    {
                        XElement translation = platforms[i].Element("Transforms").Element("Translation");
                        Vector2 expected = new Vector2((float)translation.Element("X"), (float)translation.Element("Y"));
                        Assert.Equal(expected, level.PlatformModels[i].body.Position);
                    }
                    Assert.Equal(file.Element("Respawns").Elements("Point").Count(), level.Config.Respawns.Count);
                    Assert.Equal((float)file.Element("Fluid").Element("Position").Element("Y"), level.FluidTop);
                    Assert.Equal(file.Element("PowerUpConfigs").Elements().Count(), level.PowerupItems.Count);
                    Assert.NotNull(level.BackgroundModel.Texture);
                    Assert.NotNull(level.Fluid.Water);
                    // the fluid is drawn in the level's view and switches its textures
                    BasicEffect water = (BasicEffect)level.Fluid.Water.Meshes[0].Effects[0];
                    HashSet<Texture> seen = new HashSet<Texture>();
                    // The condition holds only on the frame where Add succeeds and brings the set
                    // to two textures; a texture seen again makes Add return false and && skips
                    // the count, so frames run for up to 5 seconds until a second texture appears.
                    Assert.True(harness.RunUntil(() => seen.Add(water.Texture) && seen.Count == 2, 5));
                    Assert.Equal(harness.Game.ViewMatrix, water.View);

                    // The match is left before the next map is started from the menus.
                    harness.Game.LeaveGame();
                }
            }
        }

        [Fact]
        public void ALevelLoadedForTheEditorSavesAndLoadsTheSame()
        {
            using (GameHarness harness = new GameHarness())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LevelConfig));
                foreach (string path in new[] { "Maps/level1.xml", "Maps/level2.xml" })
                {
                    // The level is initialized into a separate component collection, reloads its
                    // config with the game's content and updates its world before the config is
                    // saved to a temporary file and loaded again.
                    Level level = LevelConfig.LoadLevel(path, harness.Game, false);
                    level.Initialize(new GameComponentCollection());
                    level.ReloadConfig(harness.Game.Content);
                    level.UpdateWorld();
                    string saved = Path.GetTempFileName();
                    level.Config.SaveLevel(saved);
                    Level again = LevelConfig.LoadLevel(saved, harness.Game, false);
                    again.Initialize(new GameComponentCollection());
                    File.Delete(saved);

                    // Comparing the serializer's output for both configurations checks every
                    // serialized field at once, so any field that saving or loading loses or
                    // alters makes the strings differ.
                    StringWriter first = new StringWriter(), second = new StringWriter();
                    serializer.Serialize(first, level.Config);
                    serializer.Serialize(second, again.Config);
                    Assert.Equal(first.ToString(), second.ToString());
                }
            }
        }

        [Fact]
        public void ARotatedPlatformIsDrawnWhereItsBodyAndEdgesAre()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Towers", "Frag limit", false, false);
                foreach (PlatformTile tile in harness.Game.ActualLevel.PlatformModels)
                {
                    PlatformConfig config = tile.Config;
                    // The model's corner is the point (0.5, 0.5, 0) put through the config's
                    // transform, and the body's corner is half the width and height rotated by the
                    // body angle about its position; for width 2, height 1 and 90 degrees the
                    // offset (1, 0.5) becomes (-0.5, 1).
                    Vector3 corner = Vector3.Transform(new Vector3(0.5f, 0.5f, 0), config.Transforms.CreateTransform());
                    Vector2 local = new Vector2(config.Width / 2, config.Height / 2);
                    float angle = tile.body.Rotation;
                    Vector2 bodyCorner = tile.body.Position + new Vector2(
                        local.X * (float)System.Math.Cos(angle) - local.Y * (float)System.Math.Sin(angle),
                        local.X * (float)System.Math.Sin(angle) + local.Y * (float)System.Math.Cos(angle));

                    // The Z rotation is held in degrees, since it must equal the body's radian
                    // angle after conversion.
                    Assert.Equal(MathHelper.ToRadians(config.Transforms.Rotation.Z), angle, 4);
                    Assert.Equal(bodyCorner.X, corner.X, 3);
                    Assert.Equal(bodyCorner.Y, corner.Y, 3);
                    // The right edge point is expected at that corner only for an unrotated
                    // platform.
                    if (config.Transforms.Rotation.Z == 0)
                    {
                        Assert.Equal(tile.edge.Right.X, corner.X, 3);
                        Assert.Equal(tile.edge.Right.Y, corner.Y, 3);
                    }
                }
            }
        }

        [Fact]
        public void ACopiedConfigurationIsIndependent()
        {
            PlatformConfig original = new PlatformConfig(new MatrixTransforms { Translation = new Vector3(1, 2, 0) }) { Width = 3, Name = "ledge" };

            // Changing the copy's translation must leave the original's unchanged, so Clone copies
            // the transforms instead of sharing them.
            PlatformConfig copy = (PlatformConfig)original.Clone();
            copy.Transforms.Translation = Vector3.Zero;

            Assert.Equal("ledge", copy.Name);
            Assert.Equal(3, copy.Width);
            Assert.Equal(new Vector3(1, 2, 0), original.Transforms.Translation);
        }

        [Fact]
        public void TheDynamicCameraFollowsTheLocalFighter()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameBrariTro game = harness.Game;
                // The dynamic camera option is switched on before the match starts.
                game.ChboxCamera.IsChecked = true;
                harness.StartMatch("Arena", "Frag limit", false, false);
                harness.Frames(30);
                PlayableCharacter fighter = game.characters["Player 1"];

                // Inverting the view matrix gives the camera's world matrix, whose translation is
                // the camera position; after 30 frames it matches the fighter's X to 3 decimals,
                // and five frames after the fighter moves to X 1.5 it matches to 1 decimal.
                Assert.Equal(fighter.Position.X, Matrix.Invert(game.ViewMatrix).Translation.X, 3);
                fighter.CharPhysx.SetPosition(new Vector2(1.5f, -0.5f), 0);
                harness.Frames(5);
                Assert.Equal(fighter.Position.X, Matrix.Invert(game.ViewMatrix).Translation.X, 1);
            }
        }
    }
}

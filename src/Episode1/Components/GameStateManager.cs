/*
 * Runs the rules of one match: it keeps the clock, respawns and kills players, counts kills,
 * deaths and lives, ranks players and ends the match. The constructor collects each character's
 * PlayerStats into Statistics, builds respawn points from the level config and sets up the clock
 * for the game type: time matches count down from the given time, others count up from zero. Each
 * Update advances the clock, counts down dead players' respawn delay, kills players who fall below
 * the level's fluid top, refreshes the HUD power-up images, re-ranks after a fall and calls
 * TestEnd. The end-game screen later reads Statistics, PositionFactor and the game type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Levels;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using BrariTro.Episode1.Configuration;

namespace BrariTro.Episode1.Components
{
    public class GameStateManager : GameComponent
    {
        /// <summary>
        /// One entry per character, in the order of game.characters.Values; Update indexes it by
        /// player number.
        /// </summary>
        public List<PlayerStats> Statistics;
        public PositionFactors PositionFactor;

        public bool GameOver { get; private set; }

        TimeSpan remainingTime;

        GameBrariTro game;
        GameType type;

        /// <summary>
        /// Kill target that ends a frags match; in frags matches it is at least 1.
        /// </summary>
        public int MaxKills;

        /// <summary>
        /// Next countdown number to announce, from 5 down to 0; each sound plays once because the
        /// counter moves past it.
        /// </summary>
        int nextCountdownSound;
        bool CountDown;
        Random rnd;

        ModelPreset powerUpTextures;


        /// <summary>
        /// Built once in the constructor from the level config; AvailableRespawn cycles through it
        /// in order.
        /// </summary>
        List<RespawnPoint> RespawnPoints;

    /// <summary>
    /// Gets or sets the remaining time of the game. Automatically updates the time + sets formatted string for HUD.
    /// </summary>
    public TimeSpan RemainingTime
    {
        get
        {
            return this.remainingTime;
        }
        set
        {
            this.remainingTime = value;
            if (this.CountDown)
            {
                if (this.remainingTime < TimeSpan.FromSeconds(30))
                {
                    // Under 30 seconds of a countdown the clock shows seconds and tenths, e.g.
                    // 12.345 s gives "12.3".
                    this.game.Hud.Time = string.Format("{0:00}.{1:0}", this.remainingTime.Seconds, this.remainingTime.Milliseconds / 100);
                }
                else
                {
                    // Otherwise minutes and seconds, with whole minutes taken from TotalMinutes,
                    // e.g. 95 s gives "01:35".
                    this.game.Hud.Time = string.Format("{0:00}:{1:00}", (int) this.remainingTime.TotalMinutes, this.remainingTime.Seconds);
                }
            }
            else
            {
                this.game.Hud.Time = string.Format("{0:00}:{1:00}", (int) this.remainingTime.TotalMinutes, this.remainingTime.Seconds);
            }
        }
    }

        /// <summary>
        /// Round-robin index into RespawnPoints; with three points respawns go to 0, 1, 2, 0 and so
        /// on.
        /// </summary>
        int nextRespawn = 0;
        Song cnk;
        public bool FirstBlood;
        public bool cntd = false;

        public GameStateManager(GameBrariTro game, GameType type, PositionFactors positionFactor, TimeSpan time, int maxKills, int InitLives)
            : base(game)
        {
            this.game = game;
            this.type = type;
            PositionFactor = positionFactor;

            RespawnPoints = new List<RespawnPoint>();
            for (int i = 0; i < game.ActualLevel.Config.Respawns.Count; i++)
            {
                RespawnPoints.Add(new RespawnPoint(game, game.ActualLevel.Config.Respawns[i]));
            }
            
            Statistics = new List<PlayerStats>();
            rnd = new Random();

            foreach (PlayableCharacter character in game.characters.Values)
            {
                Statistics.Add(character.Statistics);
                // Every character starts with InitLives lives whatever the game type; Kill lowers
                // it on each death.
                character.Statistics.Lives = InitLives;
            }

            if (this.type == GameType.Time)
            {
                CountDown = true;
                remainingTime = time;
            }
            else
            {
                // Non-time matches start the clock at zero and count it up in Update.
                remainingTime = new TimeSpan(0, 0, 0);
                if (this.type == GameType.Frags)
                {
                    // A kill limit of zero or less falls back to 10.
                    if (maxKills > 0)
                        MaxKills = maxKills;
                    else
                        MaxKills = 10;
                }
            }
            powerUpTextures = this.game.ModelPresets["PowerUps"];
            
            this.game.SoundPlayer.PlaySoundEffect("Prepare",Vector2.Zero);
            nextCountdownSound = 5;
        }

        public override void Update(GameTime gameTime)
        {
            if (CountDown)
            {
                // Goes through the property so the HUD clock text is refreshed every frame.
                RemainingTime -= gameTime.ElapsedGameTime;
                #region Sounds

                // The checks run one after another in the same frame, so a long frame can announce
                // several numbers at once: dropping from 6.0 to 3.5 s plays 5, 4 and 3.
                if (remainingTime.TotalSeconds <= 5.9 && nextCountdownSound == 5)
                {
                    game.SoundPlayer.PlaySoundEffect("5",Vector2.Zero);
                    nextCountdownSound--;
                }
                if (remainingTime.TotalSeconds <= 4.9 && nextCountdownSound == 4)
                {
                    game.SoundPlayer.PlaySoundEffect("4",Vector2.Zero);
                    nextCountdownSound--;
                }

                if (remainingTime.TotalSeconds <= 3.9 && nextCountdownSound == 3)
                {
                    game.SoundPlayer.PlaySoundEffect("3",Vector2.Zero);
                    nextCountdownSound--;
                }

                if (remainingTime.TotalSeconds <= 2.9 && nextCountdownSound == 2)
                {
                    game.SoundPlayer.PlaySoundEffect("2",Vector2.Zero);
                    nextCountdownSound--;
                }

                if (remainingTime.TotalSeconds <= 1.9 && nextCountdownSound == 1)
                {
                    game.SoundPlayer.PlaySoundEffect("1",Vector2.Zero);
                    nextCountdownSound--;
                }

                if (remainingTime.TotalSeconds <= 0.9 && nextCountdownSound == 0)
                {
                    game.SoundPlayer.PlaySoundEffect("0",Vector2.Zero);
                    nextCountdownSound--;
                }
                #endregion

                // Once the time reaches zero the match ends at once and the rest of the update,
                // including player handling, is skipped.
                if (remainingTime <= TimeSpan.FromSeconds(0))
                {
                    GameOver = true; 
                    game.EndGame();
                    return;
                }
            }
            else
            {
                RemainingTime += gameTime.ElapsedGameTime;
            }

            bool killed = false;

            // Only the first PlayerCount entries of Statistics are processed, and eliminated
            // players are skipped, so they never respawn.
            for (int i = 0; i < game.PlayerCount; i++)
            {
                if (!Statistics[i].Eliminated)
                {
                    if (Statistics[i].Dead)
                    {
                        // RespawnTime counts down in seconds and is clamped at 0; Kill sets it to
                        // 2, so a dead player respawns about two seconds later, on the first frame
                        // it reaches exactly 0.
                        if (Statistics[i].RespawnTime > 0)
                            Statistics[i].RespawnTime -= gameTime.ElapsedGameTime.TotalSeconds;
                        if (Statistics[i].RespawnTime < 0)
                            Statistics[i].RespawnTime = 0;

                        if (Statistics[i].RespawnTime == 0)
                        {
                            Respawn(i);
                        }
                    }
                    else if (Statistics[i].Character.Position.Y < game.ActualLevel.FluidTop)
                    {
                        // Falling below the fluid top counts as a death, credited through Kill(i)
                        // to the character's last contact, or as a suicide when there is none; the
                        // first such death in the match also plays the first-blood sound.
                        Kill(i);
                        game.SoundPlayer.PlaySoundEffect("Splash", Statistics[i].Character.Position);
                        if (!FirstBlood)
                        {
                            FirstBlood = true;
                            game.SoundPlayer.PlaySoundEffect("FirstBlood",Vector2.Zero);
                        }
                        killed = true;
                    }

                    // The power-up effect value is cast to an int and used as an index into the
                    // PowerUps texture list, so that list must hold a texture for each effect
                    // value.
                    game.Hud.PowerupImages[i].Texture = powerUpTextures.Textures[(int)Statistics[i].Character.Actions.Status.PowerUpEffect].Texture;
                }
            }

            // Positions are recomputed only in frames where someone fell in, while TestEnd runs
            // every frame.
            if (killed) Compare();

            TestEnd();
            base.Update(gameTime);
        }


        public GameType getGameType()
        {
            return type;
        }

        void Respawn(int i)
        {
            Vector2 respawn = AvailableRespawn();

            Statistics[i].Character.Respawn(respawn);
            Statistics[i].Dead = false;

            Statistics[i].Character.Enable();
        }

        Vector2 AvailableRespawn()
        {
            // With no respawn points the modulo throws DivideByZeroException and the catch
            // respawns the player at Vector2.Zero.
            try { return RespawnPoints[(nextRespawn++)%RespawnPoints.Count].Position; }
            catch (System.Exception) { return Vector2.Zero; }            
        }

        /// <summary>
        /// Kills player i and credits the kill to whatever character it last touched.
        /// </summary>
        public void Kill(int i)
        {
            Kill(Statistics[i], Statistics[i].Character.LastContactWith);
        }

        /// <summary>
        /// Records one death for stats: hides the character, marks it dead, resets its streak, adds
        /// a death, takes a life, resets its animations to Idle and sets a 2 s respawn delay. If
        /// killedBy is given it gains a kill and a streak step; otherwise the death also counts as
        /// a suicide.
        /// </summary>
        public void Kill(PlayerStats stats, PlayableCharacter killedBy)
        {
            stats.Character.Visible = false;
            stats.Dead = true;

            stats.KillStreak = 0;
            stats.Deaths++;
            // Lives drop in every game type, but only lives matches act on the new value below.
            stats.Lives--;

            stats.FirePropertyChanged("Lives");
            stats.FirePropertyChanged("Deaths");
            stats.Character.AnimPlayer.StopTake("Crouch_in");
            stats.Character.AnimPlayer.StopTake("Jump_in");
            stats.Character.AnimPlayer.StopTake("Get_Hit_Bottom");
            stats.Character.CharPhysx.StandUp();
            stats.Character.AnimPlayer.StartTake("Idle");
            
            if (type == GameType.Lives)
            {
                if (!(stats.Lives > 0))
                {
                    stats.Eliminated = true;
                    int eliminated = 0;
                    for (int i = 0; i < Statistics.Count; i++)
                    {
                        if (Statistics[i].Eliminated && Statistics[i] != stats) eliminated++;
                    }

                    // An eliminated player's place is the player count minus those eliminated
                    // before. Example: four players with one already out, the newly eliminated
                    // player gets position 3. Compare skips eliminated players, so this place
                    // stays.
                    stats.Position = Statistics.Count-eliminated;
                }
            }

            stats.RespawnTime = 2;

            if (killedBy != null)
            {
                killedBy.Statistics.Kills++;
                killedBy.Statistics.KillStreak++;
                killedBy.Statistics.FirePropertyChanged("Kills");
                killedBy.Statistics.FirePropertyChanged("Streak");
                // Called after the streak was raised, so the first kill in a row arrives with a
                // streak of 1.
                CheckKillStreak(killedBy.Statistics);
            }
            else
            {
                stats.Suicides++;
            }

           stats.Character.FireKilled();
        }

        /// <summary>
        /// Picks a random respawn point; if indexing throws, it falls back to the first point in
        /// the list.
        /// </summary>
        Vector2 ChooseRespawn()
        {
            Vector2 result;

            try
            {
                int x = rnd.Next(RespawnPoints.Count);
                result = RespawnPoints[x].Position;
            }
            catch (System.Exception)
            {
                result = RespawnPoints.FirstOrDefault().Position;
            }
            return result;
        }

        /// <summary>
        /// Records a new best streak before the invisibility check, so the best streak is kept even
        /// when no announcement follows.
        /// </summary>
        public void CheckKillStreak(PlayerStats stats)
        {
            if (stats.BestKillStreak < stats.KillStreak)
                stats.BestKillStreak = stats.KillStreak;

            if (stats.Character.Actions.Status.PowerUpEffect == PowerUpType.Invisibility) return;

            // Streak 1 does nothing, 2 to 7 play a sound and show a popup, 8 shows a popup only,
            // and higher streaks append the streak minus 7, so a streak of 10 shows 3.
            switch (stats.KillStreak)
            {
                case 1:
                    break;
                case 2:
                    game.SoundPlayer.PlaySoundEffect("DoubleKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("DOUBLE KILL");
                    break;
                case 3:
                    game.SoundPlayer.PlaySoundEffect("TripleKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("TRIPPLE KILL", Color.DarkBlue);
                    break;
                case 4:
                    game.SoundPlayer.PlaySoundEffect("MultiKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("MULTI KILL", Color.Violet);
                    break;
                case 5:
                    game.SoundPlayer.PlaySoundEffect("UltraKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("ULTRA KILL", Color.DarkGoldenrod);
                    break;
                case 6:
                    game.SoundPlayer.PlaySoundEffect("MonsterKill", stats.Character.Position);
                    stats.Character.PopUp.SetText("MONSTER KILL", Color.Orange);
                    break;
                case 7:
                    game.SoundPlayer.PlaySoundEffect("Rampage", stats.Character.Position);
                    stats.Character.PopUp.SetText("RAMPAGE", Color.OrangeRed);
                    break;
                case 8:
                    stats.Character.PopUp.SetText("CHUCK NORRIS KILL", Color.Red);
                    break;
                default:
                    stats.Character.PopUp.SetText("CHUCK NORRIS KILL " + (stats.KillStreak - 7), Color.Red);
                    break;
            }
        }

        /// <summary>
        /// Assigns dense ranks: each distinct value, sorted from high to low, gives one position,
        /// and equal values share it. Kills 5, 3, 5, 1 give positions 1, 2, 1, 3.
        /// </summary>
        public void Compare()
        {
            List<int> MaxValues;

            if (PositionFactor == PositionFactors.Kills)
            {
                //Compute position by Kills
                MaxValues = new List<int>();
                for (int i = 0; i < Statistics.Count; i++) if (!MaxValues.Contains(Statistics[i].Kills)) MaxValues.Add(Statistics[i].Kills);
                MaxValues.Sort();
                MaxValues.Reverse();

                for (int i = 0; i < MaxValues.Count; i++)
                {
                    for (int j = 0; j < Statistics.Count; j++)
                    {
                        if (Statistics[j].Kills == MaxValues[i])
                        {
                            Statistics[j].Position = i + 1;
                        }
                    }
                }
            }
            else
            {
                //Compute position amongst lives
                MaxValues = new List<int>();
                // When ranking by lives, eliminated players take no part, so their Position stays
                // as Kill set it.
                for (int i = 0; i < Statistics.Count; i++) if (!MaxValues.Contains(Statistics[i].Lives) && !Statistics[i].Eliminated) MaxValues.Add(Statistics[i].Lives);
                MaxValues.Sort();
                MaxValues.Reverse();

                for (int i = 0; i < MaxValues.Count; i++)
                {
                    for (int j = 0; j < Statistics.Count; j++)
                    {
                        if (Statistics[j].Lives == MaxValues[i] && !Statistics[j].Eliminated)
                        {
                            Statistics[j].Position = i + 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a frags match as soon as any player reaches MaxKills, after a final ranking, and
        /// ends a lives match when at most one player is not eliminated; time matches end in Update
        /// instead.
        /// </summary>
        public void TestEnd()
        {
            if (type == GameType.Frags)
            {
                for (int i = 0; i < Statistics.Count; i++)
                {
                    if (Statistics[i].Kills >= MaxKills)
                    {
                        Compare();
                        GameOver = true;
                        game.EndGame();
                        return;
                    }
                }
            }
            else if (type == GameType.Lives)
            {
                // Starts from all players and subtracts each eliminated one, leaving the count
                // still in play.
                int vivos = Statistics.Count;
                for (int i = 0; i < Statistics.Count; i++)
                {
                    if (Statistics[i].Eliminated) vivos--;
                }

                if (vivos <= 1)
                {
                    GameOver = true;
                    game.EndGame();
                }
            }
        }
    }
}

/*
 * Turns a player's virtual gamepad state into character actions each frame. Update first counts
 * down any timed power-up and lets the power-up handlers apply a newly queued one. Unless the
 * character is stunned, it then runs the idle, duck, movement, jump, block and attack handlers in
 * that order. They all read the shared inputState and the flags in Status, and drive CharPhysx and
 * the animation takes. While stunned, input is ignored until the stun timer runs out on the
 * ground. SetPowerUp only queues an effect, and respawning clears stun and power-up state.
 */
using System;
using BrariTro.Episode1.Components;
using ExternalClasses.Animations;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Levels;

namespace BrariTro.Episode1.Controller
{
    public class ActionsController:IActionsController
    {
        public PlayableCharacter Character;
        private GameBrariTro game;
        private MultiAnimationPlayer AnimationPlayer;
        private APlayer player;
        /// <summary>
        /// The input the handlers act on this frame: either the player's actual state, or the
        /// swapped copy made by ProcessControlSwitch.
        /// </summary>
        private VirtualGamepadState inputState;
        public ActionsStatus Status { get; private set; }
        public double PowerUpTime { get; set; }
        public ActionsController(PlayableCharacter character,APlayer player)
        {
            Character = character;
            // Subscribed once here, so every respawn clears stun, animations and power-ups through
            // Character_Respawned.
            character.Respawned += new Action<BrariTro.Episode1.Components.PlayableCharacter>(Character_Respawned);
            AnimationPlayer = Character.AnimPlayer;
            this.player = player;
            game = character.game;
            Status = new ActionsStatus();
            // Default power-up length in seconds, since Update subtracts elapsed TotalSeconds from
            // the copy loaded into Status.PowerUpTime.
            PowerUpTime = 11;
        }

        void Character_Respawned(PlayableCharacter pChar)
        {
            // Brings the character back to a standing, unstunned, effect-free state; ResetEffects
            // restores speed and fade before the flags are cleared.
            ResetEffects();
            Status.Stunned = false;
            Status.Movement = MovementStatus.Still;
            Status.StunnedTime = 0;
            pChar.AnimPlayer.StopTake("Get_Hit_Bottom");
            pChar.AnimPlayer.StartTake("Idle");
            Status.PowerUpEffect = PowerUpType.None;
        }
        public void Update(Microsoft.Xna.Framework.GameTime time)
        {
            if (Status.PowerUpTime > 0)
                    Status.PowerUpTime-=time.ElapsedGameTime.TotalSeconds;
            // Example: with 0.01 s left and a 0.016 s frame, the timer becomes -0.006 and this
            // block undoes the effect. ResetEffects sets the timer back to 0, so this happens only
            // once.
            if (Status.PowerUpTime < 0)
            {
                ResetEffects();
                Status.PowerUpEffect = PowerUpType.None;
            }
            // Read fresh each frame before ProcessControlSwitch, which may replace it with a
            // swapped copy. The action handlers below run after that, so they see the swapped
            // input.
            inputState = player.ControllerStateActual;
            // The power-up handlers run even while stunned, so a queued power-up takes effect at
            // once. Each one clears NewPowerUp itself when its type matches; the line after them
            // clears it for any other type, so a queued value never carries into the next frame.
            ProcessControlSwitch();
                    ProcessSuperSpeed();
                    ProcessSlowSpeed();
                    ProcessSuperJump();
                    ProcessInvisibility();
                    ProcessSuperPunch();
                Status.NewPowerUp = false;
            if (!Status.Stunned)
            {
                ProcessIdle(time);
                ProcessDuck(time);
                ProcessMovement(time);
                ProcessJump(time);
                ProcessBlock(time);
                ProcessAttack(time);
            }
            else
            {                
                // While stunned, the run take is stopped and the character is held Still, so no
                // walking state carries into recovery.
                if (Status.Movement == MovementStatus.Normal ||
                    Status.Movement == MovementStatus.Fast)
                    AnimationPlayer.StopTake("Run");
                Status.Movement = MovementStatus.Still;
                if (Status.StunnedTime > 0)
                {
                    // The stun only counts down while the character touches something; in the air,
                    // ResetStunnedTime is called every frame instead.
                    if (Character.contacts.Count > 0)
                        Status.StunnedTime -= time.ElapsedGameTime.TotalSeconds;
                    else
                        Status.ResetStunnedTime();
                }
                if (Status.StunnedTime < 0)
                {
                    //Game is back on
                    Status.StunnedTime = 0;
                    Status.Stunned = false;
                    //Stop Rotating
                    Character.CharPhysx.Torso.Rotation = 0;
                    Character.CharPhysx.Torso.FixedRotation = true;
                    Character.CharPhysx.Torso.ResetDynamics();
                    Character.CharPhysx.StandUp();
                    Character.LastContactWith = null;
                    Character.CharPhysx.Torso.Awake = true;
                    AnimationPlayer.StopTake("Get_Hit_Bottom");
                    AnimationPlayer.StartTake("Idle");
                    
                }
            }
        }
        /// <summary>
        /// Undoes speed and fade effects and zeroes the power-up timer. If the character is moving,
        /// it reissues the move after SetNormalSpeed in the facing given by Direction, where a
        /// positive value means left as in the crouch branch of ProcessMovement. It also swaps a
        /// slow Walk take back to Run.
        /// </summary>
        public void ResetEffects()
        {
            Status.PowerUpTime = 0;
            Character.CharPhysx.SetNormalSpeed();
            Character.Fade = false;
            if (Status.Moving)
            {
                if (Character.Direction > 0)
                    Character.CharPhysx.MoveLeft();
                else
                    Character.CharPhysx.MoveRight();
                AnimationPlayer.StopTake("Walk");
                AnimationPlayer.StartTake("Run");
            }
            if (Status.Moving)
                Status.Movement = MovementStatus.Normal;
        }
        public void ProcessSuperSpeed()
        {
            if (Status.PowerUpEffect == PowerUpType.SuperSpeed)
            {
                // Every power-up handler follows this pattern. On the first frame after
                // SetPowerUp, ResetEffects undoes whatever effect was active, the timer is loaded
                // from PowerUpTime, and NewPowerUp is cleared so the setup runs once.
                if (Status.NewPowerUp)
                {
                    ResetEffects();
                    Status.PowerUpTime = PowerUpTime;
                    Status.NewPowerUp = false;
                    Character.CharPhysx.SetFastSpeed();

                    Character.PopUp.SetText("Super Speed",Color.Green);
                    

                    // A character already running switches to Fast now; one standing still picks
                    // Fast later, in ProcessMovement, from PowerUpEffect.
                    if (Status.Moving)
                    {
                        Status.Movement = MovementStatus.Fast;
                        AnimationPlayer.StartTake("Run");
                    }
                }
            }
        }
        public void ProcessSlowSpeed()
        {
            if (Status.PowerUpEffect == PowerUpType.SlowSpeed)
            {
                if (Status.NewPowerUp)
                {
                    ResetEffects();
                    Status.PowerUpTime = PowerUpTime;
                    Status.NewPowerUp = false;
                    Character.CharPhysx.SetSlowSpeed();
                    Character.PopUp.SetText("Slow Speed", Color.Red);
                    // A running character switches its Run take for Walk so the animation matches
                    // the Slow state.
                    if (Status.Moving)
                    {
                        Status.Movement = MovementStatus.Slow;
                        AnimationPlayer.StopTake("Run");
                        AnimationPlayer.StartTake("Walk");
                    }
                }
            }
        }
        public void ProcessSuperJump()
        {
            // No physics is changed here; ProcessJump checks PowerUpEffect and calls SuperJump
            // instead of Jump.
            if (Status.PowerUpEffect == PowerUpType.SuperJump)
            {
                if (Status.NewPowerUp)
                {
                    ResetEffects();
                    Status.PowerUpTime = PowerUpTime;
                    Status.NewPowerUp = false;
                    Character.PopUp.SetText("Super Jump", Color.Green);
                }
            }
        }
        public void ProcessControlSwitch()
        {
            if (Status.PowerUpEffect == PowerUpType.ControlSwitch)
            {
                if (Status.NewPowerUp)
                {
                    ResetEffects();
                    Status.PowerUpTime = PowerUpTime;
                    Status.NewPowerUp = false;
                    Character.PopUp.SetText("Control Switch", Color.Red);
                }
                // Unlike the other effects, the swap runs every frame while this effect lasts. It
                // works on a copy, so the player's own state is untouched, and each test reads the
                // original, so a held DUCK becomes JUMP and the reverse. With both keys of a pair
                // held, the second test wins: DUCK and JUMP together leave only DUCK, and LEFT and
                // RIGHT together leave only LEFT.
                inputState = player.ControllerStateActual.Copy();
                if (player.ControllerStateActual[(int)VirtualPad.DUCK])
                {
                    inputState[(int)VirtualPad.JUMP] = true;
                    inputState[(int)VirtualPad.DUCK] = false;
                }
                if (player.ControllerStateActual[(int)VirtualPad.JUMP])
                {
                    inputState[(int)VirtualPad.DUCK] = true;
                    inputState[(int)VirtualPad.JUMP] = false;
                }
                if (player.ControllerStateActual[(int)VirtualPad.LEFT])
                {
                    inputState[(int)VirtualPad.RIGHT] = true;
                    inputState[(int)VirtualPad.LEFT] = false;
                }
                if (player.ControllerStateActual[(int)VirtualPad.RIGHT])
                {
                    inputState[(int)VirtualPad.LEFT] = true;
                    inputState[(int)VirtualPad.RIGHT] = false;
                }
                    
            }
        }
        public void ProcessInvisibility()
        {
            if (Status.PowerUpEffect == PowerUpType.Invisibility)
            {
                if (Status.NewPowerUp)
                {
                    ResetEffects();
                    Status.PowerUpTime = PowerUpTime;
                    Status.NewPowerUp = false;
                    // Only Character.Fade is turned on; ResetEffects turns it off when the timer
                    // runs out or another power-up arrives.
                    Character.Fade = true;
                    Character.PopUp.SetText("", Color.Black, 5);
                }
            }
        }
        public void ProcessSuperPunch()
        {
            if (Status.PowerUpEffect == PowerUpType.SuperPunch)
            {
                if (Status.NewPowerUp)
                {
                    ResetEffects();
                    Status.PowerUpTime = PowerUpTime;
                    Status.NewPowerUp = false;
                    Character.PopUp.SetText("Super Punch", Color.Green);
                }
            }
        }
        public void ProcessIdle(GameTime time)
        {
            // Starts Idle only while Status.Idle is false and then sets the flag, so later frames
            // do not restart the take.
            if (!Status.Idle)
            {
                AnimationPlayer.StartTake("Idle");
                Status.Idle = true;
            }
        }
        public void ProcessDuck(GameTime time)
        {
            // Is crouching requested?
            if (inputState[(int)VirtualPad.DUCK])
            {
                // Entering a crouch stops the motor and clears Moving, so ProcessMovement treats
                // held directions as turning only. Idle_upper is skipped while a block is active,
                // since ProcessBlock has started its own takes then.
                if (!(Status.Movement == MovementStatus.Duck))
                {

                    Status.Movement = MovementStatus.Duck;
                    Status.Moving = false;

                    Character.CharPhysx.Duck();
                    Character.CharPhysx.MotorStop();
                    
                    AnimationPlayer.StopTake("Run");
                    AnimationPlayer.StopTake("Walk");
                    AnimationPlayer.StopTake("Idle");
                    if (!Status.InBlock && !Status.Blocking)
                        AnimationPlayer.StartTake("Idle_upper");
                    if (!AnimationPlayer.IsTakeRunning("Crouch"))
                        AnimationPlayer.StartTake("Crouch", true);
                }
                else if (Status.Movement == MovementStatus.Duck &&
                    !Status.InCrouch &&
                    !AnimationPlayer.IsTakeRunning("Crouch"))
                {
                    Status.InCrouch = true;
                    AnimationPlayer.StartTake("Crouch_in");
                }
                
            }
            else
            {
                // Standing up picks Idle_lower instead of Idle while blocking, matching what
                // ProcessBlock starts outside a crouch.
                if ((Status.Movement == MovementStatus.Duck))
                {
                    Status.Movement = MovementStatus.Still;
                    Status.InCrouch = false;

                    Character.CharPhysx.StandUp();

                    AnimationPlayer.StopTake("Idle_upper");
                    if (!Status.InBlock && !Status.Blocking)
                        AnimationPlayer.StartTake("Idle");
                    else
                        AnimationPlayer.StartTake("Idle_lower");
                    
                    AnimationPlayer.StartTake("Crouch_end",true);
                }
            }
        }
        public void ProcessMovement(GameTime time)
        {
            // LEFT is tested first in each branch, so with both directions held the character goes
            // left.
            if (inputState[(int)VirtualPad.LEFT] || inputState[(int)VirtualPad.RIGHT])
            {
                if (Status.Moving)
                {
                    if (inputState[(int)VirtualPad.LEFT])
                        Character.CharPhysx.MoveLeft();
                    else
                        Character.CharPhysx.MoveRight();
                }

                else
                {
                    // Could be in the air
                    if (Status.Movement == MovementStatus.Jump)
                    {
                        if (inputState[(int)VirtualPad.LEFT])
                            Character.CharPhysx.AirMovementLeft();
                        else
                            Character.CharPhysx.AirMovementRight();
                    }

                    else if (!Status.Moving && Status.Movement == MovementStatus.Still)
                    {
                        if (inputState[(int)VirtualPad.LEFT])
                        {
                            Character.CharPhysx.MoveLeft();
                        }
                        else
                        {
                            Character.CharPhysx.MoveRight();
                        }
                        if (Status.PowerUpEffect == PowerUpType.SlowSpeed)
                        {
                            Status.Movement = MovementStatus.Slow;
                        }
                        else
                            if (Status.PowerUpEffect == PowerUpType.SuperSpeed)
                        {
                            Status.Movement = MovementStatus.Fast;
                        }
                        else
                            Status.Movement = MovementStatus.Normal;
                        Status.Moving = true;
                        if (Status.Movement== MovementStatus.Normal)
                            AnimationPlayer.StartTake("Run");
                        if (Status.Movement == MovementStatus.Fast)
                            AnimationPlayer.StartTake("Run");
                        if (Status.Movement == MovementStatus.Slow)
                        {
                            AnimationPlayer.StartTake("Walk");

                        }

                    }
                    else if (Status.Movement == MovementStatus.Duck)
                    {
                        //Crouch Walking..
                        if (inputState[(int)VirtualPad.LEFT])
                            Character.Direction = 1;
                        else
                            Character.Direction = -1;
                    }
                }
            }
            // Stop moving?
            else
            {
                // Releasing both directions only stops a walking character. Duck and Jump keep
                // their state, so the crouch and jump handlers still own it.
                if (Status.Moving)
                {
                    Character.CharPhysx.MotorStop();
                    Status.Moving = false;
                    if (Status.Movement == MovementStatus.Normal || Status.Movement == MovementStatus.Fast || Status.Movement == MovementStatus.Slow)
                        Status.Movement = MovementStatus.Still;
                    AnimationPlayer.StartTake("Idle");
                    AnimationPlayer.StopTake("Run");
                    AnimationPlayer.StopTake("Walk");
                }
            }
        }
        public void ProcessJump(GameTime time)
        {
            if (Status.Movement == MovementStatus.Jump)
            {

                // Landing: once a motor contact is within the jump angle, the jump ends with the
                // impact sound, a TinyJump and the Jump_end take.
                if (WithinJumpAngle())
                {
                    // End the jump
                    Status.Movement = MovementStatus.Still;
                    Status.Flying = false;
                    Character.CharPhysx.StandUp();
                    game.SoundPlayer.PlaySoundEffect("Impact",this.Character.Position);
                    Character.CharPhysx.TinyJump();
                    AnimationPlayer.StartTake("Jump_end", true);
                    


                }
                else
                {
                    //Still in the air
                    if (!AnimationPlayer.IsTakeRunning("Jump") && !Status.Flying)
                    {
                        Status.Flying = true;
                        Character.CharPhysx.Duck();
                        AnimationPlayer.StartTake("Jump_in");
                    }
                }
            }
            else
            {
                // Leaving the ground without a jump: with no motor contacts and vertical velocity
                // below -3, the character is marked Freefalling so the landing code below still
                // runs.
                if (Character.CharPhysx.Motor.Contacts.Count  == 0 && !Status.MiniJumping
                    && Character.CharPhysx.Torso.LinearVelocity.Y <-3)
                {
                    Status.Freefalling = true;
                }
                // The first frame with contacts after a freefall plays the landing effects;
                // Jump_end is left out while DUCK is held.
                if (Status.Freefalling && !Status.MiniJumping && Character.CharPhysx.Motor.Contacts.Count  > 0 )
                {
                    Status.Freefalling = false;
                    Status.MiniJumping = true;
                    game.SoundPlayer.PlaySoundEffect("Impact",this.Character.Position);
                    Character.CharPhysx.TinyJump();
                    if(!inputState[(int)VirtualPad.DUCK])
                        AnimationPlayer.StartTake("Jump_end",true);
                }
                // Runs right after the landing block, so if contacts are still listed after
                // TinyJump, both flags are cleared in that same frame.
                if(Status.MiniJumping && Character.CharPhysx.Motor.Contacts.Count>0)
                {
                    Status.Freefalling = false;
                    Status.MiniJumping = false;
                }
                // The cool-down is clamped at 0 because a new jump needs TimeToNextJump to equal
                // exactly 0.
                if (Status.TimeToNextJump != 0)
                {
                    Status.TimeToNextJump -= time.ElapsedGameTime.TotalSeconds;
                    if (Status.TimeToNextJump < 0)
                        Status.TimeToNextJump = 0;
                }
                // WaitingForJumpRelease makes each jump need a fresh press: holding JUMP after a
                // jump does nothing until it is released.
                if (!inputState[(int)VirtualPad.JUMP])
                {
                    Status.WaitingForJumpRelease = false;
                }

                else{
               
                        if (!Status.WaitingForJumpRelease
                            && Status.TimeToNextJump == 0
                            &&
                            WithinJumpAngle())
                        {
                            Status.WaitingForJumpRelease = true;
                            Status.Movement = MovementStatus.Jump;
                            Status.Flying = false;
                            Status.Moving = false;

                            Character.CharPhysx.Duck();
                            Status.ResetTimeToNextJump();
                            AnimationPlayer.StopTake("Run");
                            AnimationPlayer.StopTake("Walk");
                            AnimationPlayer.StartTake("Jump", true);

                            if (!(Status.PowerUpEffect == PowerUpType.SuperJump))
                                Character.CharPhysx.Jump();
                            else
                                Character.CharPhysx.SuperJump();
                            // Clearing the contacts keeps WithinJumpAngle from seeing the ground
                            // on the next frame, which could otherwise end the jump right after
                            // take-off.
                            Character.CharPhysx.Motor.Contacts.Clear();
                            
                        }
                    }
                
            }

        }

        public void ProcessBlock(GameTime time)
        {
            if (inputState[(int)VirtualPad.BLOCK])
            {
                // A block starts only while ATTACK is not held, and Idle_lower is skipped while
                // ducking.
                if (!Status.Blocking && !Status.InBlock && !inputState[(int)VirtualPad.ATTACK])
                {
                    Status.Blocking = true;
                    AnimationPlayer.StopTake("Idle");
                    if (!(Status.Movement == MovementStatus.Duck))
                        AnimationPlayer.StartTake("Idle_lower");
                    AnimationPlayer.StartTake("Block", true);
                }
                
                if (!Status.InBlock && !inputState[(int)VirtualPad.ATTACK])
                {
                    
                    // After the one-shot Block take finishes, Block_in starts once; InBlock
                    // prevents a restart.
                    if (!AnimationPlayer.IsTakeRunning("Block"))
                    {
                        Status.InBlock = true;
                        AnimationPlayer.StartTake("Block_in");
                    }
                }
            }
            else
            {

                if (Status.Blocking)
                {

                    Status.Blocking = false;
                    Status.InBlock = false;
                    AnimationPlayer.StopTake("Idle_lower");
                    // Releasing block restores the pose that matches the stance: Idle when
                    // standing, Idle_upper in a crouch.
                    if (!(Status.Movement == MovementStatus.Duck))
                        AnimationPlayer.StartTake("Idle");
                    else
                        AnimationPlayer.StartTake("Idle_upper");
                    AnimationPlayer.StartTake("Block_end", true);
                }
            }
            
        }
        public void ProcessAttack(GameTime time)
        {

            // The attack press is re-armed only when both ATTACK and BLOCK are released.
            if (!inputState[(int)VirtualPad.ATTACK] && !inputState[(int)VirtualPad.BLOCK])
            {
                Status.WaitingForAttackRelease = false;
            }
            if (Status.Attacking)
            {
                float progress;
                // AttackRightHand is false after a Punch and true after a Double_Punch, so the
                // progress read here is of the take started last.
                if (!Status.AttackRightHand)
                    progress = AnimationPlayer.GetTakeProgress("Punch");
                else
                    progress = AnimationPlayer.GetTakeProgress("Double_Punch");
                // Past the half-way point of that take, both fist sensors are switched off and the
                // combo window counts down. When the window runs out the combo ends, and the next
                // attack starts again with Punch.
                if(progress > 0.5f)
                {
                    Character.CharPhysx.RFist.Sensor.Enabled=false;
                    Character.CharPhysx.LFist.Sensor.Enabled= false;
                    Status.TimeToAttackWithOherHand -= time.ElapsedGameTime.TotalSeconds;
                    if (Status.TimeToAttackWithOherHand < 0)
                    {
                        Status.TimeToAttackWithOherHand = 0;
                        Status.AttackRightHand = true;
                        Status.Attacking = false;
                    }
                }

                // A new press inside the window alternates Punch with the right fist and
                // Double_Punch with the left. Example: press and release ATTACK for a Punch, press
                // again while TimeToAttackWithOherHand is above 0 for a Double_Punch, then once
                // more for another Punch. Each hit restarts the window.
                if (inputState[(int)VirtualPad.ATTACK] 
                    && !inputState[(int)VirtualPad.BLOCK] && !Status.WaitingForAttackRelease &&
                    Status.TimeToAttackWithOherHand> 0)
                {
                    if (Status.AttackRightHand)
                    {
                        Status.AttackRightHand = false;
                        AnimationPlayer.StartTake("Punch", true);
                        Character.CharPhysx.RFist.Sensor.Enabled = true;
                    }
                    else
                    {
                        Status.AttackRightHand = true;
                        AnimationPlayer.StartTake("Double_Punch", true);
                        Character.CharPhysx.LFist.Sensor.Enabled = true;
                    }
                    Status.ResetTimeToAttackWithOherHand();
                    Status.Attacking = true;
                    Status.WaitingForAttackRelease = true;
                }
            }
            else
            {
                // The first press opens the combo with a right-fist Punch.
                if (inputState[(int)VirtualPad.ATTACK] 
                    && !inputState[(int)VirtualPad.BLOCK] && !Status.WaitingForAttackRelease)
                {
                    Status.Attacking = true;
                    Status.AttackRightHand = false;
                    Status.WaitingForAttackRelease = true;
                    Status.ResetTimeToAttackWithOherHand();
                    AnimationPlayer.StartTake("Punch", true);
                    Character.CharPhysx.RFist.Sensor.Enabled = true;
                }
            }

        }
        /// <summary>
        /// Returns true when any motor contact lies close enough to the chosen axis, and false when
        /// there are none. For two circles it dots the unit vector between the bodies with (0, -1);
        /// otherwise it dots the manifold's LocalNormal with (0, 1). Results from 0.8 to 1 pass,
        /// about 37 degrees either side: (0.6, -0.8) gives 0.8 and passes, while (0.8, -0.6) gives
        /// 0.6 and fails.
        /// </summary>
        public bool WithinJumpAngle()
        {
            float FinalDotProduct;
            foreach (Contact contact in Character.CharPhysx.Motor.Contacts)
            {
                // Contacts missing a fixture are skipped.
                if (contact.FixtureA == null || contact.FixtureB == null)
                    continue;
                if (contact.FixtureA.Shape.ShapeType == FarseerPhysics.Collision.Shapes.ShapeType.Circle &&
                    contact.FixtureB.Shape.ShapeType == FarseerPhysics.Collision.Shapes.ShapeType.Circle)
                {
                    // The vector runs from A to B when A is the character's torso or wheel, and
                    // from B to A otherwise.
                    if (contact.FixtureA.Body == Character.CharPhysx.Torso ||
                        contact.FixtureA.Body == Character.CharPhysx.Motor.MotorWheel)
                    {
                        Vector2 Dist = contact.FixtureB.Body.Position
                            - contact.FixtureA.Body.Position;
                        Dist.Normalize();
                        FinalDotProduct = Vector2.Dot(Dist, new Vector2(0, -1));
                    }
                    else
                    {
                        Vector2 Dist = contact.FixtureA.Body.Position
                            - contact.FixtureB.Body.Position;
                        Dist.Normalize();
                        FinalDotProduct = Vector2.Dot(Dist, new Vector2(0, -1));
                    }
                }
                else
                {
                    FinalDotProduct = Vector2.Dot(contact.Manifold.LocalNormal, new Vector2(0, 1));
                }
                if (FinalDotProduct <= 1 && FinalDotProduct >= 0.8)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only queues the effect; the matching handler applies it during the next Update.
        /// </summary>
        public void SetPowerUp(PowerUpType type)
        {
            Status.PowerUpEffect = type;
            Status.NewPowerUp = true;
        }

    }
}

/*
 * Turns the touch-panel contacts into a six-button virtual gamepad state once per frame. Update
 * reads the touches and keeps the pressed or moved positions. It then fills the state either from
 * fixed arrow regions or from a draggable thumbstick plus attack and defence rectangles, depending
 * on UseArrows. Both paths ask RectangleHit whether any contact lies in a rectangle. The state
 * starts fully released every frame, so a button reads pressed only while a finger is on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BrariTro.Util;
using BrariTro.Episode1.Controller;

namespace CyviTia.XNA.RemoteController
{
    public class TouchController : GameComponent
    {
        #region fields
        private VirtualGamepadState vgstate;

        private TouchCollection touches;
        /// <summary>
        /// This is a deferred query over the frame's touches, so it is re-run on each RectangleHit
        /// call.
        /// </summary>
        private IEnumerable<Vector2> positionsDown;

        /// <summary>
        /// This is how far the thumbstick must move from ThumbstickDefault, per axis, before a
        /// direction counts as pressed.
        /// </summary>
        private Vector2 thumbstickThreshold;
        private Vector2 lastThumbstickHit;
        #endregion

        #region properties
        public Rectangle[] Regions { get; private set; }
        public Rectangle UpLeftRegion { get; private set; }
        public Rectangle UpRightRegion { get; private set; }


        public bool ThumbstickHit { get; private set; }
        public Rectangle Thumbstick { get; private set; }
        public Rectangle ThumbstickBounds { get; private set; }

        public bool UseArrows { get; set; }
        #endregion
         

        public TouchController(Game game)
            : base(game)
        {
            // The regions are ordered to match the state's bits (up, left, down, right, attack,
            // defence), so UpdateArrows copies hits by index.
            this.Regions = new Rectangle[]
            {
                new Rectangle(300, 0, 200, 150),
                new Rectangle(0, 150, 250, 150),
                new Rectangle(300, 300, 200, 150),
                new Rectangle(550, 150, 250, 150),
                new Rectangle(600, 320, 150, 150),
                new Rectangle(50, 320, 150,150)
            };

            this.ThumbstickBounds = new Rectangle(0, 250, 130, 130);
            this.Thumbstick = new Rectangle(100, 300, 120, 120);
            this.ThumbstickDefault = this.Thumbstick;
            this.thumbstickThreshold = new Vector2(this.Thumbstick.Width / 6, this.Thumbstick.Width / 5);
            this.UpLeftRegion = new Rectangle(0, 0, 250, 120);
            this.UpRightRegion = new Rectangle(550, 0, 250, 120);
            this.Attack = new Rectangle(620, 330, 120, 120);
            this.Defence = new Rectangle(500, 330, 120, 120);

            // Only one instance may exist. The component adds itself to Game.Components at the end
            // of this constructor, so callers must not add it again.
            if (this.Game.Components.Where(item => item is TouchController).Count() > 0)
                throw new InvalidOperationException("Cannot create duplicate touch controller");

            this.vgstate = VirtualGamepadState.Default;
            
            if (TouchPanel.EnabledGestures != GestureType.Tap)
                TouchPanel.EnabledGestures |= GestureType.Tap;

            if (TouchPanel.EnabledGestures != GestureType.HorizontalDrag)
                TouchPanel.EnabledGestures |= GestureType.HorizontalDrag;
                         
            if (TouchPanel.EnabledGestures != GestureType.VerticalDrag)
                TouchPanel.EnabledGestures |= GestureType.VerticalDrag;

            if (TouchPanel.EnabledGestures != GestureType.Pinch)
                TouchPanel.EnabledGestures |= GestureType.Pinch;

            this.positionsDown = new Vector2[] { };
            // A very low UpdateOrder makes XNA update this component before ones with a higher
            // order, so they see this frame's touches.
            this.UpdateOrder = -2147483548;
            this.Game.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            this.vgstate = VirtualGamepadState.Default;
            this.touches = TouchPanel.GetState();

            this.positionsDown = touches.Where(ts => ts.State == TouchLocationState.Pressed || ts.State == TouchLocationState.Moved)
                .Select(ts => ts.Position);
            if (this.UseArrows)
            {
                this.UpdateArrows();
            }
            else
            {
                vgstate[4] = RectangleHit(Attack);
                vgstate[5] = RectangleHit(Defence);
                this.UpdateThumbstick();
            }
        }

        void UpdateArrows()
        {
            for (int i = 0; i < this.Regions.Length; i++)
            {
                vgstate[i] = RectangleHit(Regions[i]);
            }

            // The corner regions add diagonals on top of the per-region hits: upper-left sets up
            // and left, and upper-right sets up and right.
            if (RectangleHit(this.UpLeftRegion))
            {
                vgstate[0] = true;
                vgstate[1] = true;
            }

            if (RectangleHit(this.UpRightRegion))
            {
                vgstate[0] = true;
                vgstate[3] = true;
            }
        }

        void UpdateThumbstick()
        {
            Vector2 hit = Vector2.Zero;
            // The thumbstick rectangle moves with the finger, so a drag that starts inside it
            // keeps hitting it.
            if (RectangleHit(Thumbstick, ref hit))
            {
                if (this.ThumbstickHit)
                {
                    Vector2 delta = hit - lastThumbstickHit;
                    // The move is applied only if ContainsCropped accepts the new top-left corner
                    // within ThumbstickBounds.
                    if (this.ThumbstickBounds.ContainsCropped(this.Thumbstick.LocationV2() + delta))
                        Thumbstick = Thumbstick.OffsetXY(delta);
                }
                else
                {
                    this.ThumbstickHit = true;
                }

                // With width 120, integer division gives thresholds of 20 on X and 24 on Y. From
                // the default (100, 300), dragging left 20 puts X at 80, which presses left. Up
                // needs Y at 276 or less.
                vgstate[0] = Thumbstick.Y <= ThumbstickDefault.Y - thumbstickThreshold.Y;
                vgstate[1] = Thumbstick.X <= ThumbstickDefault.X - thumbstickThreshold.X;
                vgstate[2] = Thumbstick.Y >= ThumbstickDefault.Y + thumbstickThreshold.Y;
                vgstate[3] = Thumbstick.X >= ThumbstickDefault.X + thumbstickThreshold.X;

                lastThumbstickHit = hit;
            }
            else
            {
                // Lifting the finger snaps the stick back and clears the drag, so the next touch
                // starts fresh.
                Thumbstick = ThumbstickDefault;
                ThumbstickHit = false;
            }
        }

        public bool RectangleHit(Rectangle rect)
        {
            foreach (Vector2 pos in positionsDown)
            {
                if (rect.ContainsRounded(pos))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// hitpoint is written only on a hit; on a miss the caller's value is left unchanged.
        /// </summary>
        public bool RectangleHit(Rectangle rect, ref Vector2 hitpoint)
        {
            foreach (Vector2 pos in positionsDown)
            {
                if (rect.ContainsRounded(pos))
                {
                    hitpoint = pos;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The returned struct shares its bit storage with the controller until the next Update
        /// replaces it.
        /// </summary>
        public VirtualGamepadState GetState()
        {
            return this.vgstate;
        }

        public Rectangle Attack { get; private set; }

        public Rectangle Defence { get; private set; }

        public Rectangle ThumbstickDefault { get; private set; }
    }
}

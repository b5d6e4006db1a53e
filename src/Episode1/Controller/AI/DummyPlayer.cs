/*
 * Player that never presses anything: Update is empty, so both pad states stay at their defaults.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using Microsoft.Xna.Framework;
using System;

namespace BrariTro.Episode1.Controller.AI
{
    class DummyPlayer : APlayer
    {
        public DummyPlayer(String name)
            : base(name)
        { }

        public override void Update() {  }
        public override void Dispose() { }
    }  
   
}

/*
 * Player driven by network packets. Update(packet) takes the gamepad byte at offset 6 and the
 * sequence at offset 7. Update() ticks the wrapped local player and releases all buttons after 1.5
 * seconds without an accepted packet.
 */
using System;
using BrariTro.Episode1.Controller;
using CyviTia.Phone.Net;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Components;

namespace BrariTro.Episode1.Controller.Net
{
    public class NetPlayer : APlayer
    {
        protected APlayer local;
        protected MulticastClient client;
        public byte ID { get; private set; }

        public NetPlayer(string name, byte ID, APlayer local, MulticastClient client, PlayableCharacter character)
            : base(name)
        {
            this.ID = ID;
            this.receiveSequnece = 0;
            this.local = local;
            this.client = client;
            this.character = character;
        }

        /// <summary>
        /// This stays at DateTime's default until the first accepted packet, so before then every
        /// Update resets the state.
        /// </summary>
        protected DateTime lastPacketTime;
        protected int receiveSequnece;

        
        protected PlayableCharacter character;
        public Vector2 DesiredPosition;



        public void Update(IMulticastPacket packet)
        {
            int seq = packet.GetInt32(7);
            // Stale or repeated sequences are dropped. Since the count starts at 0, a first packet
            // numbered 0 is ignored as well.
            if (seq > receiveSequnece)
            {
                receiveSequnece = seq;
                lastPacketTime = DateTime.Now;
                this.last = actual;
                this.actual = new VirtualGamepadState(new byte[] { packet.Data[6] });
            }
            
        }

        public override void Update()
        {
            local.Update();
            if ((DateTime.Now - lastPacketTime).TotalSeconds > 1.5)
            {
                this.actual = VirtualGamepadState.Default;
            }
        }

        public override void Dispose()
        {
            // Disposing this player also disposes the wrapped local player.
            local.Dispose();
        }
    }
}

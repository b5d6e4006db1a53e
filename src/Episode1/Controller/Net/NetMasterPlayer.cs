/*
 * Broadcasts the local player's controller state and its character's position to the multicast
 * group. Update first refreshes the wrapped player through the base class. It sends when the state
 * has changed or the frame count is even, and only while the character is alive.
 */
using CyviTia.Phone.Net;
using BrariTro.Episode1.Controller;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Components;

namespace BrariTro.Episode1.Controller.Net
{
    public class NetMasterPlayer : NetPlayer
    {
        private RawPacket statePacket;
        private int sendSenquence;

        private GameStatePacket packetHelper;

        private int frames;

        public NetMasterPlayer(string name, byte ID, APlayer local, MulticastClient client, PlayableCharacter character)
            : base(name, ID, local, client, character)
        {
            statePacket = new RawPacket(PacketType.GameState, ID, 19) { ContentSize = 5 };
            this.frames = 1;
            // The sequence starts at 1 because receivers start from 0 and accept only larger
            // values.
            sendSenquence = 1;
            this.packetHelper = new GameStatePacket
            {
                Packet = this.statePacket
            };
        }

        private byte lastSentState;
        

        public override void Update()
        {
            base.Update();
            if (!this.character.Statistics.Dead)
            {
                byte state = local.ControllerStateActual.ConvertToByte();
                //send gamestate if it changed or on every second frame
                if (state != lastSentState || frames % 2 == 0)
                {
                    SendControllerState(state);
                    
                }
                // Frames advance only while the character is alive. Starting from 1, the regular
                // sends fall on the 2nd, 4th and later even updates.
                frames++;
            }
        }

        protected void SendControllerState(byte state)
        {
            // The state byte goes at offset 6, the sequence at 7, and position X and Y as singles
            // at 11 and 15. packetHelper wraps this same packet.
            statePacket.Data[6] = state;
            statePacket.SetInt32(sendSenquence++, 7);
            packetHelper.SetSingle(this.character.Position.X, 11);
            packetHelper.SetSingle(this.character.Position.Y, 15);
            client.Send(statePacket);
            this.lastSentState = state;
        }


    }
}

using CyviTia.Phone.Net;
using BrariTro.Episode1.Controller;
using CyviTia.XNA.RemoteController;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Controller.Net
{
    /// <summary>
    /// The phone's side of a remote gamepad: joins the game's group and sends the touch controller's state
    /// every update, in the layout RemoteGamepadReceiver reads (state at 6, sequence at 7).
    /// </summary>
    class RemoteController : GameComponent
    {
        private MulticastClient client;
        private TouchController controller;
        private RawPacket packet;
        private int sequence;

        public RemoteController(Game game, TouchController controller, string group)
            : base(game)
        {
            this.controller = controller;
            // 11 bytes hold the state byte at 6 and the int32 sequence at 7..10.
            this.packet = new RawPacket(PacketType.GameState, 0, 11);
            this.client = new MulticastClient(game) { ClientName = "Phone gamepad" };
            this.client.JoinGroup(group, 56982);
        }

        public override void Update(GameTime gameTime)
        {
            // Nothing is sent until the client has joined; after that, one packet goes out per
            // update.
            if (client.InClub)
            {
                packet.SenderID = client.MyID;
                packet.Data[6] = controller.GetState().ConvertToByte();
                // Pre-incremented, so the first packet carries 1, above the receiver's starting
                // sequence of -1.
                packet.SetInt32(++sequence, 7);
                client.Send(packet);
            }
        }
    }


}

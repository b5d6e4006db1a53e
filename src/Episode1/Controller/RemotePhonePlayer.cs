/*
 * Player whose buttons come from a phone. It creates its own receiver on a client that must
 * already be in the club. Each Update drains incoming packets and then copies the state for its
 * gamepad ID. Dispose unregisters the receiver.
 */
using CyviTia.Phone.Net;
using BrariTro.Util;
using BrariTro.Episode1.Controller;

namespace BrariTro.Episode1.Controller
{
    class RemotePhonePlayer : APlayer
    {
        private MulticastClient client;

        private RemoteGamepadReceiver gamepad;

        private byte id;

        public RemotePhonePlayer(string name, byte gamepadid, MulticastClient client)
            : base(name)
        {
            this.gamepad = new RemoteGamepadReceiver(client);
            this.client = client;
            id = gamepadid;
        }

        public override void Dispose()
        {
            gamepad.Dispose();
        }

        public override void Update()
        {
            base.Update();
            gamepad.Update();
            this.ControllerStateActual = gamepad.GetState(id);
        }
    }
}

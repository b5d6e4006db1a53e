/*
 * Keeps the latest gamepad state for each of 16 remote sender IDs. ProcessPacket, registered on
 * the multicast client, only queues game-state packets under a spin lock. Update drains that queue
 * under the same lock, applies each item to its sender's slot, and releases slots that have gone
 * quiet. Readers call Update before GetState, and Dispose removes the packet processor.
 */
using System;
using System.Collections.Generic;
using BrariTro.Util;
using CyviTia.Phone.Net;

namespace BrariTro.Episode1.Controller
{
    public class RemoteGamepadReceiver : IDisposable
    {
        private RemoteGamepad[] playersGamepad;

        private Queue<QueueItem> incomingStates;

        private SpinLock spin;

        private MulticastClient client;
        private volatile bool locked;

        public RemoteGamepadReceiver(MulticastClient client)
        {
            this.spin = new SpinLock(100);
            this.client = client;
            if (!client.InClub)
                throw new InvalidOperationException("Client must be in the club");

            this.SyncRoot = new object();
            
            // There is one slot per sender ID; UpdateSequence drops IDs of 16 and above.
            this.playersGamepad = new RemoteGamepad[16];
            for (int i = 0; i < this.playersGamepad.Length; i++)
            {
                this.playersGamepad[i] = new RemoteGamepad(VirtualGamepadState.Default);
            }
            this.incomingStates = new Queue<QueueItem>();
            this.client.AddPacketProcessor(ProcessPacket);
        }

       
        public object SyncRoot { get; private set; }


        public VirtualGamepadState GetState(byte playerIndex)
        {
            // An index of 16 or more throws IndexOutOfRangeException.
            return this.playersGamepad[playerIndex].state;
        }

        bool ProcessPacket(IMulticastPacket packet)
        {
            switch (packet.Type)
            {
                case PacketType.GameState:
                    {
                        spin.Lock();
                        this.incomingStates.Enqueue(new QueueItem()
                        {
                            sender = packet.SenderID,
                            sequence = packet.GetInt32(7),
                            state = packet.Data[6]
                        });
                        spin.Unlock();
                        // Returning true reports the packet as handled; other packet types return
                        // false.
                        return true;
                    }
                default:
                    break;
            }
            return false;
        }

        void UpdateSequence(int seq, byte state, byte sender)
        {
            if (sender >= this.playersGamepad.Length)
                return;
            // The element is updated directly in the array, so the struct changes in place;
            // updating a copy would lose the change.
            this.playersGamepad[sender].Update(state, seq);
        }

        public void Update()
        {
            QueueItem item;

            spin.Lock();
            while (this.incomingStates.Count > 0)
            {
                item = incomingStates.Dequeue();
                UpdateSequence(item.sequence, item.state, item.sender);
            }
            spin.Unlock();

            for (int i = 0; i < this.playersGamepad.Length; i++)
            {
                this.playersGamepad[i].UpdateIdle();
            }
        }

        public void Dispose()
        {
            this.client.RemovePacketProcessor(ProcessPacket);
        }
          
        /// <summary>
        /// Holds the latest accepted state, sequence and arrival time for one sender.
        /// </summary>
        struct  RemoteGamepad
        {
            public VirtualGamepadState state;
            public DateTime lastPacketDate;
            public int sequence;

            public RemoteGamepad(VirtualGamepadState initialState)
            {
                this.state = initialState;
                this.lastPacketDate = DateTime.Now;
                // Starting at -1 lets the first packet through even when its sequence is 0.
                this.sequence = - 1;
            }

             

            public void Update(byte state, int seq)
            {
                // Example: if sequences 5 and then 4 arrive, 4 is dropped and the state from 5
                // stays.
                if (seq > this.sequence)
                {
                    this.state = new VirtualGamepadState(new byte[]{ state});
                    this.sequence = seq;
                    lastPacketDate = DateTime.Now;
                }
            }

            public void UpdateIdle()
            {
                // After 100 ms without an accepted packet the buttons read released. The sequence
                // is kept, so later packets must still be newer.
                if ((DateTime.Now - lastPacketDate).TotalMilliseconds > 100.0)
                {
                    this.state = VirtualGamepadState.Default;
                }
            }
        }

        struct QueueItem
        {
            public int sequence;
            public byte state;
            public byte sender;

        }
    }
}

/*
 * Holds six gamepad buttons as bits of a single byte, so a state can be built from a received byte
 * and packed back into one for sending.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using System.Collections;

namespace BrariTro.Episode1.Controller
{
    public struct VirtualGamepadState
    {
        //bit0: up
        //bit1: left
        //bit2: down
        //bit3: right
        //bit4 attack
        //bit5 defence
        BitArray states;
      
        /// <summary>
        /// All eight bits are clear, so every button reads released.
        /// </summary>
        public static VirtualGamepadState Default
        {
            get
            {
                return new VirtualGamepadState(new byte[1]);
            }
        }

        public VirtualGamepadState(byte[] state)
        {
            states = new BitArray(state);
        }

        /// <summary>
        /// BitArray fills from bit 0 upward, so up plus right packs to 1 + 8 = 9.
        /// </summary>
        public byte ConvertToByte()
        {
            byte[] arr = new byte[1];
            states.CopyTo(arr, 0);
            return arr[0];
        }

        /// <summary>
        /// Assigning the struct shares its BitArray, while Copy gives a separate one. Or needs
        /// equal lengths, so this works for states built from one byte.
        /// </summary>
        public VirtualGamepadState Copy()
        {
            VirtualGamepadState newState = VirtualGamepadState.Default;
            newState.states = newState.states.Or(this.states);
            return newState;
        }

        /// <summary>
        /// Indexes follow the bit list above; an index of 8 or more is out of range for a one-byte
        /// state.
        /// </summary>
        public bool this[int index]
        {
            set { this.states[index] = value; }
            get { return this.states[index]; }
        }

        public ButtonState Up
        {
            get { return this.GetButtonSate(0); }
        }

        public ButtonState Left
        {
            get { return this.GetButtonSate(1); }
        }

        public ButtonState Down
        {
            get { return this.GetButtonSate(2); }
        }

        public ButtonState Right
        {
            get { return this.GetButtonSate(3); }
        }

        public ButtonState Attack
        {
            get { return this.GetButtonSate(4); }
        }

        public ButtonState Defence
        {
            get { return this.GetButtonSate(5); }
        }

        public ButtonState GetButtonSate(int button)
        {

            return states[button] == true ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}

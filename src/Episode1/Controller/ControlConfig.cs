/*
 * Stores one player's key bindings as a list in which each slot has a fixed meaning: 0 up, 1 left,
 * 2 down, 3 right, 4 attack, 5 defence and 6 reset, matching the order of DefaultKeySet. The named
 * properties read and write those slots. Their setters swap keys so that assigning a key already
 * bound elsewhere does not leave it in two slots. Save and Load write and read the list as XML in
 * per-user isolated storage, in a file named from a user string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using System.IO.IsolatedStorage;
using System.IO;

namespace BrariTro.Episode1.Controller
{
    public class ControlConfig : List<Keys>
    {
        private string playerName;
        public string PlayerName
        {
            get { return playerName; }
            set { playerName = value; }
        }

        /// <summary>
        /// XmlIgnore keeps the slot properties out of the XML, since the list entries already hold
        /// the bindings. A getter throws ArgumentOutOfRangeException if the list is shorter than
        /// its slot, as with the parameterless constructor.
        /// </summary>
        [XmlIgnore]
        public Keys Up
        {
            get
            {
                return this[0];
            }
            set
            {
                InsertKey(0, value);
            }
        }
        [XmlIgnore]
        public Keys Down
        {
            get
            {
                return this[2];
            }
            set
            {
                InsertKey(2, value);
            }
        }
        [XmlIgnore]
        public Keys Left
        {
            get
            {
                return this[1];
            }
            set
            {
                InsertKey(1, value);
            }
        }
        [XmlIgnore]
        public Keys Right
        {
            get
            {
                return this[3];
            }
            set
            {
                InsertKey(3, value);
            }
        }

        [XmlIgnore]
        public Keys Attack
        {
            get
            {
                return this[4];
            }
            set
            {
                InsertKey(4, value);
            }
        }

        [XmlIgnore]
        public Keys Defence
        {
            get
            {
                return this[5];
            }
            set
            {
                InsertKey(5, value);
            }
        }

        [XmlIgnore]
        public Keys Reset
        {
            get
            {
                return this[6];
            }
            set
            {
                InsertKey(6, value);
            }
        }


        /// <summary>
        /// If the key is already in another slot, that slot receives the target slot's old key,
        /// which makes a swap. For example, from the defaults, setting Up to Keys.Left puts Left in
        /// slot 0 and Up in slot 1. IndexOf finds only the first copy of the key.
        /// </summary>
        private void InsertKey(int pos, Keys keys)
        {
            

            int index = this.IndexOf(keys);
            if (index >= 0 && pos != index)
            {
                // The key already sits in both slots, so the earlier copy is cleared to Keys.None
                // instead.
                if (keys == this[pos])
                {
                    this[index] = Keys.None;
                }
                else
                {
                    this[index] = this[pos];
                }
            }
            this[pos] = keys;
        }

        public static Keys[] DefaultKeySet = new Keys[]
        {
            Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.RightControl, Keys.RightShift, Keys.Back
        };

        public ControlConfig()
            : base()
        {
        }
        /// <summary>
        /// The list copies the array, so later edits to the bindings leave DefaultKeySet unchanged.
        /// </summary>
        public ControlConfig(Keys[] keys)
            : base(keys)
        {
        }

        //gibt true zurück wenn überschneidung gefunden
        public bool Intersects(ControlConfig config)
        {
            // Any shared value counts, so two configs that both contain Keys.None intersect.
            foreach (Keys k in this)
            {
                if (config.Contains(k))
                    return true;
            }
            return false;
        }


        private static string Filename(string username)
        {
            // For example, "Defaults\Player 1" becomes "Defaults\Player 1.controls".
            return String.Format("{0}.controls", username);
        }

        public void Save(string username)
        {
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForDomain())
            {
                // FileMode.Create overwrites any existing file.
                using (IsolatedStorageFileStream stream = iso.OpenFile(Filename(username), FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(stream, this);
                }
            }
        }

        public static ControlConfig Load(string username)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ControlConfig));
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForDomain())
            {
                // FileMode.Open throws when the file is missing, which callers catch to fall back
                // to the defaults.
                using (IsolatedStorageFileStream stream = iso.OpenFile(Filename(username), FileMode.Open, FileAccess.Read))
                {
                    return serializer.Deserialize(stream) as ControlConfig;
                }
            }
        }
    }
}

/*
 * Feeds one player's keyboard into the virtual pad state. Each update polls the keyboard and
 * reports slots 0 to 5 of the player's ControlConfig. That config is loaded from isolated storage
 * at construction and saved back on Dispose.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrariTro.Episode1.Controller
{
    class LocalKeyboardPlayer : APlayer
    {

        private ControlConfig config;

        KeyboardState LastState;
        KeyboardState ActualState;

        PlayerIndex index;
        private int id;
        int allowReset = 0;

        public LocalKeyboardPlayer(String Name, int playerID) :
            base(Name)
        {
            id = playerID;
            // Ids outside 0 to 3 leave index at PlayerIndex.One, the enum's default value.
            if (playerID >= 0 && playerID <= 3)
            {
                index = (PlayerIndex)playerID;
            }
            
            try
            {
                // Any load failure, such as a missing file, falls back to a fresh copy of the
                // default keys.
                config = ControlConfig.Load(String.Format("Defaults\\Player {0}", playerID + 1));
            }
            catch(Exception) //erstellinng eines default 
            {
                config = new ControlConfig(ControlConfig.DefaultKeySet);
            }
        }

              

        /// <summary>
        /// The down action fires on every update while the key is held. The release action fires
        /// once, on the first update after the key goes up.
        /// </summary>
        private void KeyboardAction(Keys key, Action<String> isDownAction, Action<String> releasedAction)
        {
            if (ActualState.IsKeyDown(key))
            {
                isDownAction(this.Name);
            }
            else
            {
                if (LastState.IsKeyDown(key))
                {
                    releasedAction(Name);
                }
            }
        }
        

        public override void Update()
        {
            base.Update();
            LastState = ActualState;
            ActualState = Keyboard.GetState();


            // Only slots 0 to 5 are reported; slot 6, the reset key, is left out.
            for (int i = 0; i < 6; i++)
            {
                SetState(ActualState.IsKeyDown(config[i]), i);
            }
        }

        public override void Dispose()
        {
            //config speichern
            config.Save(String.Format("Defaults\\Player {0}", id + 1));
        }
    }
}

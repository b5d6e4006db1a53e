/*
 * Holds the game's user settings (resolution, display, audio, controls and player names) as one
 * shared instance, built the first time the type is used. The static constructor tries to read an
 * XML file named "settings" from the user's isolated storage. If reading throws, it builds an
 * instance with fullscreen, vsync, dynamic camera, sound effects and music switched on. Either
 * way, CheckDefaults then enforces a minimum resolution, four player names and a group name. Save
 * writes an instance back to the same file and silently swallows any error.
 */
using System;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.IO;

namespace BrariTro.Episode1.Configuration
{
    public class BrariTroSettings
    {
        public int PrefferedWidth { get; set; }
        public int PrefferedHeight { get; set; }
        public bool Multisampling { get; set; }
        public bool StartBackgroundMusic { get; set; }
        public bool Fullscreen { get; set; }
        public bool Vsync { get; set; }
        public bool ArrowController { get; set; }
        public bool DynamicCamera { get; set; }
        public bool PlaySoundEffects { get; set; }
        public String[] PlayerNames { get; set; }
        public String GroupName { get; set; }
        private static BrariTroSettings current = null;

        /// <summary>
        /// Raises values below the minimums: a height under 400 becomes 480 and a width under 600
        /// becomes 800, so a stored 640x360 ends up 640x480.
        /// </summary>
        private void CheckDefaults()
        {
            if (PrefferedHeight < 400)
                PrefferedHeight = 480;
            if (PrefferedWidth < 600)
                PrefferedWidth = 800;
            // Fewer than four names replaces the whole array, which drops any stored names.
            if ( PlayerNames== null|| PlayerNames.Length < 4)
                PlayerNames = new String[] { "Player 1", "Player 2", 
                                                 "Player 3", "Player 4" };
            // Must run after the PlayerNames check, since it reads the first entry.
            if (GroupName == null || GroupName.Length == 0)
                GroupName = PlayerNames[0];
        }

        public BrariTroSettings()
        {
            // XmlSerializer calls this constructor before it sets elements, so a saved file that
            // lacks this element still leaves music on.
            StartBackgroundMusic = true;
        }
        static BrariTroSettings()
        {
            try
            {
                current =  Load();
               
            }catch (Exception){
                current = new BrariTroSettings();
                current.Fullscreen = true;
                current.DynamicCamera = true;
                current.PlaySoundEffects = true;
                current.Vsync = true;
                current.StartBackgroundMusic = true;
                
            }
            // Applied to both the loaded instance and the fallback instance.
            current.CheckDefaults();
        }
        public static BrariTroSettings Current
        {
            get
            {
                return current;
            }
        }
        public void Save()
        {
            try
            {
                // FileMode.Create truncates an existing file, so it holds only this latest state.
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForDomain())
                {
                    using (IsolatedStorageFileStream stream = isolatedStorage.OpenFile("settings",
                        FileMode.Create, FileAccess.Write))
                    {
                        XmlSerializer serializer = new XmlSerializer(GetType());
                        serializer.Serialize(stream, this);
                    }
                }
            }
            catch (Exception){
                
            }
        }
        /// <summary>
        /// Unlike Save, this lets errors such as a missing file reach the caller, and the static
        /// constructor relies on that to fall back.
        /// </summary>
        public static BrariTroSettings Load()
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForDomain())
            {
                using (IsolatedStorageFileStream stream = isolatedStorage.OpenFile("settings",
                    FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(BrariTroSettings));
                    return (BrariTroSettings)serializer.Deserialize(stream);

                } 
            }
        }
    }
}

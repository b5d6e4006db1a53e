using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Defaults
{
    class Defaults
    {
        /// <summary>
        ///     Copia de archivos, es independiente de la implementación de estos archivos
        /// </summary>
        /// <param name="fsIn">Stream de entrada del archivo</param>
        /// <param name="fsOut">Stream de salida para escribir el valor del archivo.</param>
        public static void CopyFile(Stream fsIn, Stream fsOut) {
            byte[] bytes = new byte[4096];
            int read = fsIn.Read(bytes, 0, bytes.Length);

            // Read can return fewer bytes than asked before the end, so loop until it returns 0
            // and write only the count read. Empty input writes nothing.
            while (read > 0) {
                fsOut.Write(bytes, 0, read);
                read = fsIn.Read(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        ///     Copia un archivo desde local a isolated
        /// </summary>
        /// <param name="local">Dirección del recurso a copiar</param>
        /// <param name="isolated">Dirección del recurso de destino</param>
        public static void CopyFile(String local, String isolated, IsolatedStorageFile storage) {
            using (Stream fsIn = TitleContainer.OpenStream(local)) {
                // FileMode.Create truncates any existing file, so this overwrites. CopyIfNotExists
                // guards against that.
                using (IsolatedStorageFileStream fsOut = storage.OpenFile(isolated, FileMode.Create, FileAccess.Write)) {
                    CopyFile(fsIn, fsOut);
                }
            }
        }


        public static void CopyIfNotExists(String local, String isolated, IsolatedStorageFile storage) {
            String directory = Path.GetDirectoryName(isolated);
            // OpenFile needs the folder to exist. For "Menu\OptionsMenu.xml" the directory is
            // "Menu".
            if (!storage.DirectoryExists(directory)) {
                storage.CreateDirectory(directory);
            }
            // An existing copy in isolated storage is never replaced.
            if (!storage.FileExists(isolated)) {
                CopyFile(local, isolated, storage);
            }
        }

        public static void Deploy() {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForDomain()) {
                // Each path is both the content source and the isolated-storage destination.
                String[] paths = { @"Menu\OptionsMenu.xml", @"Defaults\Player 1.controls", @"Defaults\Player 2.controls", @"Defaults\Player 3.controls" };
                foreach (String path in paths) {
                    BrariTro.Episode1.Defaults.Defaults.CopyIfNotExists(path, path, storage);
                }
            }
        }
    }
}

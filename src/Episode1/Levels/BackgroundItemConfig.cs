/*
 * Settings for a background model: adds opacity and an untextured-lighting switch to the shared
 * path and transforms, and clones itself through ObjectCopier.
 */
using System;
using Microsoft.Xna.Framework;
using BrariTro.Util;

namespace BrariTro.Episode1.Levels
{
    [Serializable]
    public class BackgroundItemConfig : AVisibleComponentConfig
    {
        public float Alpha { get; set; }
        public bool NotTextured { get; set; }
        /// <summary>
        /// Retorna un clon de la configuración
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return BrariTro.Util.ObjectCopier.Clone<BackgroundItemConfig>(this);
        }
    }
}

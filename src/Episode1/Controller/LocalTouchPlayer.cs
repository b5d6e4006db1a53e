/*
 * Player driven by a TouchController: each Update replaces the current pad state with the state
 * the controller reports.
 */
using Microsoft.Xna.Framework.Input;
using CyviTia.XNA.RemoteController;
namespace BrariTro.Episode1.Controller
{
    internal class LocalTouchPlayer : APlayer
    {
        #region Private variables
        private TouchController _Controller;
        #endregion

        #region Public variables
        public TouchController Controller
        {
            get { return _Controller; }
            private set { _Controller = value; }
        }
        #endregion

        #region Constructor
        public LocalTouchPlayer(string name, TouchController controller)
            :base(name)
        {
            this.Controller = controller;
        }
        #endregion

        #region Overriden Methods
        public override void Update()
        {
            // Must come first: the base call saves the previous state, and otherwise the
            // controller's state would be shifted into last and replaced by the default.
            base.Update();
            this.ControllerStateActual = this.Controller.GetState();
        }

        public override void Dispose()
        {
            //nothing to dispose
        }
        #endregion
    }
}

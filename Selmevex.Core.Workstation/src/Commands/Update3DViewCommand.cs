using System;
using System.Windows.Input;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Commands
{
    /// <summary>
    /// A panel command (not one of the script) that puts the camera it is given into the 3D view,
    /// as the numeric camera editor does with the values typed in.
    /// </summary>
    public class Update3DViewCommand : ICommand
    {
        private readonly ICoreRenderer renderer;

        public Update3DViewCommand(ICoreRenderer renderer)
        {
            this.renderer = renderer;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => parameter is ICameraSettings;

        public void Execute(object parameter)
        {
            if (parameter is ICameraSettings camera)
                renderer.SetCameraSettings(camera, true);
        }
    }
}

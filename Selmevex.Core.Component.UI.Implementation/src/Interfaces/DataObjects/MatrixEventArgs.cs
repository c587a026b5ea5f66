using System;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// The placement a widget was moved to.
    /// </summary>
    public class MatrixEventArgs : EventArgs
    {
        public MatrixEventArgs(Matrix4x4 matrix)
        {
            Matrix = matrix;
        }

        public Matrix4x4 Matrix { get; }
    }
}

// Stand-in for the geometry, colour and runtime parts of the drawing library (Autodesk RealDWG),
// which can't be had here: only the types and members the DWG import (009) calls.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// An origin and three axes; the axes carry the scale.
    /// </summary>
    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
            Zaxis = zAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get; }
    }

    /// <summary>
    /// A placement, kept as the coordinate system it maps the world axes onto.
    /// </summary>
    public struct Matrix3d
    {
        public Matrix3d(CoordinateSystem3d coordinateSystem)
        {
            CoordinateSystem3d = coordinateSystem;
        }

        public CoordinateSystem3d CoordinateSystem3d { get; }
    }

    public class Point3dCollection : List<Point3d>
    {
    }

    public class Int32Collection : List<int>
    {
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer,
        ByColor,
    }

    /// <summary>
    /// An entity's colour: by its layer, or a colour of its own.
    /// </summary>
    public class Color
    {
        private Color(ColorMethod colorMethod, System.Drawing.Color colorValue)
        {
            ColorMethod = colorMethod;
            ColorValue = colorValue;
        }

        public static Color ByLayer { get; } = new Color(ColorMethod.ByLayer, System.Drawing.Color.Empty);

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(ColorMethod.ByColor, System.Drawing.Color.FromArgb(red, green, blue));
        }

        public ColorMethod ColorMethod { get; }

        public System.Drawing.Color ColorValue { get; }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public static class RuntimeSystem
    {
        /// <summary>
        /// Starts the library with the program's host services; a Database needs it. The stand-in
        /// has no messages to localise, so the locale is not used.
        /// </summary>
        public static void Initialize(HostApplicationServices host, int localeId)
        {
            Host = host;
        }

        internal static HostApplicationServices Host { get; private set; }
    }

    /// <summary>
    /// The run-time class of a database object.
    /// </summary>
    public class RXClass
    {
        private readonly Type type;

        internal RXClass(Type type)
        {
            this.type = type;
        }

        public Type GetRuntimeType()
        {
            return type;
        }
    }
}

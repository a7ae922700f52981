/*
 * Represents collision outlines as closed polygons in the XZ plane and tests segment crossings
 * between them. EntityBounds collects points and rebuilds its edge list only after points are
 * added. It also keeps one transformed copy of the edges for the last matrix used, so repeated
 * calls with the same transform do no work.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// A segment between two points; Normal and Intersect use only X and Z and ignore Y.
    /// </summary>
    public struct Line
    {
        public Vector3 p1;
        public Vector3 p2;

        public Line(Vector3 p1, Vector3 p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        public Line(Line l)
        {
            this.p1 = l.p1;
            this.p2 = l.p2;
        }

        public Line(float x1, float z1, float x2, float z2)
        {
            this.p1 = new Vector3(x1, 0.0f, z1);
            this.p2 = new Vector3(x2, 0.0f, z2);
        }

        /// <summary>
        /// Goes from p1 at u=0 to p2 at u=1. Feeding in a parameter returned by Intersect gives the
        /// crossing point.
        /// </summary>
        public Vector3 At(float u)
        {
            return Vector3.Lerp(p1, p2, u);
        }

        /// <summary>
        /// Rotates the direction (dx, dz) to (dz, -dx). For p1=(0,0,0) and p2=(1,0,0) the result is
        /// (0,0,-1).
        /// </summary>
        public Vector3 Normal()
        {
            return Vector3.Normalize(new Vector3(p2.Z - p1.Z, 0.0f, p1.X - p2.X));
        }

        public static Line Transform(Line l, Matrix mat)
        {
            return new Line(Vector3.Transform(l.p1, mat), Vector3.Transform(l.p2, mat));
        }

        /// <summary>
        /// Solves both parametric segment equations at once, with d as the XZ cross product of the
        /// two directions. Example: l1 (0,0)-(2,0) and l2 (1,-1)-(1,1) give d=4, u1=0.5 and u2=0.5.
        /// </summary>
        public static bool Intersect(Line l1, Line l2, out float u1, out float u2)
        {
            float d = (l2.p2.Z - l2.p1.Z) * (l1.p2.X - l1.p1.X) - (l2.p2.X - l2.p1.X) * (l1.p2.Z - l1.p1.Z);
            // Near-parallel segments, including collinear overlaps, count as not crossing.
            if (Math.Abs(d) > 0.0001f)
            {
                u1 = ((l2.p2.X - l2.p1.X) * (l1.p1.Z - l2.p1.Z) - (l2.p2.Z - l2.p1.Z) * (l1.p1.X - l2.p1.X)) / d;
                // Uses an open interval, so touching exactly at an endpoint is not a crossing.
                if (u1 > 0.0f && u1 < 1.0f)
                {
                    u2 = ((l1.p2.X - l1.p1.X) * (l1.p1.Z - l2.p1.Z) - (l1.p2.Z - l1.p1.Z) * (l1.p1.X - l2.p1.X)) / d;
                    if (u2 > 0.0f && u2 < 1.0f)
                    {
                        return true;
                    }
                }
            }
            u1 = 0.0f;
            u2 = 0.0f;
            return false;
        }
    }

    public class EntityBounds
    {
        #region Public data types
        
        public enum BoundsTypeEnum
        {
            Hull,
            Shields,
        }

        #endregion

        #region Private data members

        private BoundsTypeEnum _boundsType = BoundsTypeEnum.Hull;

        private List<Vector3> _boundsPoints = new List<Vector3>();

        private List<Line> _lines = new List<Line>();

        private List<Line> _transLines = new List<Line>();

        private Matrix _trans = Matrix.Identity;

        private bool _linesDirty = false;

        #endregion

        #region Constructors

        public EntityBounds()
        {
           
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Copies only the type and a new list of the points. The dirty flag makes the clone build
        /// its own line caches on first use.
        /// </summary>
        public EntityBounds Clone()
        {
            return new EntityBounds() { _boundsType = _boundsType, _boundsPoints = new List<Vector3>(_boundsPoints), _linesDirty = true };
        }

        #endregion

        #region Public access to bounds data

        public BoundsTypeEnum BoundsType
        {
            get { return _boundsType; }
            set { _boundsType = value; }
        }

        public List<Vector3> BoundsPoints
        {
            get { return _boundsPoints; }
        }

        /// <summary>
        /// Flattens Y to zero. Only this method marks the cached lines for rebuild.
        /// </summary>
        public void AddBoundsPoint(Vector3 v)
        {
            _boundsPoints.Add(new Vector3(v.X, 0.0f, v.Z));
            _linesDirty = true;
        }

        private void UpdateLines()
        {
            if (_linesDirty)
            {
                _lines.Clear();
                _transLines.Clear();
                for (int i = 0; i < _boundsPoints.Count; i++)
                {
                    // Wraps the last point back to the first to close the polygon. A single point
                    // gives one zero-length edge, and no points give no edges.
                    Line l = new Line(_boundsPoints[i], _boundsPoints[(i + 1) % _boundsPoints.Count]);
                    _lines.Add(l);
                    _transLines.Add(l);
                }
                // Resets the matrix because the freshly copied transformed lines are untransformed
                // again.
                _trans = Matrix.Identity;
                _linesDirty = false;
            }
        }

        public List<Line> GetLines()
        {
            UpdateLines();
            return _lines;
        }

        public List<Line> GetTransformedLines(Matrix trans)
        {
            UpdateLines();
            // Compares the matrix exactly. The same list instance is overwritten in place, so a
            // list returned earlier changes when a different matrix is passed.
            if (_trans != trans)
            {
                for (int i = 0; i < _lines.Count; i++)
                {
                    _transLines[i] = Line.Transform(_lines[i], trans);
                }
                _trans = trans;
            }
            return _transLines;
        }

        #endregion
    }
}

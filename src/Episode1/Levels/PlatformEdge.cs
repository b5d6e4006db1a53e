/*
 * Models the top edge of each platform as a horizontal segment and answers nearest-edge queries
 * over a set of them. PlatformEdge computes a segment's endpoints from a platform config's centre
 * and size and measures distances to those endpoints. PlatformEdges collects the edges of a set of
 * tiles once and runs linear scans for the nearest edge above a point or the nearest left or right
 * endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Levels
{
    public class PlatformEdges : IEnumerable<PlatformEdge>
    {
        List<PlatformEdge> edges;
        public PlatformEdges(IEnumerable<PlatformTile> tiles)
        {
            // PlatformEdge is a struct, so the list holds copies taken at construction time.
            this.edges = tiles.Select(tile => tile.edge).ToList();
        }

        /// <summary>
        /// Only the height test of IsOver filters edges, and the nearest endpoint then decides;
        /// ties keep the earlier edge, and if nothing qualifies, edge is left untouched and false
        /// is returned.
        /// </summary>
        public bool NearestOver(Vector2 pos, ref PlatformEdge edge)
        {
            float min = Single.PositiveInfinity;
            foreach (PlatformEdge e in edges)
            {
                if (e.IsOver(pos))
                {
                    if(NearestPredicate(e,pos,ref min))
                        edge = e;
                }
            }
            return min != Single.PositiveInfinity;
        }

        public Vector2 ClosestLeftEdge(Vector2 pos, out float dist)
        {
            return Closest(Left, pos, out dist);
        }

        public Vector2 ClosestRightEdge(Vector2 pos, out float dist)
        {
            return Closest(Right, pos, out dist);
        }

        /// <summary>
        /// With no edges, this returns Vector2.Zero and sets dist to positive infinity; on equal
        /// distances the first edge wins.
        /// </summary>
        private Vector2 Closest(Func<PlatformEdge,Vector2> getter, Vector2 pos, out float dist) 
        {
            Vector2 closest = Vector2.Zero;
            dist = Single.PositiveInfinity;
            float d;
            foreach (PlatformEdge e in edges)
            {
                d = Vector2.Distance(getter(e), pos);
                if (d < dist)
                {
                    closest = getter(e);
                    dist = d;
                }
            }
            return closest;
        }

        private Vector2 Left(PlatformEdge e)
        {
            return e.Left;
        }

        private Vector2 Right(PlatformEdge e)
        {
            return e.Right;
        }

        private bool NearestPredicate(PlatformEdge e, Vector2 pos, ref float min)
        {
            float dist = e.Distance(pos);
            if (dist < min)
            {
                min = dist;
                return true;
            }
            return false;
        }

        #region IEnumerable<PlatformEdge> Members

        public IEnumerator<PlatformEdge> GetEnumerator()
        {
            return edges.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return edges.GetEnumerator();
        }

        #endregion
    }

    public struct PlatformEdge
    {
        public Vector2 Left;
        public Vector2 Right;

        public PlatformEdge(PlatformConfig pc)
        {
            // The translation is treated as the platform centre: at (10,2) with width 4 and height
            // 1, y is 2.5, Left is (8,2.5) and Right is (12,2.5).
            float y = pc.Height / 2 + pc.Transforms.Translation.Y;
            float dx = pc.Width / 2;
            Left = new Vector2(pc.Transforms.Translation.X - dx, y);
            Right = new Vector2(pc.Transforms.Translation.X + dx, y);
        }

        public bool IsOver(Vector2 pos)
        {
            // Compares height only, so a point beside the segment still counts; IsOverDirect
            // additionally requires X strictly between the two ends.
            return pos.Y > Left.Y;
        }

        public bool IsOverDirect(Vector2 pos)
        {
            return pos.Y > Left.Y && pos.X > Left.X && pos.X < Right.X;
        }

        public float Distance(Vector2 pos)
        {
            float distLeft = Vector2.Distance(pos, Left);
            float distRight = Vector2.Distance(pos, Right);
            return Math.Min(distRight, distLeft);
        }

        public float Distance(Vector2 pos,out Vector2 epos)
        {
            float distLeft = Vector2.Distance(pos, Left);
            float distRight = Vector2.Distance(pos, Right);
            // Returns the nearer endpoint through epos, and an exact tie picks Right.
            if (distLeft < distRight)
            {
                epos = Left;
                return distLeft;
            }
            else 
            {
                epos = Right;
                return distRight;
            }
        }

        public float DistanceLeftX(Vector2 pos)
        {
            return Math.Abs(pos.X - Left.X);
        }

        public float DistanceRightX(Vector2 pos)
        {
            return Math.Abs(pos.X - Right.X);
        }

        public static bool operator ==(PlatformEdge pe1, PlatformEdge pe2)
        {
            // Two edges are equal when both endpoints match exactly.
            return pe1.Left == pe2.Left && pe1.Right == pe2.Right;
        }

        public static bool operator !=(PlatformEdge pe1, PlatformEdge pe2)
        {
            return !(pe1 == pe2);
        }
    }
}

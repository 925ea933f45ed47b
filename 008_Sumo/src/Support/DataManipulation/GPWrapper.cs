/*
 * Builds a GDI+ GraphicsPath as a chain of connected segments. Start resets the path and sets the
 * start point, and LineTo, BezierTo and ArcTo each add a piece from the current end point (Last)
 * to a new point, then move the end point there. ArcTo draws its curve as straight lines through
 * LineTo. ClosePath adds a line back to the start when the end differs, and returns the same path
 * object that GetPath returns; the wrapper owns that path and frees it on Dispose.
 */
using System;
using System.Drawing.Drawing2D;

namespace Sumo.Support.DataManipulation {
    internal class GPWrapper : IDisposable {
        SumoGUITools.Support.Vector2D _start;
        SumoGUITools.Support.Vector2D _last;
        GraphicsPath _gp = new GraphicsPath();
        public SumoGUITools.Support.Vector2D Last {
            get {
                return _last;
            }
        }
        public void Start(SumoGUITools.Support.Vector2D start) {
            _gp.Reset();
            _last = _start = start;
        }
        /// <summary>
        /// Returns angle, or angle shifted one full turn toward baseAngle, whichever is nearer to
        /// baseAngle. For example, base 3.0 and angle -3.0 give -3.0 + 6.283 = 3.283, so the arc
        /// turns 0.283 rad rather than about 6.
        /// </summary>
        private float ClosestAngle(float baseAngle, float angle) {
            float angle2;
            if(angle < baseAngle)
                angle2 = angle + (float)Math.PI * 2;
            else
                angle2 = angle - (float)Math.PI * 2;
            if(Math.Abs(angle2 - baseAngle) < Math.Abs(angle - baseAngle))
                return angle2;
            return angle;
        }
        public void ArcTo(SumoGUITools.Support.Vector2D p, SumoGUITools.Support.Vector2D center, int pointCount) {
            SumoGUITools.Support.Vector2D inLast = _last - center;
            SumoGUITools.Support.Vector2D inP = p - center;
            float lenIn = inLast.Length;
            float lenOut = inP.Length;
            float angIn = (float)Math.Atan2(inLast.Y, inLast.X);
            float angOut = (float)Math.Atan2(inP.Y, inP.X);
            angOut = ClosestAngle(angIn, angOut);
            // Each of the pointCount steps turns the vector by an equal, negated share of the
            // angle difference and blends its length from lenIn toward lenOut, so the last step
            // has length lenOut; a pointCount of zero or less adds nothing.
            for(float i = 1.0f; i <= pointCount; ++i) {
                float m = i / pointCount;
                inLast.SetLength(m * lenOut + (1 - m) * lenIn);
                inLast.Rotate(-1.0f / pointCount * (angOut - angIn));
                LineTo(center + inLast);
            }
        }
        public void LineTo(SumoGUITools.Support.Vector2D pos) {
            _gp.AddLine(_last, pos);
            _last = pos;
        }
        public void BezierTo(SumoGUITools.Support.Vector2D c1, SumoGUITools.Support.Vector2D c2, SumoGUITools.Support.Vector2D pos) {
            _gp.AddBezier(_last, c1, c2, pos);
            _last = pos;
        }
        public GraphicsPath ClosePath() {
            if(_last != _start)
                _gp.AddLine(_last, _start);
            return _gp;
        }
        public GraphicsPath GetPath() {
            return _gp;
        }

        public void Dispose() {
            _gp.Dispose();
        }
    }
}

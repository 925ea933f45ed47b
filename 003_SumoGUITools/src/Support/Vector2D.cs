using System;
using System.Drawing;

namespace SumoGUITools.Support
{
    /// <summary>
    /// A mutable struct. Setters, Rotate, Scale and SetLength change only the copy they are called
    /// on.
    /// </summary>
    public struct Vector2D
    {
        float _x;
        float _y;

        /// <summary>
        /// Because these fields are readonly, calling a mutating method on them works on a
        /// temporary copy, so they stay unchanged.
        /// </summary>
        public static readonly Vector2D Null = new Vector2D(0, 0);
        public static readonly Vector2D UnitX= new Vector2D(1, 0);
        public static readonly Vector2D UnitY = new Vector2D(0, 1);

        public const float PI = (float) Math.PI;

        public float X
        {
            get
            {
                return _x;
            }

            set
            {
                _x = value;
            }
        }

        public float Y
        {
            get
            {
                return _y;
            }

            set
            {
                _y = value;
            }
        }

        public float Length
        {
            get
            {
                return (float)Math.Sqrt((X * X) + (Y * Y));
            }
            set
            {
                // A zero vector stays zero because it has no direction. A negative value reverses
                // it. Setting (3,4) to 10 gives (6,8).
                float pom = Length;
                if (pom > 0)
                {
                    X *= value / pom;
                    Y *= value / pom;
                }
            }
        }

        public float LengthSquared
        {
            get
            {
                return (X * X) + (Y * Y);
            }
        }

        public Vector2D(float x, float y)
        {
            _x = x;
            _y = y;
        }
        /// <summary>
        /// Sets the length of this vector.
        /// </summary>
        /// <param name="length">the new length of this vector.</param>
        public void SetLength(float length)
        {
            Length = length;
        }
        /// <summary>
        /// Rotates this vector.
        /// </summary>
        /// <param name="radian">The angle about which the vector will be rotated.</param>
        public void Rotate(float radian)
        {
            float newX, newY;
            float cos, sin;
            // The angle is negated, so Rotate(PI/2) turns (1,0) into (0,-1).
            cos = (float)Math.Cos(-radian);
            sin = (float)Math.Sin(-radian);
            newX = X * cos - Y * sin;
            newY = X * sin + Y * cos;
            X = newX;
            Y = newY;
        }
        /// <summary>
        /// Calculates angle between this vector and given one.
        /// </summary>
        /// <param name="other">Other vector.</param>
        /// <returns>An angle between both vectors in radians.</returns>
        public float Angle(Vector2D other)
        {
            float retVal = 0.0f;
            float sin, cos;
            // Local copy of the vector with the same length as this one
            other.Length = Length;
            // When Y is zero the formulas divide by X, so a zero-length vector yields NaN or
            // infinity.
            if (Y != 0f)
            {
                sin = ((other.Y * X / Y) - other.X) / ((X * X / Y) + Y);
                cos = (other.Y + (other.X * X / Y)) / (Y + (X * X / Y));
            }
            else
            {
                sin = other.Y / X;
                cos = other.X / X;
            }
            retVal = (float)Math.Asin(sin);

            // asin alone only covers -PI/2..PI/2. A negative cos moves the result into the other
            // half-turn, and subtracting 2*PI keeps it within range.
            if (cos < 0)
            {
                retVal = PI - retVal;
                if (sin < 0)
                {
                    retVal -= PI*2;
                }
            }
            retVal = -retVal;
            return retVal;
        }
        /// <summary>
        /// Scales this vector.
        /// </summary>
        public void Scale(float scale)
        {
            _x *= scale;
            _y *= scale;
        }
        /// <summary>
        /// Gets new vector and rotates it 90 degress to the right.
        /// </summary>
        /// <returns>New vector, rotated 90 degrees right.</returns>
        public Vector2D Right()
        {
            // (1,0) gives (0,1). With Y pointing down, as in GDI+, that is a clockwise quarter
            // turn on screen.
            return new Vector2D(-_y, _x);
        }
        /// <summary>
        /// Gets new vector and rotates it 90 degress to the left.
        /// </summary>
        /// <returns>New vector, rotated 90 degrees left.</returns>
        public Vector2D Left()
        {
            return new Vector2D(_y, -_x);
        }

        /// <summary>
        /// Gets angular direction of this vector and target vectors.
        /// </summary>
        /// <param name="a">First target vector.</param>
        /// <param name="b">Second target vector.</param>
        /// <returns>1: counterclockwise, -1: clockwise, 0: colinear.</returns>
        public int AngularDirection(Vector2D a, Vector2D b)
        {
            // With this vector as the origin, a = (1,0) and b = (0,1) give a cross product of -1,
            // which is reported as 1, counterclockwise.
            float crossProduct = (b.X - X) * (a.Y - Y) - (a.X - X) * (b.Y - Y);
            if (crossProduct < 0f)
            {
                return (1); // Counterclockwise
            }
            else if (crossProduct > 0)
            {
                return (-1); // Clockwise
            }
            else
            {
                return (0); // Colinear
            }
        }

        /// <summary>
        /// Checks if this vector is close to another.
        /// </summary>
        /// <param name="target">The compared vector.</param>
        /// <param name="diff">Maximum allowed difference.</param>
        public bool CloseEnough(Vector2D target, float diff)
        {
            // Each axis is tested separately, so the region is a square with inclusive edges. With
            // diff 1, (0,0) and (1,1) count as close.
            if (Math.Abs(_x - target.X) > diff) return false;
            if (Math.Abs(_y - target.Y) > diff) return false;
            return true;
        }
        #region Operator stuff
        public static Vector2D operator +(Vector2D c1, Vector2D c2)
        {
            return new Vector2D(c1.X + c2.X, c1.Y + c2.Y);
        }
        public static Vector2D operator -(Vector2D c1, Vector2D c2)
        {
            return new Vector2D(c1.X - c2.X, c1.Y - c2.Y);
        }
        public static bool operator == (Vector2D c1, Vector2D c2)
        {
            // Both axes are compared exactly, with no tolerance. Use CloseEnough for approximate
            // tests.
            return c1.X == c2.X && c1.Y == c2.Y;
        }

        public static bool operator != (Vector2D c1, Vector2D c2)
        {
            return !(c1.X == c2.X && c1.Y == c2.Y);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Dot product. (1,2)*(3,4) = 11.
        /// </summary>
        public static float operator *(Vector2D c1, Vector2D c2)
        {
            return c1.X * c2.X + c1.Y * c2.Y;
        }

        public static Vector2D operator *(float c1, Vector2D c2)
        {
            return new Vector2D(c1 * c2.X, c1 * c2.Y);
        }

        public static Vector2D operator *(Vector2D c2, float c1)
        {
            return new Vector2D(c1 * c2.X, c1 * c2.Y);
        }

        public static implicit operator PointF (Vector2D d)
        {
            return new PointF(d.X, d.Y);
        }

        public static implicit operator Vector2D (PointF d)
        {
            return new Vector2D(d.X, d.Y);
        }

        public static explicit operator Point (Vector2D d)
        {
            // The cast truncates toward zero: (1.9, -1.9) gives (1, -1).
            return new Point((int)d.X, (int)d.Y);
        }
        public override string ToString()
        {
            // The number format follows the current culture's decimal separator.
            return "(" + X.ToString() + "; " + Y.ToString() + ")";
        }
        #endregion

        public static float DegToRad(float deg)
        {
            return deg * PI / 180;
        }

        public static float RadToDeg(float rad)
        {
            return rad * 180 / PI;
        }
    }
}

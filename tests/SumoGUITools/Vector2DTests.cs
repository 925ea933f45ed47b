/*
 * Checks Vector2D angle, rotation, length, direction, closeness and dot product against worked
 * values.
 */
using SumoGUITools.Support;
using Xunit;

namespace Tests.SumoGUITools
{
    public class Vector2DTests
    {
        [Fact]
        public void AngleGivesBackTheRotationInEveryQuadrant()
        {
            foreach (float a in new[] { Vector2D.PI / 2, 3 * Vector2D.PI / 4, -3 * Vector2D.PI / 4 })
            {
                var v = new Vector2D(2, 0);
                var w = new Vector2D(1, 0);
                w.Rotate(a);
                // Angle is signed, so π/2, 3π/4 and −3π/4 come back unchanged to four decimals.
                Assert.Equal(a, v.Angle(w), 4);
            }
            var up = new Vector2D(0, 1);
            var turned = up;
            turned.Rotate(Vector2D.PI / 2);
            Assert.True(turned.CloseEnough(new Vector2D(1, 0), 1e-5f));
            // up is still (0,1) after turned was rotated, and scaling turned by 3 leaves the angle
            // at π/2.
            Assert.Equal(Vector2D.PI / 2, up.Angle(turned * 3), 4);
        }

        [Fact]
        public void LengthDirectionAndCloseness()
        {
            var v = new Vector2D(3, 4);
            v.SetLength(10);
            // (3,4) has length 5, so length 10 doubles it to (6,8). The zero vector has no
            // direction and stays zero.
            Assert.True(v == new Vector2D(6, 8));
            var zero = Vector2D.Null;
            zero.SetLength(5);
            Assert.True(zero == Vector2D.Null);

            Assert.Equal(1, Vector2D.Null.AngularDirection(Vector2D.UnitX, Vector2D.UnitY));
            Assert.Equal(-1, Vector2D.Null.AngularDirection(Vector2D.UnitY, Vector2D.UnitX));
            Assert.Equal(0, Vector2D.Null.AngularDirection(Vector2D.UnitX, 2 * Vector2D.UnitX));

            Assert.True(Vector2D.Null.CloseEnough(new Vector2D(1, -1), 1));
            // (1,-1) is √2 from the origin yet counts as within 1, so each coordinate is checked
            // on its own with the bound included, and -1.01 falls outside it.
            Assert.False(Vector2D.Null.CloseEnough(new Vector2D(1, -1.01f), 1));
            // The dot product is 1·3 + 2·4 = 11.
            Assert.Equal(11, new Vector2D(1, 2) * new Vector2D(3, 4));
        }
    }
}

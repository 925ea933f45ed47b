/*
 * Records clickable rectangles with a code and flags for hit testing on a drawn surface. The
 * collection keeps a growable array and a live count, and Clear followed by Add reuses the same
 * button objects, overwriting their fields.
 */
using System.Drawing;

namespace SumoGUITools.LightControls
{
    public class RegisteredButton
    {
        public bool Contains(float x, float y)
        {
            // Edges are inclusive, so a point exactly on the right or bottom border counts as
            // inside.
            return Left <= x && Left + Width >= x && Top <= y && Top + Height >= y;
        }

        public string Code;
        public bool Hovered = false;
        public bool Selected = false;
        public float Left;
        public float Top;
        public float Width;
        public float Height;
    }

    public class RegisteredButtonCollection
    {
        /// <summary>
        /// Only entries 0 to Size-1 are current.
        /// </summary>
        public int Size { get; private set; }
        public RegisteredButtonCollection(int size = 10)
        {
            _buttons = new RegisteredButton[size];
        }

        RegisteredButton[] _buttons;

        public void Clear()
        {
            // Keeps the objects in the array so the next Add calls can reuse them; a reference
            // taken before Clear will change when its slot is refilled.
            Size = 0;
        }

        public RegisteredButton this[int ix]
        {
            get
            {
                return _buttons[ix];
            }
        }

        public RegisteredButton GetButtonAtPosition(PointF mpos)
        {
            for (int ix = 0; ix < Size; ix++)
            {
                // Searches in insertion order, so where rectangles overlap, the one added first
                // wins.
                if (_buttons[ix].Contains(mpos.X, mpos.Y)) return _buttons[ix];
            }
            return null;
        }
        public void Add(string code, float left, float top, float width, float height, bool selected = false)
        {
            if (Size >= _buttons.Length)
            {
                // Capacity doubles, for example from 10 to 20, and existing entries are copied
                // into the new array.
                RegisteredButton[] bigger = new RegisteredButton[_buttons.Length * 2];
                for (int ix = 0; ix < _buttons.Length; ix++)
                {
                    bigger[ix] = _buttons[ix];
                }
                _buttons = bigger;
            }
            if (_buttons[Size] == null)
            {
                _buttons[Size] = new RegisteredButton();
            }
            _buttons[Size].Code = code;
            // Reset explicitly because a reused object may still carry the hover state of an
            // earlier registration.
            _buttons[Size].Hovered = false;
            _buttons[Size].Left = left;
            _buttons[Size].Top = top;
            _buttons[Size].Width = width;
            _buttons[Size].Height = height;
            _buttons[Size].Selected = selected;
            Size++;
        }
    }
}

/*
 * A clickable area recorded during painting: an action code, a hit-test rectangle, and hover and
 * selection flags drawn as outlines.
 */
using System.Drawing;

namespace Install
{
	internal class RegisteredButton
	{
		public string Code { get; private set; }
		public bool Hovered { get; set; }
		public bool Selected { get; set; }
		public RectangleF Rectangle { get; private set; }

		public RegisteredButton(string code, float left, float top, float width, float height, bool selected = false)
		{
			Code = code;
			Rectangle = new RectangleF(left, top, width, height);
			Selected = selected;
		}
	}
}

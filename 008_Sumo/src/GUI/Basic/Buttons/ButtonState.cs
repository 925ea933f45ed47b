/*
 * Declares four public button states; Normal has value zero, so it is the default.
 */
namespace Sumo.GUI.Basic.Buttons
{
	public enum ButtonState
	{
		Normal,
        Pressed,
        PressedLeft,
        Hover
	}
}

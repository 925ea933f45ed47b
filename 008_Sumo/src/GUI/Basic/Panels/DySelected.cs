/*
 * Five display selection states; Normal has value zero and is the default.
 */
using Sumo.Support.DataManipulation;


namespace Sumo.GUI.Basic.Panels
{
	enum DySelected { Normal, Selected, Blinking, Hovered, Disabled}
}

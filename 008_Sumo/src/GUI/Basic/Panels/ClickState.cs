/*
 * Five panel click states; None has value zero and is the default.
 */
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
    enum ClickState { None, Click, Drag, LeftButton, RightButton }
}

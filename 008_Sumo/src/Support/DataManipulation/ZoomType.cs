/*
 * Zoom anchor choices; TopLeftCorner has value zero and is the default.
 */
namespace Sumo.Support.DataManipulation
{
    enum ZoomType { TopLeftCorner, MousePosition }
}

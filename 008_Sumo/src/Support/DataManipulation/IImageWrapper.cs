/*
 * Image contract that exposes its width and height and draws within a maximum width and height at
 * x, y.
 */
using System.Drawing;
using Bitmap = System.Drawing.Image;



namespace Sumo.Support.DataManipulation
{
    interface IImageWrapper
    {
        void DrawImage(Graphics gr, float x, float y, float maxw, float maxh);
        float Height { get; }
        float Width { get; }
    }
}

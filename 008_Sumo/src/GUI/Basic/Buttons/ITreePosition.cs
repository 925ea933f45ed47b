/*
 * Describes a node in a tree that can be walked both ways, through its child list and its single
 * parent, and that gives an image and a text for showing it.
 */
using System.Collections.Generic;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Buttons
{
    interface ITreePosition
    {
        List<ITreePosition> GetChildren();
        ITreePosition GetParent();
        IImageWrapper GetImage();
        string GetText();
    }
}

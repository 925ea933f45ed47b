/*
 * Pairs a ProcessCodeInfo and a file path with an image loaded once from that path in the
 * constructor; setting Path or ProcessCodeInfo later does not reload the image.
 */
using System;
using System.Drawing;
using SumoGUITools.Support;
using AlriBex.Support;

namespace Sumo.Support.DataManipulation {
    class ImageWithSource {
        public Image Image { get; set; }
        public ProcessCodeInfo ProcessCodeInfo { get; set; }
        public String Path { get; set; }

        public ImageWithSource(ProcessCodeInfo pci, string im) {
            ProcessCodeInfo = pci;
            Path = im;
            Image = SumoGUIFileHandler.ImageFromFile(Path);
        }

    }
}

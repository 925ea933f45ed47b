/*
 * Two IImageWrapper implementations draw content scaled to fit a maxw by maxh box: one draws a
 * plain image from the top-left corner, the other paints a process unit around the box centre.
 */
using Sumo.Logic.Plants;
using System;
using System.Drawing;


namespace Sumo.Support.DataManipulation {
	class ImageWrapper : IImageWrapper {
		private Image _image;

		public ImageWrapper(Image image) {
			_image = image;
		}

		public void DrawImage(Graphics gr, float x, float y, float maxw, float maxh) {
			// One scale for both sides keeps the aspect ratio; a 200×100 image in a 100×100 box
			// gets min(0.5, 1) = 0.5 and draws at 100×50.
			float scale = Math.Min(maxw / Width, maxh / Height);

			gr.DrawImage(ImageCache.GetBitmap("imagewrapper", _image, Width * scale, Height * scale), x, y);
		}

		public float Width {
			get { return _image.Width; }
		}

		public float Height {
			get { return _image.Height; }
		}
	}

	class ProcUnitSmallImageWrapper : IImageWrapper {
		private ProcUnit _pu;

		public ProcUnitSmallImageWrapper(ProcUnit pu) {
			_pu = pu;
		}

		public void DrawImage(Graphics gr, float x, float y, float maxw, float maxh) {
			ProcUnit.PUPaintOptions puoptions = ProcUnit.PUPaintOptions.Envless;
			if (!_pu.IsWorking()) {
				puoptions |= ProcUnit.PUPaintOptions.Errorous;
			}
			// A wide unit fills the width and shrinks its height: a 40×20 unit in an 80×80 box
			// gives ratio 2 and height 40.
			if (_pu.Width >= _pu.Height) {
				float decremented_maxh = maxw*_pu.Height/_pu.Width;
				float decrementRatio = maxw/_pu.Width;
				_pu.PaintRec(gr, x + maxw/2f, y + maxh/2f, maxw, decremented_maxh, decrementRatio, puoptions);
			}
			else {
				// The ratio is taken from the side that fills its limit, here the height.
				float decrementRatio = maxh/_pu.Height;
				float decremented_maxw = maxh*_pu.Width/ _pu.Height;
				_pu.PaintRec(gr, x + maxw/2f, y + maxh/2f, decremented_maxw, maxh, decrementRatio, puoptions);
			}
		}

		public float Width {
			get { return _pu.Width; }
		}

		public float Height {
			get { return _pu.Height; }
		}
	}
}

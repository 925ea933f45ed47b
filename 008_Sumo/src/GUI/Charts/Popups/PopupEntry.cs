/*
 * Holds one row drawn by Popup.Paint, which keeps rows with a non-empty name in FullValues.
 */
namespace Sumo.GUI.Charts.Popups
	{
	class PopupEntry
		{
		public string Name
			{
			set;
			get;
			}

		/// <summary>
		/// For array variables this holds each cell's formatted value, joined with "; ".
		/// </summary>
		public string FullValue
			{
			set;
			get;
			}

		public string Unit
			{
			set;
			get;
			}

		public float Top
			{
			set;
			get;
			}

		public float Bottom
			{
			set;
			get;
			}

		public string SumoName
			{
			get;
			set;
			}

		public int Decimals
			{
			get;
			set;
			}
		}
	}

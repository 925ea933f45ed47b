/*
 * Holds application-wide GUI options and shared drawing resources as static fields grouped in
 * nested static classes: zoom and popup options, colors, pens, brushes and cell styles. Many
 * colors are blended from MainTCColors.BaseColor with DConv.ColorBetweenPercent, and each derived
 * value is computed once when its class initializes, so changing BaseColor later does not recolor
 * them. Pens and brushes are single shared objects, so changing one affects every drawer that uses
 * it. Constants.DPI.DPICheck sets DPIScale and then calls ScaleToDPI, which rewrites several pen
 * widths.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using SumoGUITools.LightControls;
using SumoGUITools.Support;
using AlriBex.Support;
using Sumo.Support.Conversion;
using System.Windows.Forms;

namespace Sumo.Support.DataManipulation
{
	/// <summary>
	/// Summary description for SumoSettings.
	/// </summary>
	static class SumoSettings
	{
		public static class GUISettings
		{
			public static ZoomType ZoomType = ZoomType.MousePosition;
			public static float ZoomStep = 0.01F;
			public static float MouseWheelMultiplier=1F/12F;				// Multiplier for mouse wheel
			public static int PopupDelay=500;                                   // ms to wait before popup.
			public static bool PullExamples=false;								// The "autopull" example option
			/// <summary>
			/// Starts null; nothing in this class assigns it, so readers must handle null until it
			/// is set.
			/// </summary>
			public static DPIHandler DPIHandler=null;

            public static bool DebugBreakpoint = false;

			/// <summary>
			/// Private, so within this class only the VariableIdentifier setter writes it, which
			/// keeps the change event in step with the value.
			/// </summary>
			private static VarIdentifier_e _variableIdentifier=VarIdentifier_e.Name;

			/// <summary>
			/// Raised with a null sender and null arguments after VariableIdentifier takes a
			/// different value.
			/// </summary>
			public static AlriBex.Support.Event VariableIdentifierChanged=new Event(true);
			public static VarIdentifier_e  VariableIdentifier
			{
				get 
				{
					return _variableIdentifier;
				}
				set
				{
					// Assigning the current value again is ignored, so handlers are not notified
					// of repeat assignments.
					if(_variableIdentifier!=value)
					{
						// The field is updated before the event fires so that handlers reading
						// VariableIdentifier see the new value.
						_variableIdentifier=value;
						VariableIdentifierChanged.Invoke(null,null);
					}
				}
			}

			/// <summary>
			/// Sets pen widths from Constants.DPI.DPIScale: connector pens get 2 per scale unit and
			/// button pens 1.25, so at a scale of 1.5 they become 3 and 1.875. It must run after
			/// DPIScale is set, as DPICheck does. The ResizablePen and other pens are not scaled.
			/// </summary>
			public static void ScaleToDPI()
			{
				// Touching EquationColors runs its static constructor first, so the pens exist;
				// this replaces their initial width of 3.0, making them thinner at scale 1.
				EquationColors.Pen_Connector.Width=Constants.DPI.DPIScale*2F;
				EquationColors.Pen_ConnectorMarkable.Width=Constants.DPI.DPIScale*2F;
				// Button pens are created with width 1 (color-only Pen constructor); at scale 1
				// this makes them 1.25.
				ButtonColors.Pen_Normal.Width=Constants.DPI.DPIScale*1.25F;
				ButtonColors.Pen_Pressed.Width=Constants.DPI.DPIScale*1.25F;
			}
		}

		/// <summary>
		/// Other classes copy these colors when they initialize; Color is a struct, so reassigning
		/// a Palette color later does not change colors already taken from it.
		/// </summary>
		public static class Palette
		{
			public static Color LightBlue=Color.LightBlue;
			public static Color Blue=Color.Blue;
			public static Color DarkBlue=Color.DarkBlue;
		}

		public static class CommonColors
		{
			public static Color Col_Back=Color.White;
			public static Color Col_Black=Color.Black;
			public static Color Col_Hover=Palette.LightBlue;                // Less intense mouse hover for connection tool...
			/// <summary>
			/// Same RGB as the third color of MessagePaneColors.Style_Error.
			/// </summary>
			public static Color Col_Error=Color.FromArgb(233,161,164);
			public static Color Col_GrayTextbox=Color.Gray;
			public static Color Col_Transparent=Color.Transparent;
			
			/// <summary>
			/// Static initializers run in textual order, so Col_Black and Col_Back are set before
			/// these objects are built; changing the Col_ fields afterwards does not recolor them.
			/// </summary>
			public static Pen Pen_Black=new Pen(Col_Black);
			public static SolidBrush Br_Back=new SolidBrush(Col_Back);
			public static SolidBrush Br_Black=new SolidBrush(Col_Black);
			public static SolidBrush Common_Brush=new SolidBrush(Color.Black);
		}

		public static class ModelOptionColors
		{
			public static Color Col_Normal=Color.Black;
			public static Color Col_Inactive=Color.Gray;
			public static Color Col_Selected=Palette.Blue;
		}
		
		public static class DrawingBoardColors
		{
			public static SolidBrush Br_PipeBitmapZeroed=new SolidBrush(Color.Black);
			public static SolidBrush Br_IncodeName=new SolidBrush(Color.Navy);
			public static SolidBrush Br_GUIName=new SolidBrush(Color.Black);
			/// <summary>
			/// Alpha 16 of 255 gives black at about 6 percent opacity.
			/// </summary>
			public static SolidBrush Br_Demo=new SolidBrush(Color.FromArgb(16,Color.Black));
			public static Pen ResizablePen_NotWorking=new Pen(Color.Red,3.0F);
			public static Pen ResizablePen_Search=new Pen(Color.Red,5.0F);
			public static Pen Pen_Selection=new Pen(Color.Red);
		}
		
		public static class ButtonColors
		{
			/// <summary>
			/// Reading MainTCColors here forces it to initialize first; the blend percents are 10
			/// for normal, 20 for hover and 30 for pressed.
			/// </summary>
			public static Color Col_Normal=DConv.ColorBetweenPercent(Color.White,MainTCColors.BaseColor,10);
			public static Color Col_Pressed=DConv.ColorBetweenPercent(Color.White,MainTCColors.BaseColor,30);
			/// <summary>
			/// Holds the same value as Col_Normal, copied at initialization.
			/// </summary>
			public static Color Col_PressedLeft=Col_Normal;
			public static Color Col_Hover=DConv.ColorBetweenPercent(Color.White,MainTCColors.BaseColor,20);

			/// <summary>
			/// Brushes capture the colors above once; later color changes do not reach them.
			/// </summary>
			public static SolidBrush Br_Normal=new SolidBrush(Col_Normal);
			public static SolidBrush Br_Pressed=new SolidBrush(Col_Pressed);
			public static SolidBrush Br_PressedLeft=new SolidBrush(Col_PressedLeft);
			public static SolidBrush Br_Hover=new SolidBrush(Col_Hover);
			
			/// <summary>
			/// Widths start at 1 and are rewritten by ScaleToDPI.
			/// </summary>
			public static Pen Pen_Normal=new Pen(Color.White);
			public static Pen Pen_Pressed=new Pen(Color.Gray);
		}

		public static class CategoryViewerColors
		{
			public static Pen Pen_ClosedCategory=new Pen(Color.FromArgb(153,153,153));

			public static SolidBrush Br_SelectedBack=new SolidBrush(Palette.LightBlue);
			public static SolidBrush Br_MultipleSelectedBack=new SolidBrush(Color.LightGray);
		}

		public static class EquationColors
		{
			/// <summary>
			/// Assigned in the static constructor below, so all of these exist before any member is
			/// read.
			/// </summary>
			public static Pen Pen_DropZone;
			public static Pen Pen_InactiveDropZone;
			public static Pen Pen_Division;
			public static Pen Pen_Connector;
			public static Pen Pen_ConnectorMarkable;

			public static SolidBrush Br_DropZoneText;
			public static SolidBrush Br_InactiveDropZoneText;

			static EquationColors()
			{
				Pen_DropZone=new Pen(Color.Red);
				Pen_InactiveDropZone=new Pen(Color.Gray);
				Pen_Division=new Pen(Color.Black,3.0F);
				Pen_Connector=new Pen(Color.Black,3.0F);
				Pen_ConnectorMarkable=new Pen(Palette.Blue,3.0F);

				Br_DropZoneText=new SolidBrush(Color.Black);
				Br_InactiveDropZoneText=new SolidBrush(Color.Gray);

				// Dash lengths are multiples of the pen width: at width 1 this draws 5-unit dashes
				// with 5-unit gaps.
				Pen_DropZone.DashStyle=DashStyle.Dash;
				Pen_DropZone.DashPattern=new float[]{5,5};
				Pen_InactiveDropZone.DashStyle=DashStyle.Dash;
				Pen_InactiveDropZone.DashPattern=new float[]{5,5};
				
				Pen_Division.StartCap=LineCap.Round;
				Pen_Division.EndCap=LineCap.Round;

				// Dash 4, gap 2 times the width: at width 3 that is 12 and 6, and after ScaleToDPI
				// at scale 1 (width 2) it is 8 and 4. Pen_ConnectorMarkable stays solid.
				Pen_Connector.DashStyle=DashStyle.Dash;
				Pen_Connector.DashPattern=new float[] {4,2};
			}
		}
		
		public static class PanelColors 
		{
			public static SolidBrush Br_ITCPageDisabled = new SolidBrush(Color.LightGray);
			public static SolidBrush Br_ArrowClick=new SolidBrush(Palette.Blue);
			public static Pen Pen_DragPen=new Pen(Color.Black,3.0F);
		}
		
		public static class MainTCColors
		{
			/// <summary>
			/// Seed for the blended colors here and in ButtonColors and TableColors.
			/// </summary>
			public static Color BaseColor=Color.FromArgb(15,127,109);
			public static Color TitleBackTop=Color.White;
			public static Color TitleBackBottom=Color.LightGray;
			public static Color ButtonBackTop=DConv.ColorBetweenPercent(Color.White,BaseColor, 0);
			public static Color ButtonBackBottom=DConv.ColorBetweenPercent(Color.White,BaseColor,35);
			public static Color ButtonBorder=Color.Gray;
			public static Color ButtonText=Color.Gray;
			public static Color SelectedButtonBackTop=DConv.ColorBetweenPercent(Color.White,BaseColor, 50);
			/// <summary>
			/// Unlike the other blends, this one runs from BaseColor toward black rather than from
			/// white.
			/// </summary>
			public static Color SelectedButtonBackBottom=DConv.ColorBetweenPercent(BaseColor,Color.Black,50);
			public static Color SelectedButtonBorder=DConv.ColorBetweenPercent(BaseColor,Color.Black,30);
			public static Color SelectedButtonText=Color.White;
			public static Color DisabledButtonBackTop=Color.FromArgb(211,211,211);
			public static Color DisabledButtonBackBottom=Color.FromArgb(190,190,190);
			public static Color DisabledButtonBorder=Color.Gray;
			public static Color DisabledButtonText=Color.Gray;
			public static Color BlinkingButtonBackTop=Color.FromArgb(207,137,69);
			public static Color BlinkingButtonBackBottom=Color.FromArgb(171,86,59);
			public static Color BlinkingButtonBorder=Color.Gray;
			public static Color BlinkingButtonText=Color.White;
			/// <summary>
			/// Blends each normal button color with its selected counterpart at 10 percent; it
			/// reads fields declared above, which textual initializer order guarantees are set.
			/// </summary>
			public static Color HoveredButtonBackBottom=DConv.ColorBetweenPercent(ButtonBackBottom,SelectedButtonBackBottom,10);
			public static Color HoveredButtonBackTop=DConv.ColorBetweenPercent(ButtonBackTop,SelectedButtonBackTop,10);
			public static Color HoveredButtonBorder=DConv.ColorBetweenPercent(ButtonBorder,SelectedButtonBorder,10);
			public static Color HoveredButtonText=ButtonText;
			/// <summary>
			/// Copies ButtonBackBottom's value at initialization.
			/// </summary>
			public static Color BackColorTop=ButtonBackBottom;
			public static Color BackColorBottom=DConv.ColorBetweenPercent(Color.White,BaseColor,5);
		}

		public static class ScrollbarColors 
		{
			public static SolidBrush Br_Thumb;
			public static Pen Pen_Arrow;
			public static Color Col_Back;

			static ScrollbarColors()
			{
				Br_Thumb=new SolidBrush(Color.FromArgb(205,205,205));
				Pen_Arrow=new Pen(Color.FromArgb(96,96,96),3F);
				Col_Back=Color.FromArgb(240,240,240);

				// Only the start cap is square; the end cap keeps the Pen default.
				Pen_Arrow.StartCap=LineCap.Square;
			}
		}

		public static class TableColors 
		{
			/// <summary>
			/// Selection colors equal the normal ones, so selecting a disabled cell shows no
			/// highlight.
			/// </summary>
			public static DataGridViewCellStyle Style_Disabled=new DataGridViewCellStyle
			{
				BackColor=Color.FromArgb(240,240,240),
				SelectionBackColor=Color.FromArgb(240,240,240),
				ForeColor=Color.Black,
				SelectionForeColor=Color.Black
			};

			/// <summary>
			/// Same two yellows as MessagePaneColors.Style_Warning.
			/// </summary>
			public static DataGridViewCellStyle Style_Controlled=new DataGridViewCellStyle
			{
				BackColor=Color.FromArgb(255,255,192),
				SelectionBackColor=Color.FromArgb(255,255,128),
				ForeColor=Color.Black,
				SelectionForeColor=Color.Black
			};
			public static DataGridViewCellStyle Style_Normal=new DataGridViewCellStyle
			{
				BackColor=Color.FromArgb(255,255,255),
				SelectionBackColor=DConv.ColorBetweenPercent(Color.White,SumoSettings.MainTCColors.BaseColor,20),
				ForeColor=Color.Black,
				SelectionForeColor=Color.Black
			};
		}

		public static class MessagePaneColors
		{
			/// <summary>
			/// One StringFormat shared by all five styles below.
			/// </summary>
			private static StringFormat LeftAligned;

			public static CellStyle Style_Info;
			public static CellStyle Style_Fix;
			public static CellStyle Style_Error;
			public static CellStyle Style_Warning;
			public static CellStyle Style_Main;

			static MessagePaneColors()
			{
				LeftAligned=new StringFormat();

				Style_Info=new CellStyle(Color.FromArgb(192,192,255),Color.Black,Color.FromArgb(128,128,255),Color.Black,LeftAligned);
				Style_Fix=new CellStyle(Color.FromArgb(192,255,192),Color.Black,Color.FromArgb(128,255,128),Color.Black,LeftAligned);
				Style_Error=new CellStyle(Color.FromArgb(240,190,192),Color.Black,Color.FromArgb(233,161,164),Color.Black,LeftAligned);
				Style_Warning=new CellStyle(Color.FromArgb(255,255,192),Color.Black,Color.FromArgb(255,255,128),Color.Black,LeftAligned);
				// Uses the same colors as Style_Fix.
				Style_Main=new CellStyle(Color.FromArgb(192,255,192),Color.Black,Color.FromArgb(128,255,128),Color.Black,LeftAligned);

				// These settings are applied after the styles were constructed with LeftAligned.
				LeftAligned.Alignment=StringAlignment.Near;
				LeftAligned.LineAlignment=StringAlignment.Center;
				// The |= adds NoWrap while keeping any flags already set.
				LeftAligned.FormatFlags|=StringFormatFlags.NoWrap;
			}
		}

		public static class WorkingTableSettings 
		{
			public static bool PipeLabelVisible = true;
			public static bool UnitLabelVisible = true;
			public static bool ShowPipeNames = false;
			public static bool ShowProcUnitNames = true;
			public static bool ShowConnCircles = false;
			public static bool UseEMFImages = false;
		
		}

		public static class SankeySettings
		{
			public static float SankeyPipeMaxWidth = 20;
			public static Color SankeyPipeColor=Color.FromArgb(250,216,107);
			public static Color SankeyPipeBorder=Color.FromArgb(247,190,9);
			public static Color SankeyPUArrowColor=Color.FromArgb(187,21,87);
		}
		
		/// <summary>
		/// Name is 0, which is also the initial value of _variableIdentifier.
		/// </summary>
		public enum VarIdentifier_e
		{
			Name,
			Symbol
		};
	}
}

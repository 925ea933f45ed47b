using System.Collections.Generic;
using System.Drawing;

namespace Install.Pages
{
	/// <summary>
	/// One wizard page. Init gets a null form while a config is replayed, and sets the page's
	/// config and next state; Paint draws the page and registers its buttons.
	/// </summary>
	interface IPage
	{
		void Init(Form1 form, StateInfo info, string config);
		void Paint(Graphics gr, List<RegisteredButton> buttons);
		void ButtonPress(RegisteredButton button);
	}
}

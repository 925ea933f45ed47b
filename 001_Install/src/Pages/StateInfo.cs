/*
 * Carries wizard state between pages: the current and next page, the page's chosen option text
 * (also returned by ToString), and whether timed repaints run.
 */
namespace Install.Pages
{
	class StateInfo
	{
		public IPage NextState 
		{
			get;
			set;
		}
		public IPage State
		{
			get;
			set;
		}
		public string Config
		{
			get;
			set;
		}

		public bool TimedRefreshes
		{
			get;
			set;
		}

		public StateInfo(IPage page)
		{
			State = page;
		}

		public override string ToString()
		{
			return Config;
		}
	}
}

/*
 * Negate swaps True and False and returns any other check state unchanged.
 */
namespace SumoGUITools.Controls
{
    public static class SumoCheckStateExtender
    {

        public static SumoCheckState Negate(this SumoCheckState s)
        {
            switch (s)
            {
                case SumoCheckState.True: return SumoCheckState.False;
                case SumoCheckState.False: return SumoCheckState.True;
                default: return s;
            }
        }
    }
}

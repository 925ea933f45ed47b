/*
 * A piece of equation text, optionally linked to a variable, that draws itself with a value on a
 * second line and registers its rectangle for hit testing. SumoXML.AddText shares one instance per
 * distinct string, and Size is measured on the first Paint and then reused.
 */
using System.Windows.Forms;
using System.Drawing;

namespace SumoXMLDebugger
{
    class SumoTextEntry
    {
        public string Text;
        public SumoVariable Variable;
        public SizeF Size = SizeF.Empty;
        public SumoTextEntry(string text, SumoVariable var)
        {
            Text = text;
            Variable = var;
        }
        /// <summary>
        /// Returns the x where the next entry starts. Entries outside the visible band fromy..toy
        /// are not drawn but still advance x, and only drawn linked entries are registered in reg.
        /// The shared brush is recoloured in place: red for the selected variable, otherwise by
        /// role, gray for unlinked text.
        /// </summary>
        public float Paint(Graphics gr, Font font, SolidBrush brush, float x, float y, SumoXML reg, SumoVariable selection, int fromy, int toy, string value)
        {
            
            string text = Text+"\n"+value;            
            if (Size == SizeF.Empty)
            {                
                Size = gr.MeasureString(text, font);
            }
            if (fromy > y + Size.Height || y > toy)
            {
                return x + Size.Width;
            }

            if (Variable != null)
            {
                reg.Register(new RectangleF(x, y, Size.Width, Size.Height), Variable);
                if (selection == Variable)
                {
                    brush.Color = Color.Red;
                }
                else
                {
                    
                    switch (Variable.Role)
                    {
                        case "Parameter": brush.Color = Color.Green; break;
                        case "SystemParameter": brush.Color = Color.YellowGreen; break;
                        case "StateVariable": brush.Color = Color.Blue; break;
                        case "Derivative": brush.Color = Color.Purple; break;
                        case "MISSING": brush.Color = Color.HotPink; break;
                        default: brush.Color = Color.Black; break;

                    }                    
                }
            }
            else
            {
                brush.Color = Color.Gray;
            }
            
            gr.DrawString(text, font, brush, x, y);
            return x + Size.Width;
        }

        static bool isParameterRole(string role)
        {
            return role == "Parameter" || role == "SystemParameter" || role == "Dimension";
        }
    }
}

/*
 * Plays a small sumo mini-game on a WinForms control. The player's figure is pulled toward the
 * mouse and a computer opponent steers toward the centre or the player; whoever's centre leaves
 * the shrinking ring first loses. A 15 ms timer moves, damps and collides the figures, decides the
 * outcome and repaints. Mouse handlers set the target point and start rounds, and Paint draws
 * everything centred at the scale Resize computes. gameresult holds the round state: 8 before the
 * first round, 0 during play, ±1 just after a win or loss, and ±2 once the figures rest and the
 * winner walks back to the centre.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SumoGUITools.Support;
using System.Drawing.Text;

namespace Sumo.TheSumoGame
{
    class TheSumoPanel : UserControl
    {
        /// <summary>
        /// Opponent steering strength. It is multiplied by diffinc after each win and divided by it
        /// after each loss.
        /// </summary>
        float difficulty = 0.7f;
        float diffinc = 1.1f;
        Color pcolor = Color.FromArgb(20, 38, 124);
        Color ocolor = Color.FromArgb(134, 22, 26);

        const float acc = 0.001f;
        /// <summary>
        /// Per-tick damping: a figure left unsteered keeps about 13 percent of its speed after 100
        /// ticks (0.98^100).
        /// </summary>
        const float dec = 0.98f;
        const float extrapush = 2;
        const float innercircle = 40;
        const float circleclosing = 0.3f;
        const int playerradius = 20;
        /// <summary>
        /// Game coordinates are centred on the ring; gamesize is half the span shown across the
        /// panel's shorter side.
        /// </summary>
        const float gamesize = innercircle * 5;
        int gameresult = 8;
        int level = 1;
        float scale = 1;

        Bitmap pimage;
        Bitmap oimage;

        int maxlevel = 1;
        int maxscore = 0;
        int maxscorelevel = 1;

        void TheSumoPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Converts pixels into game units around the centre, so the player steers toward the
            // cursor.
            mpos.X = (e.X - Width * 0.5f) / scale;
            mpos.Y = (e.Y - Height * 0.5f) / scale;
        }

        void TheSumoPanel_MouseClick(object sender, MouseEventArgs e)
        {
            mpos.X = (e.X - Width * 0.5f) / scale;
            mpos.Y = (e.Y - Height * 0.5f) / scale;

            // Only a click within 2 * playerradius = 40 units of the centre counts.
            if (mpos.X * mpos.X + mpos.Y * mpos.Y > playerradius * playerradius * 4) return;


            // A click during settling applies the level change at once and skips the rest of that
            // phase.
            if (gameresult == 1 || gameresult == -1)
            {
                level += gameresult;
                if (level > maxlevel) maxlevel = level;
                gameresult *= 2;
            }
            // Only states 8 and ±2 reach the reset; a click during play returns here.
            if (gameresult == 2) difficulty *= diffinc;
            else if (gameresult == -2) difficulty /= diffinc;
            else if (gameresult == 8) { }
            else return;

            player.Pos = Vector2D.Null;
            player.Velocity = Vector2D.Null;
            // Places the opponent 220 units out at a random angle, inside the starting ring of
            // gamesize * 1.2 = 240.
            opponent.Pos = -innercircle * 5.5f * Vector2D.UnitX;
            opponent.Pos.Rotate((float)(rnd.NextDouble() * Math.PI * 2));
            opponent.Velocity = Vector2D.Null;

            circlesize = gamesize * 1.2f;

            gameresult = 0;
            collisions = 0;
            // 120 ticks, nominally 1.8 s: the ring holds, the opponent is neither steered nor
            // drawn, and no collision or outcome is checked.
            peaceTime = 2 * 60;
            tm.Start();
        }

        int collisions = 0;
        int peaceTime = 0;
        private void tm_Tick(object sender, EventArgs e)
        {
            if (peaceTime > 0) peaceTime--;
            else if (gameresult == 0)
            {
                // Shrinks 0.3 units per tick from 240 down to innercircle, about 667 ticks.
                if (circlesize > innercircle)
                {
                    circlesize -= circleclosing;
                }
                else
                {
                    circlesize = innercircle;
                }
            }


            float allradius = player.Radius + opponent.Radius;
            player.Pos += player.Velocity;
            opponent.Pos += opponent.Velocity;


            if (gameresult == 0)
            {
                var play = mpos - player.Pos;
                // Acceleration proportional to the distance to the cursor, like a spring; damping
                // below keeps it from oscillating forever.
                player.Velocity += acc * play;
                if (peaceTime == 0)
                {
                    // A player closer to the centre makes the opponent head for the centre;
                    // otherwise it chases the player, with gain scaled by difficulty.
                    if (player.Pos.Length <= opponent.Pos.Length)
                    {
                        opponent.Velocity -= difficulty * acc * (opponent.Pos);
                    }
                    else
                    {
                        opponent.Velocity += difficulty * acc * (player.Pos - opponent.Pos);
                    }
                }
            }
            else if (gameresult == 2)
            {
                // After a win only the player is pulled home; after a loss only the opponent.
                player.Velocity -= acc * player.Pos;

            }
            else if (gameresult == -2)
            {
                opponent.Velocity -= acc * opponent.Pos;
            }

            player.Velocity *= dec;
            opponent.Velocity *= dec;

            if (peaceTime > 0)
            {
                Refresh();
                return;
            }

            // Once both figures have almost stopped, the level moves by gameresult and the state
            // doubles to ±2.
            if ((gameresult == 1 || gameresult == -1) && player.Velocity.Length + opponent.Velocity.Length < 0.05f)
            {
                level += gameresult;
                if (level > maxlevel) maxlevel = level;
                gameresult *= 2;
            }
            else if (gameresult == 2 && player.Pos.Length < 1f && player.Velocity.Length < 0.05f)
            {
                // The winner is back at the centre: the loser is parked off-screen and the timer
                // stops, which Paint reads as no round running.
                opponent.Pos.X = -10000;//far away
                player.Pos = Vector2D.Null;
                tm.Stop();
            }
            else if (gameresult == -2 && opponent.Pos.Length < 1f && opponent.Velocity.Length < 0.05f)
            {
                player.Pos.X = -10000;//far away
                opponent.Pos = Vector2D.Null;
                tm.Stop();
            }

            var dist = opponent.Pos - player.Pos;
            if (dist.Length <= allradius)//collision
            {
                collisions++;
                // Separates overlapping figures so they just touch at a point dividing the centre
                // line in proportion to their radii.
                var intersection = player.Pos + (player.Radius / allradius) * dist;
                dist.SetLength(1);
                player.Pos = intersection - player.Radius * dist;
                opponent.Pos = intersection + opponent.Radius * dist;

                // Both velocities are transformed using the contact angle, their first components
                // exchanged with extrapush added to the player's and taken from the opponent's,
                // then transformed back.
                var angle = Vector2D.UnitX.Angle(dist);

                var vpl = player.Velocity.Length;
                var vol = opponent.Velocity.Length;
                var npl = new Vector2D(
                    (float)(-player.Velocity.X * Math.Cos(angle) + player.Velocity.Y * Math.Sin(angle)),
                    (float)(player.Velocity.X * Math.Sin(angle) - player.Velocity.Y * Math.Cos(angle)));

                var nol = new Vector2D(
                    (float)(-opponent.Velocity.X * Math.Cos(angle) + opponent.Velocity.Y * Math.Sin(angle)),
                    (float)(opponent.Velocity.X * Math.Sin(angle) - opponent.Velocity.Y * Math.Cos(angle)));

                vpl = npl.X; npl.X = nol.X + extrapush; nol.X = vpl - extrapush;

                vpl = npl.Length;
                vol = nol.Length;
                player.Velocity = new Vector2D(
                    -(float)(npl.X * Math.Cos(-angle) + npl.Y * Math.Sin(-angle)),
                    -(float)(npl.X * Math.Sin(-angle) + npl.Y * Math.Cos(-angle)));
                opponent.Velocity = new Vector2D(
                    -(float)(nol.X * Math.Cos(-angle) + nol.Y * Math.Sin(-angle)),
                    -(float)(nol.X * Math.Sin(-angle) + nol.Y * Math.Cos(-angle)));
            }

            if (gameresult == 0)
            {
                // The player is tested first, so if both leave on the same tick the round is lost.
                if (player.Pos.Length > circlesize)
                {
                    gameresult = -1;
                }
                else if (opponent.Pos.Length > circlesize)
                {
                    gameresult = 1;
                    // Score grows as the ring shrinks: at difficulty 0.7 with the ring at 140, it
                    // is 0.7 * (240 − 140) = 70.
                    int score = (int)(difficulty * (gamesize * 1.2f - circlesize));
                    if (maxscore < score)
                    {
                        maxscore = score;
                        maxscorelevel = level;
                    }
                }
            }
            Refresh();
        }



        void TheSumoPanel_Resize(object sender, EventArgs e)
        {
            // Resize can fire before the constructor has built the timer and figures.
            if (tm == null || opponent == null) return;
            if (Width < playerradius || Height < playerradius) return;
            // Fits 400 game units across the shorter side; a 600 px tall landscape panel gets
            // scale 1.5.
            if (Width > Height)
            {
                scale = Height / gamesize / 2;
            }
            else
            {
                scale = Width / gamesize / 2;
            }

            // Sprites are redrawn in pixels at the 40-unit figure diameter.
            var imgsize = (int)(innercircle * scale);
            pimage = new Bitmap(imgsize, imgsize);
            oimage = new Bitmap(imgsize, imgsize);

            using (var g = Graphics.FromImage(pimage))
            {
                using (var im = Properties.Resources.sumo_icon19_only)
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.DrawImage(im, 0, 0, pimage.Width, pimage.Height);
                }
            }
            using (var g = Graphics.FromImage(oimage))
            {
                using (var im = Properties.Resources.sumoDigester)
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.DrawImage(im, 0, 0, oimage.Width, oimage.Height);
                }
            }

            Refresh();
        }

        Random rnd = new Random();


        void TheSumoPanel_Paint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            if (level > 1)
            {
                using (var b = new SolidBrush(Color.Black))
                    g.DrawString($"Level {level}\nHighest level: {maxlevel}\nHighest score: {maxscore} @lv{maxscorelevel}\nSpeed:{player.Pos.Length}", Font, b, 5, 5);
            }
            // True when the player has won or, during play, is nearer the centre; selects ring
            // colour and result text.
            var right = gameresult > 0 || (gameresult == 0 && player.Pos.Length < opponent.Pos.Length);

            g.TranslateTransform(Width / 2f, Height / 2f);
            using (var p = new Pen(Color.Black, 2 * scale))
            {

                if (tm.Enabled)//zacalo sa, tak zobrazim
                {
                    // Drawn one figure radius outside circlesize, since the outcome test uses the
                    // figures' centres.
                    var cs = (circlesize + 20) * scale;

                    p.Color = right ? pcolor : ocolor;
                    g.DrawEllipse(p, -cs, -cs, 2 * cs, 2 * cs);

                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    g.DrawEllipse(p, -innercircle * scale, -innercircle * scale, innercircle * 2 * scale, innercircle * 2 * scale);
                }

                g.DrawImage(pimage, player.Pos.X * scale - pimage.Width / 2f, player.Pos.Y * scale - pimage.Height / 2f);
                if (peaceTime == 0) g.DrawImage(oimage, opponent.Pos.X * scale - oimage.Width / 2f, opponent.Pos.Y * scale - oimage.Height / 2f);

                if (gameresult != 0 && tm.Enabled)
                {
                    using (var b = new SolidBrush(Color.Black))
                    using (StringFormat format = new StringFormat())
                    {
                        // Scaling the text with the game keeps it centred in the fixed 1000-unit
                        // box around the ring.
                        g.ScaleTransform(scale, scale);
                        format.Alignment = StringAlignment.Center;  // h cenrtr
                        format.LineAlignment = StringAlignment.Center; // v center

                        var text = "";
                        if (right)
                        {
                            text = $"Score\n{(int)(difficulty * (gamesize * 1.2f - circlesize))}";
                        }
                        else
                        {
                            text = $"Try\nAgain!";
                        }
                        g.DrawString(text, Font, b, new Rectangle(-500, -500, 1000, 1000), format);
                    }
                }
            }
        }

        class SumoFigure
        {
            public Vector2D Pos;
            public Vector2D Velocity;

            public float Radius;

            public SumoFigure()
            {
                Pos = Vector2D.Null;
                Velocity = Vector2D.Null;
                Radius = 20;
            }
        }

        Timer tm;
        private IContainer components;
        Vector2D mpos;
        float circlesize;
        SumoFigure player;
        SumoFigure opponent;

        public TheSumoPanel()
        {
            DoubleBuffered = true;
            InitializeComponent();

            player = new SumoFigure();
            opponent = new SumoFigure();
            // Keeps the opponent off-screen until the first round places it.
            opponent.Pos.Y = -10000;

            // Placeholder sprites until the first Resize redraws them at scale.
            pimage = new Bitmap(40, 40);
            oimage = new Bitmap(40, 40);

            using (var g = Graphics.FromImage(pimage))
            {
                using (var im = Properties.Resources.sumo_icon19_only)
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.DrawImage(im, 0, 0, pimage.Width, pimage.Height);
                }
            }
            using (var g = Graphics.FromImage(oimage))
            {
                using (var im = Properties.Resources.sumoDigester)
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.DrawImage(im, 0, 0, oimage.Width, oimage.Height);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tm = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tm
            // 
            this.tm.Interval = 15;
            this.tm.Tick += new System.EventHandler(this.tm_Tick);
            // 
            // TheSumoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "TheSumoPanel";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TheSumoPanel_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TheSumoPanel_MouseClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TheSumoPanel_MouseMove);
            this.Resize += new System.EventHandler(this.TheSumoPanel_Resize);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

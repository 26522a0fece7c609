/*
 * Moves keyboard focus to an EllipsisTextBox and can send keystrokes, driven by the
 * semicolon-terminated string assigned to Value. Setting Value reads up to three parts. An ID part
 * locates a box through ControlsFinder and focuses it on the next 50 ms timer tick. An ST part is
 * stored and resolved on the next paint of the 1x1 panel. A KB part goes to SendKeys.
 * ControlsFinder walks the control tree from the panel's parent, matches names derived from that
 * parent's GUID and the id, and caches each hit.
 */
using Microsoft.Dynamics.Framework.UI.Extensibility;
using Microsoft.Dynamics.Framework.UI.Extensibility.WinForms;
using Microsoft.Dynamics.Framework.UI.WinForms.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ahead.Nav.Extensibility
{
    [ControlAddInExport("Ahead_EXFocus")]
    public class Focus : StringControlAddInBase
    {
        /// <summary>
        /// A 1x1 transparent panel whose Paint event is the hook that resolves a pending ST target.
        /// </summary>
        private Panel myPanel;
        /// <summary>
        /// Delays the Focus() call out of the current call stack; each tick stops the timer, so it
        /// fires once per Start.
        /// </summary>
        private Timer timer = new Timer();

        /// <summary>
        /// Created on the first Value set that finds a parented panel, rooted at that parent, and
        /// kept with its cache afterwards.
        /// </summary>
        private ControlsFinder controlsFinder;
        /// <summary>
        /// Pending id from the ST part; 0 means nothing is pending.
        /// </summary>
        private int startControl;
        private Control controlToFocus;

        public Focus()
        {
            timer.Interval = 50;
            timer.Tick += timer_Tick;
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (controlToFocus != null)
            {
                controlToFocus.Focus();
                controlToFocus = null;
            }
            timer.Stop();
        }

        protected override Control CreateControl()
        {
            myPanel = new Panel();
            myPanel.Width = 1;
            myPanel.Height = 1;
            myPanel.Paint += myPanel_Paint;
            myPanel.BackColor = Color.Transparent;
            return myPanel;
        }

        /// <summary>
        /// startControl is reset to 0 whether or not a match is found, so a failed lookup is not
        /// retried on later paints.
        /// </summary>
        void myPanel_Paint(object sender, PaintEventArgs e)
        {
            if (startControl > 0)
            {
                Control ctrl = controlsFinder.Search(startControl, typeof(EllipsisTextBox));
                if (ctrl != null)
                {
                    controlToFocus = ctrl;
                    timer.Start();
                }

                startControl = 0;
            }
        }

        /// <summary>
        /// Skips the two characters of partName and returns the text up to the next semicolon, or
        /// "" if the name is absent; for "ID5;", pos1 0 and pos2 3 give Substring(2, 1) = "5".
        /// </summary>
        private string GetValuePart(string partName)
        {
            int pos1 = Value.IndexOf(partName);
            if (pos1 == -1) return "";
            int pos2 = Value.IndexOf(";", pos1);
            if (pos2 <= pos1) return "";

            return Value.Substring(pos1 + 2, pos2 - pos1 - 2);
        }

        /// <summary>
        /// Missing, empty or non-numeric parts all give 0, which callers treat as no action.
        /// </summary>
        private int GetValueInt(string partName)
        {
            string str = GetValuePart(partName);
            if (str.Length == 0) return 0;
            int n;
            if (int.TryParse(str, out n)) return n;

            return 0;
        }

        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                string str = value;
                // The appended ";" gives the last part a terminator for GetValuePart, and
                // assigning an identical string does nothing.
                if (!str.EndsWith(";")) str += ";";
                if (base.Value != str)
                {
                    base.Value = str;

                    // Until the panel exists and has a parent, the value is stored but no part is
                    // acted on.
                    if (myPanel != null && myPanel.Parent != null)
                    {
                        if (controlsFinder == null)
                            controlsFinder = new ControlsFinder(myPanel.Parent);

                        int id = GetValueInt("ID");
                        if (id > 0)
                        {
                            Control ctrl = controlsFinder.Search(id, typeof(EllipsisTextBox));
                            if (ctrl != null)
                            {
                                controlToFocus = ctrl;
                                timer.Start();
                            }
                        }

                        id = GetValueInt("ST");
                        if (id > 0)
                        {
                            startControl = id;
                        }

                        // Keys go to whatever has focus now, while focus from the ID part only
                        // moves on the later timer tick.
                        string keys = GetValuePart("KB");
                        if (keys.Length > 0)
                            SendKeys.Send(keys);
                    }
                }
            }
        }
    }

    internal class ControlsFinder
    {
        private Control baseControl;
        private Guid baseGuid = Guid.Empty;

        private Hashtable cache = new Hashtable();

        public ControlsFinder(Control baseControl)
        {
            this.baseControl = baseControl;
            // Guid.Empty when the base control's name does not parse as a GUID.
            baseGuid = TryGuid(baseControl.Name);
        }

        private Guid TryGuid(string str)
        {
            try
            {
                return new Guid(str);
            }
            catch
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Copies the base GUID's bytes, writes the id's low 16 bits into bytes 6-7 and its high
        /// bits, plus one when nonzero, into bytes 4-5, then compares with the parsed name; id
        /// 0x10005 gives bytes 6-7 = 05 00 and bytes 4-5 = 02 00.
        /// </summary>
        private bool GuidMatch(int id, string str)
        {
            Guid g = TryGuid(str);          
            byte[] bb = baseGuid.ToByteArray();

            bb[6] = Convert.ToByte(id & 0xFF);
            bb[7] = Convert.ToByte((id >> 8) & 0xFF);

            id >>= 16;
            if (id > 0)
                id++;

            bb[4] = Convert.ToByte(id & 0xFF);
            bb[5] = Convert.ToByte((id >> 8) & 0xFF);
                      
            return new Guid(bb).Equals(g);
        }


        /// <summary>
        /// Only hits are cached, so a miss walks the tree again on every call.
        /// </summary>
        public Control Search(int id, Type t)
        {
            if (cache.Contains(id))
                return (Control)cache[id];

            List<Control> queue = new List<Control>();
            List<Control> visited = new List<Control>();
            queue.Add(baseControl);

            while (queue.Count > 0)
            {
                Control ctrl = queue[0];
                queue.RemoveAt(0);
                visited.Add(ctrl);

                // GetType() equality means subclasses of t never match.
                if (ctrl.GetType() == t && GuidMatch(id, ctrl.Name))
                {
                    cache.Add(id, ctrl);
                    return ctrl;
                }

                for (int i = 0; i < ctrl.Controls.Count; i++)
                    if (visited.IndexOf(ctrl.Controls[i]) == -1)
                        queue.Add(ctrl.Controls[i]);

                // The search also climbs to each parent, and the visited list keeps every control
                // from being visited twice.
                if (ctrl.Parent != null)
                {
                    queue.Add(ctrl.Parent);
                }
            }

            // Returns null when no reachable control matches.
            return null;

        }
    }

}

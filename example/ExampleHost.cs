// Example host: does the host client's part and no more. It loads the add-in by its export
// name, shows a page of fields and hands the add-in its values.
using Microsoft.Dynamics.Framework.UI.Extensibility;
using Microsoft.Dynamics.Framework.UI.Extensibility.WinForms;
using Microsoft.Dynamics.Framework.UI.WinForms.Controls;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ExampleHost
{
    public static class Host
    {
        private static readonly int[] FieldIds = { 1, 2, 70000 };

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(CreatePage(LoadAddIn("Ahead_EXFocus"), args.Length > 0 ? args[0] : null));
        }

        /// <summary>Creates the add-in whose ControlAddInExport name is exportName.</summary>
        public static StringControlAddInBase LoadAddIn(string exportName)
        {
            Type type = Assembly.Load("Ahead.Nav.Extensibility").GetTypes().First(t =>
                t.GetCustomAttributes(typeof(ControlAddInExportAttribute), false)
                    .Cast<ControlAddInExportAttribute>().Any(a => a.Name == exportName));
            return (StringControlAddInBase)Activator.CreateInstance(type);
        }

        /// <summary>The name that a field with this control id has on the page named pageGuid.</summary>
        public static string FieldName(Guid pageGuid, int id)
        {
            byte[] bb = pageGuid.ToByteArray();
            int high = id >> 16;
            if (high > 0)
                high++;
            bb[4] = (byte)high;
            bb[5] = (byte)(high >> 8);
            bb[6] = (byte)id;
            bb[7] = (byte)(id >> 8);
            return new Guid(bb).ToString();
        }

        /// <summary>
        /// A page named with a new GUID, holding the add-in's control, a field for each id of
        /// FieldIds and a box named Value whose text Enter hands to the add-in. A value given
        /// is set before the page is first shown.
        /// </summary>
        public static Form CreatePage(StringControlAddInBase addIn, string value)
        {
            Guid pageGuid = Guid.NewGuid();
            Form page = new Form { Name = pageGuid.ToString(), Text = "Example page", Width = 320, Height = 200 };
            page.Controls.Add(addIn.Control);
            int top = 10;
            foreach (int id in FieldIds)
            {
                AddRow(page, "Field " + id, new EllipsisTextBox { Name = FieldName(pageGuid, id) }, top);
                top += 30;
            }
            TextBox valueBox = new TextBox { Name = "Value" };
            valueBox.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                    addIn.Value = valueBox.Text;
            };
            AddRow(page, "Value", valueBox, top);
            if (value != null)
                addIn.Value = value;
            return page;
        }

        private static void AddRow(Form page, string label, TextBox box, int top)
        {
            page.Controls.Add(new Label { Text = label, Left = 10, Top = top, Width = 90 });
            box.Left = 110;
            box.Top = top;
            box.Width = 180;
            page.Controls.Add(box);
        }
    }
}

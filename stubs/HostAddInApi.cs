// Stand-in for the host client's add-in API, which no registry serves: only the members that
// the add-in and the example host use.
using System;
using System.Windows.Forms;

namespace Microsoft.Dynamics.Framework.UI.Extensibility
{
    /// <summary>The name under which the host finds an add-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ControlAddInExportAttribute : Attribute
    {
        public ControlAddInExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace Microsoft.Dynamics.Framework.UI.Extensibility.WinForms
{
    /// <summary>An add-in bound to a text field of the page.</summary>
    public abstract class StringControlAddInBase
    {
        private Control control;

        /// <summary>The control the host places on the page, created once.</summary>
        public Control Control
        {
            get
            {
                if (control == null)
                    control = CreateControl();
                return control;
            }
        }

        protected abstract Control CreateControl();

        public virtual string Value { get; set; }
    }
}

namespace Microsoft.Dynamics.Framework.UI.WinForms.Controls
{
    /// <summary>The host's field control.</summary>
    public class EllipsisTextBox : TextBox
    {
    }
}
